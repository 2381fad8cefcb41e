/*
 * Editor with the app's text colour and an idiom-based font size that re-measures itself whenever
 * its text changes, so its height can follow the content.
 */
using System;
using Xamarin.Forms;
using Nortetec.Enums;

namespace Nortetec.Controls
{
    public class CustomEditor : Editor
    {
        public CustomEditor()
        {
            TextColor = Config.Colors.TextColor;
            FontSize = (Device.Idiom == TargetIdiom.Tablet) ? Device.GetNamedSize(NamedSize.Medium, typeof(Label)) : Device.GetNamedSize(NamedSize.Small, typeof(Label));

            TextChanged += new EventHandler<TextChangedEventArgs>(
                (object o, TextChangedEventArgs e) => {
                    // Asks the parent layout to measure again after each edit, as lines are added
                    // or removed.
                    this.InvalidateMeasure();
                });
        }

        public AndroidEntryInputMode InputMode { get; set; }

        public Color UnderlineColor { get; set; } = Config.Colors.Topaz;
        public void setWidth(double width) {
            WidthRequest = width;
        }
    }
}
