/*
 * Selection field that shows either the chosen text or a placeholder and asks its owner to open a
 * picker. Tapping raises ShowDropDown with the configured data type, and the owner writes the
 * result back through Text, Key and ImageSource. For removable drop-downs the control button
 * raises RemoveDropDown; otherwise it opens the picker. The Text, Placeholder and colour setters
 * share one label, and equality with the placeholder string or colour tells them whether the
 * placeholder is shown. labelText, image, layout, entryControl and controlButton come from the
 * XAML part.
 */
using Nortetec.Enums;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nortetec.Controls
{

    public class DropDownEventArgs : EventArgs
    {
        public DropDownDataType Type { get; set; }
    }

    public partial class DropDown : ContentView
    {
        public event EventHandler<DropDownEventArgs> ShowDropDown;

        public event EventHandler RemoveDropDown;

        public event EventHandler<string> DropDownKeyChanged;

        private DropDownDataType _dropDownDataType = DropDownDataType.Unspecified;
        
        /// <summary>
        /// Width given to the icon when an image is set; ImageWidth can change it before that.
        /// </summary>
        private int _imageWidth = Device.RuntimePlatform == Device.iOS ? 20 : 24;

        private string _placeholder = Localize.GetLocalizedString("PleaseSelect");

        private Color _placeholderColor = Config.Colors.TextHintColor;

        private Color _textColor = Config.Colors.TextColor;

        private bool _isRemoveable;

        private bool _isPopUpOpen;

        private string _key;

        public DropDown()
        {
            InitializeComponent();

            // Gives the label text the same size as the entry's text.
            labelText.FontSize = entryControl.FontSize;
        }

        public DropDown(DropDownDataType type) : this()
        {
            this.DropDownDataType = type;
        }

        public DropDownDataType DropDownDataType
        {
            get { return _dropDownDataType; }
            set { _dropDownDataType = value; }
        }

        public bool IsRemoveable
        {
            get { return _isRemoveable; }
            set { _isRemoveable = value; }
        }

        /// <summary>
        /// Only removable drop-downs change their button: Arrow while the picker is open, Close
        /// once it closes.
        /// </summary>
        public bool IsPopUpOpen
        {
            get { return _isPopUpOpen; }
            set
            {
                _isPopUpOpen = value;
                if (!value)
                {
                    if (IsRemoveable)
                    {
                        controlButton.ControlImageType = ControlImageType.Close;
                    }
                }
                else
                {
                    if (IsRemoveable)
                    {
                        controlButton.ControlImageType = ControlImageType.Arrow;
                    }
                }
            }
        }

        public Color BackColor
        {
            get { return entryControl.BackgroundColor; }
            set
            {
                entryControl.BackgroundColor = value;
            }
        }
        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                // Raised on every set, even when the key is unchanged.
                DropDownKeyChanged?.Invoke(this, _key);
            }
        }

        /// <summary>
        /// Null means no selection. The getter returns null while the placeholder is shown, and the
        /// setter shows the placeholder for null, so a chosen value equal to the placeholder text
        /// also reads back as null.
        /// </summary>
        public string Text
        {
            get
            {
                if (labelText.Text.Equals(_placeholder))
                {
                    return null;
                }
                return labelText.Text;
            }
            set
            {
                // Assigning any value also marks the picker closed, which switches a removable
                // drop-down's button back to Close.
                IsPopUpOpen = false;
                if (value == null)
                {
                    labelText.Text = _placeholder;
                    labelText.TextColor = _placeholderColor;
                }
                else
                {
                    labelText.Text = value;
                    labelText.TextColor = _textColor;
                }
            }
        }

        public ImageSource ImageSource
        {
            get { return image.Source; }
            // A non-null image takes ImageWidth and wider spacing. Null collapses the image to
            // width 0 and spacing 1, and restores the arrow only when nothing is selected.
            set
            {
                image.Source = value;
                if (value != null)
                {
                    image.WidthRequest = _imageWidth;
                    layout.Spacing = Device.RuntimePlatform == Device.iOS ? 3 : 5;
                    if (IsRemoveable)
                    {
                        controlButton.ControlImageType = ControlImageType.Close;
                    }
                }
                else
                {
                    image.WidthRequest = 0;
                    layout.Spacing = 1;
                    if (Text == null)
                    {
                        controlButton.ControlImageType = ControlImageType.Arrow;
                    }
                }
            }
        }


        public int ImageWidth
        {
            get { return _imageWidth; }
            set { _imageWidth = value; }
        }

        public string Placeholder
        {
            get { return _placeholder; }
            set
            {
                // The label takes the new placeholder only if it was showing the old one, so a
                // selected value is kept.
                var oldPlaceholder = _placeholder;
                _placeholder = value;
                if (labelText.Text.Equals(oldPlaceholder))
                {
                    labelText.Text = _placeholder;
                }
            }
        }

        public Color PlaceholderColor
        {
            get { return _placeholderColor; }
            set
            {
                // The label colour is replaced only if it equals the old placeholder colour, so a
                // text colour equal to that colour is replaced too.
                var oldColor = _placeholderColor;
                _placeholderColor = value;
                if (labelText.TextColor.Equals(oldColor))
                {
                    labelText.TextColor = _placeholderColor;
                }
            }
        }

        public Color TextColor
        {
            get { return _textColor; }
            set
            {
                // Stored only; takes effect the next time Text is set to a non-null value.
                _textColor = value;
            }
        }

        /// <summary>
        /// Non-removable drop-downs first play the button's click. Then the picker is marked open
        /// and the owner is asked to show it.
        /// </summary>
        private async void OnDropDownTapped(object sender, EventArgs e)
        {
            if (!_isRemoveable)
            {
                await controlButton.SimulateClick();
            }

            IsPopUpOpen = true;
            ShowDropDown?.Invoke(this, new DropDownEventArgs()
            {
                Type = DropDownDataType
            });
        }

        private void OnControlButtonClicked(object sender, EventArgs e)
        {
            if (_isRemoveable)
            {
                RemoveDropDown?.Invoke(this, e);
            }
            else
            {
                // Sends the button to the tap handler without awaiting it.
                OnDropDownTapped(sender, e);
            }
        }
    }
}
