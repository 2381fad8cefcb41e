/*
 * Loading overlay with a text label and a rounded background drawn with SkiaSharp in the menu
 * colour. Text goes to a separate iOS label or to the other label, and the setter resizes two grid
 * rows to suit.
 */
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nortetec.Controls
{
    public partial class LoadingIndicator : ContentView
    {
        private Color _color = Config.Colors.MenuColor;

        private byte _colorAlpha = 255;

        public LoadingIndicator()
        {
            InitializeComponent();
            // The iOS label uses a micro font on phones and a small font otherwise.
            labelTextIOS.FontSize = Device.Idiom == TargetIdiom.Phone ? Device.GetNamedSize(NamedSize.Micro, typeof(Label)) : Device.GetNamedSize(NamedSize.Small, typeof(Label));
        }

        public string Text {
            get {
                return Device.RuntimePlatform == Device.iOS ? labelTextIOS.Text : labelText.Text;
            }
            set {
                if(Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS row 1 is collapsed and row 3 is 20 high; elsewhere both rows are 10.
                    // The indicator is scaled to 1.5 on iOS tablets.
                    grid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Absolute);
                    grid.RowDefinitions[3].Height = new GridLength(20, GridUnitType.Absolute);
                    labelTextIOS.Text = value;
                    indicator.Scale = Device.Idiom == TargetIdiom.Phone ? 1 : 1.5;
                }
                else
                {
                    grid.RowDefinitions[1].Height = new GridLength(10, GridUnitType.Absolute);
                    grid.RowDefinitions[3].Height = new GridLength(10, GridUnitType.Absolute);
                    labelText.Text = value;
                }
            }
        }

        private void OnPaint(object sender, SKPaintSurfaceEventArgs e)
        {
            // Nothing is drawn without a canvas.
            if (e == null || e.Surface == null || e.Surface.Canvas == null)
            {
                return;
            }
            var paint = new SkiaSharp.SKPaint();
            var bounds = e.Surface.Canvas.LocalClipBounds;
            // Clears first so earlier frames do not show through the rounded corners.
            e.Surface.Canvas.Clear();
            paint.IsAntialias = true;
            paint.Color = _color.ToSKColor().WithAlpha(_colorAlpha);
            // The corner radius is a tenth of the width: a 200-wide canvas gets 20-unit corners.
            e.Surface.Canvas.DrawRoundRect(bounds, bounds.Width / 10, bounds.Width / 10, paint);
            e.Surface.Canvas.Flush();
            e.Surface.Canvas.Save();
        }
    }
}
