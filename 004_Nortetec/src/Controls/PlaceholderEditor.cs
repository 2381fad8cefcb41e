/*
 * Overlays a placeholder label and a text editor in the same single grid cell, so the label's text
 * shows through while the editor holds no visible text. The editor's TextChanged handler clears
 * the label or puts the placeholder back. The Placeholder and PlaceholderColor setters write
 * straight into the label, while InputMode, UnderlineColor, Keyboard and Text read and write the
 * inner editor.
 */
using System;
using Nortetec.Enums;
using Nortetec.Extensions;
using Xamarin.Forms;

namespace Nortetec.Controls
{
    public class PlaceholderEditor : Grid
    {
        /// <summary>
        /// Shares cell (0,0) with the editor; its Text is null while the editor holds non-blank
        /// text and is the placeholder otherwise.
        /// </summary>
        private CustomLabel _hintLabel;
        private CustomEditor _editor;
        private string _placeholder;
        /// <summary>
        /// Field initializers run before the constructor body, so the label created there already
        /// picks up this default colour through PlaceholderColor.
        /// </summary>
        private Color _placeholderColor = Config.Colors.TextHintColor;

        public PlaceholderEditor()
        {
            // One auto-height row, and no column definitions are added, so both children land in
            // cell (0,0) and the grid takes the height of the taller one.
            this.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1.0, GridUnitType.Auto)
            });
            this.RowSpacing = 0.0;
            this.ColumnSpacing = 0.0;
            this.BackgroundColor = Color.Transparent;
            if (Device.RuntimePlatform == Device.iOS)
                this.Margin = new Thickness(0.0, 1.8);
            // At this point _placeholder is still null, so the label starts empty and gets its
            // text only once the Placeholder setter runs.
            this._hintLabel = new CustomEditorLabel()
            {
                TextColor = this.PlaceholderColor,
                Text = this.Placeholder,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0.0, 1.2) : new Thickness(4.0, 0.0),
            };
            this._editor = new CustomEditor()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(2.0, 0.0) : new Thickness(0.0)
            };
            // Blank means whitespace too: typing "  " keeps the placeholder visible, while typing
            // "a" clears it.
            this._editor.TextChanged += (o, e) =>
            {
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                    this._hintLabel.Text = this.Placeholder;
                else
                    this._hintLabel.Text = null;
            };
            // The label is added before the editor, so the editor is drawn above it and takes the
            // touches.
            this.Children.Add(this._hintLabel, 0, 0);
            this.Children.Add(this._editor, 0, 0);
        }

        public AndroidEntryInputMode InputMode
        {
            get
            {
                return this._editor.InputMode;
            }
            set
            {
                this._editor.InputMode = value;
            }
        }

        public Color UnderlineColor
        {
            get
            {
                return this._editor.UnderlineColor;
            }
            set
            {
                this._editor.UnderlineColor = value;
            }
        }

        public string Placeholder
        {
            get
            {
                return this._placeholder;
            }
            set
            {
                // The value is kept so the TextChanged handler can restore it once the editor is
                // emptied again.
                this._placeholder = value;
                this._hintLabel.Text = value;
            }
        }

        public Color PlaceholderColor
        {
            get
            {
                return this._placeholderColor;
            }
            set
            {
                this._placeholderColor = value;
                this._hintLabel.TextColor = value;
            }
        }

        public Keyboard Keyboard
        {
            get
            {
                return this._editor.Keyboard;
            }
            set
            {
                this._editor.Keyboard = value;
            }
        }

        public string Text
        {
            get
            {
                return this._editor.Text;
            }
            set
            {
                this._editor.Text = value;
            }
        }

        /// <summary>
        /// Sets only the inner editor's width request; the grid and the label size around it.
        /// </summary>
        public void setWidth(double width)
        {
            this._editor.WidthRequest = width;
        }
    }
}
