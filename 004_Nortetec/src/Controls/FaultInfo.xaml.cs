/*
 * Tappable fault notice with a settable background colour and a message that can include a
 * localized date; taps are passed on through Clicked.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nortetec.Controls
{
    public partial class FaultInfo : ContentView
    {
        public event EventHandler<EventArgs> Clicked;

        private string _validationDate;
        public FaultInfo()
        {
            InitializeComponent();
        }

        public Color BackColor
        {
            get { return boxViewBackground.BackgroundColor; }
            set
            {
                boxViewBackground.BackgroundColor = value;
            }
        }

        public string ValidationDate
        {
            get { return _validationDate; }
            set
            {
                _validationDate = value;
                // Null leaves the message as it is. Otherwise the value is parsed with round-trip
                // handling, so an ISO 8601 string ending in Z stays UTC, and is shown as a short
                // date in the app culture below the localized text. Input that cannot be parsed
                // also leaves the message unchanged.
                if(_validationDate != null)
                {
                    try
                    {
                        var date = DateTime.Parse(_validationDate, null, DateTimeStyles.RoundtripKind);
                        Message.Text = Localize.GetLocalizedString("FaultStringWithDate") + "\n" + date.ToString("d", Localize.GetCultureInfo());
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
        }

        private void OnTapped(object sender, EventArgs e)
        {
            Clicked?.Invoke(this, e);
        }
    }
}
