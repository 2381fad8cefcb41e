// Stand-in for the SkiaSharp.Views.Forms package (not served here): SKCanvasView, SKPaintSurfaceEventArgs and
// Extensions.ToSKColor, the members that Nortetec (004) calls. With no platform renderer, SKCanvasView paints
// itself: InvalidateSurface (and a new size) raises PaintSurface with a real SkiaSharp raster surface of the
// view's size, as the renderer does on a device.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            var width = (int)Math.Ceiling(Width > 0 ? Width : WidthRequest);
            var height = (int)Math.Ceiling(Height > 0 ? Height : HeightRequest);
            if (width <= 0 || height <= 0)
                return;

            var info = new SKImageInfo(width, height);
            using (var surface = SKSurface.Create(info))
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
