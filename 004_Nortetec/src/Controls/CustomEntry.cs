/*
 * Centred Entry using the app's text and hint colours and a font size chosen by device idiom; on
 * iOS it also gets a small vertical margin and a fixed height.
 */
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Nortetec.Enums;

namespace Nortetec.Controls
{
    public class CustomEntry : Entry
    {
        public CustomEntry()
        {
            HorizontalTextAlignment = TextAlignment.Center;
            TextColor = Config.Colors.TextColor;
            PlaceholderColor = Config.Colors.TextHintColor;
            FontSize = (Device.Idiom == TargetIdiom.Tablet) ? Device.GetNamedSize(NamedSize.Medium, typeof(Label)) : Device.GetNamedSize(NamedSize.Small, typeof(Label));
            // On iOS the height is fixed at 35 on tablets and 30 on phones, with a margin of 3
            // above and below.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Margin = new Thickness(0, 3);
                if (Device.Idiom == TargetIdiom.Tablet)
                    HeightRequest = 35;
                else
                    HeightRequest = 30;
            }
        }

        public AndroidEntryInputMode InputMode { get; set; }

        public Color UnderlineColor { get; set; } = Config.Colors.Topaz;
    }
}
