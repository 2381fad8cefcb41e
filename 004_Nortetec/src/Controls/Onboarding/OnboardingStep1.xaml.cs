/*
 * Asks whether geolocation may be used; each button stores the answer through the database
 * singleton and then raises StepFinished, so the step ends whichever is chosen.
 */
using System;
using Nortetec.Data;
using Nortetec.Interfaces;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace Nortetec.Controls.Onboarding
{
    public partial class OnboardingStep1 : ContentView, IOnboarding
    {
        public event EventHandler StepFinished;

        public OnboardingStep1()
        {
            InitializeComponent();
        }

        private void OnYesClicked(object sender, EventArgs e)
        {
            Database.GetInstance().SaveAllowGeoLocation(true);
            StepFinished?.Invoke(this, null);
        }

        private void OnLaterClicked(object sender, EventArgs e)
        {
            // Later saves false, recording the answer as a refusal rather than leaving it unset.
            Database.GetInstance().SaveAllowGeoLocation(false);
            StepFinished?.Invoke(this, null);
        }
    }
}
