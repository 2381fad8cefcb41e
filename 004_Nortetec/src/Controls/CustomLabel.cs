/*
 * Label base for these controls: medium font on tablets, small elsewhere, the app text colour and
 * vertically centred text.
 */
using Xamarin.Forms;

namespace Nortetec.Controls
{
    public class CustomLabel : Label
    {
        public CustomLabel()
        {
            FontSize = (Device.Idiom == TargetIdiom.Tablet) ? Device.GetNamedSize(NamedSize.Medium, typeof(Label)) : Device.GetNamedSize(NamedSize.Small, typeof(Label));
            TextColor = Config.Colors.TextColor;
            VerticalTextAlignment = TextAlignment.Center;
        }
    }
}
