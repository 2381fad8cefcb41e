// Stand-in for Android.Graphics and Android.Graphics.Drawables (Mono.Android) and
// AndroidX.Core.Graphics (Xamarin.AndroidX.Core): bitmaps are decoded, drawn on, scaled and
// compressed by SkiaSharp.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public static implicit operator int(Color color) => (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
    }

    public class Rect
    {
        public Rect() { }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
    }

    public class ColorFilter
    {
        public ColorFilter(SKColorFilter filter)
        {
            Filter = filter;
        }

        public SKColorFilter Filter { get; }
    }

    public class Bitmap
    {
        public Bitmap(SKBitmap bitmap)
        {
            SKBitmap = bitmap;
        }

        public SKBitmap SKBitmap { get; private set; }
        public int Width => SKBitmap.Width;
        public int Height => SKBitmap.Height;

        public static Bitmap CreateBitmap(int width, int height, Config config)
            => new Bitmap(new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));

        // As on Android, a bitmap already of the asked size is returned itself.
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
            => src.Width == dstWidth && src.Height == dstHeight ? src : new Bitmap(src.SKBitmap.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKFilterQuality.Medium : SKFilterQuality.None));

        public void Recycle()
        {
            SKBitmap.Dispose();
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
            => SKBitmap.Encode(stream, format.Format, quality);

        public sealed class Config
        {
            public static readonly Config Argb8888 = new Config();
        }

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new CompressFormat { Format = SKEncodedImageFormat.Jpeg };

            internal SKEncodedImageFormat Format { get; private set; }
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Content.Res.Resources res, int id)
        {
            using (var stream = res.OpenRawResource(id))
            {
                // A stream that SkiaSharp cannot decode gives a Bitmap wrapping null here, unlike
                // Android, whose DecodeResource returns null.
                return new Bitmap(SKBitmap.Decode(stream));
            }
        }

        /// <summary>
        /// The Options argument is ignored in this stub, unlike Android, where settings such as
        /// sampling or bounds-only decoding change what is returned.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            var bitmap = SKBitmap.Decode(new System.ReadOnlySpan<byte>(data, offset, length));
            return bitmap == null ? null : new Bitmap(bitmap);
        }

        public class Options
        {
        }
    }

    public class Canvas
    {
        private readonly SKCanvas _canvas;

        public Canvas(Bitmap bitmap)
        {
            _canvas = new SKCanvas(bitmap.SKBitmap);
        }

        public void DrawARGB(int a, int r, int g, int b)
        {
            _canvas.DrawColor(new SKColor((byte)r, (byte)g, (byte)b, (byte)a), SKBlendMode.SrcOver);
            _canvas.Flush();
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            _canvas.DrawBitmap(bitmap.SKBitmap, left, top, paint?.SKPaint);
            _canvas.Flush();
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            _canvas.DrawText(text, x, y, paint.SKPaint);
            _canvas.Flush();
        }
    }

    public class Paint
    {
        public SKPaint SKPaint { get; } = new SKPaint();

        public bool AntiAlias { get => SKPaint.IsAntialias; set => SKPaint.IsAntialias = value; }
        public bool FakeBoldText { get => SKPaint.FakeBoldText; set => SKPaint.FakeBoldText = value; }
        public float TextSize { get => SKPaint.TextSize; set => SKPaint.TextSize = value; }

        public Color Color
        {
            get => new Color(SKPaint.Color.Red, SKPaint.Color.Green, SKPaint.Color.Blue, SKPaint.Color.Alpha);
            set => SKPaint.Color = new SKColor(value.R, value.G, value.B, value.A);
        }

        private Align _textAlign;

        public Align TextAlign
        {
            get => _textAlign;
            set
            {
                _textAlign = value;
                SKPaint.TextAlign = value.TextAlign;
            }
        }

        /// <summary>The bounds of the glyphs of text[start..end), relative to the origin on the baseline.</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            var measured = new SKRect();
            SKPaint.MeasureText(text.Substring(start, end - start), ref measured);
            bounds.Left = (int)measured.Left;
            bounds.Top = (int)measured.Top;
            bounds.Right = (int)System.Math.Ceiling(measured.Right);
            bounds.Bottom = (int)System.Math.Ceiling(measured.Bottom);
        }

        public sealed class Align
        {
            public static readonly Align Center = new Align { TextAlign = SKTextAlign.Center };

            internal SKTextAlign TextAlign { get; private set; }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public ColorFilter ColorFilter { get; private set; }

        /// <summary>
        /// The filter is only stored for reading back in this stub, unlike Android, where it
        /// changes how the drawable is drawn.
        /// </summary>
        public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;
    }
}

namespace AndroidX.Core.Graphics
{
    public enum BlendModeCompat
    {
        SrcIn
    }

    public static class BlendModeColorFilterCompat
    {
        public static Android.Graphics.ColorFilter CreateBlendModeColorFilterCompat(int color, BlendModeCompat blendModeCompat)
            => new Android.Graphics.ColorFilter(SKColorFilter.CreateBlendMode(new SKColor((uint)color), SKBlendMode.SrcIn));
    }
}
