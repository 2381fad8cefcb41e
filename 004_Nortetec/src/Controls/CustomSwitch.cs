/*
 * Switch holding localized on and off captions as properties that raise change notifications;
 * UpdateLanguage reloads both after a language change.
 */
using Xamarin.Forms;

namespace Nortetec.Controls
{
    public class CustomSwitch : Switch
    {
        private string _textOn;

        private string _textOff;

        public CustomSwitch()
        {
            // The constructor writes the fields directly, so no change notification is raised
            // here.
            _textOn = Localize.GetLocalizedString("On");
            _textOff = Localize.GetLocalizedString("Off");
        }

        public void UpdateLanguage()
        {
            TextOn = Localize.GetLocalizedString("On");
            TextOff = Localize.GetLocalizedString("Off");
        }
        public string TextOn
        {
            get { return _textOn; }
            set
            {
                _textOn = value;
                // With no name given, OnPropertyChanged reports the calling property, TextOn or
                // TextOff.
                OnPropertyChanged();
            }
        }

        public string TextOff
        {
            get { return _textOff; }
            set
            {
                _textOff = value;
                OnPropertyChanged();
            }
        }
    }
}
