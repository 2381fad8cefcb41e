/*
 * Collects a car's name and range during onboarding. On Continue it stores both in the database as
 * one tuple, then raises StepFinished.
 */
using System;
using Nortetec.Data;
using Nortetec.Interfaces;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace Nortetec.Controls.Onboarding
{
    public partial class OnboardingStep2 : ContentView, IOnboarding
    {
        public event EventHandler StepFinished;

        public OnboardingStep2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pressing return takes focus away from the entry, which lets the keyboard close.
        /// </summary>
        private void OnEntryCompleted(object sender, EventArgs e)
        {
            ((Entry)sender).Unfocus();
        }

        private void OnEntryUnfocused(object sender, EventArgs e)
        {
        }

        private void OnEntryTextChanged(object sender, EventArgs e)
        {
        }

        private void OnContinueClicked(object sender, EventArgs e)
        {
            var name = entryName.Text;
            // Range stays null when the text is empty or not a whole number: "250" gives 250,
            // while "250 km" gives null.
            int? reach = null;
            if (int.TryParse(entryReach.Text, out var parsedReach))
                reach = parsedReach;

            Database.GetInstance().SaveCarInfo(Tuple.Create(name, reach));
            StepFinished?.Invoke(this, null);
        }
    }
}
