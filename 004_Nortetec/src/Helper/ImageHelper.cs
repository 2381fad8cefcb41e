/*
 * Builds vector icon outlines as SkiaSharp paths and renders two kinds of bitmap images for
 * Xamarin.Forms. The path methods are static and keep no state: each takes the target rect and the
 * stroke width the caller will draw with, and many inset their points by half that width so a
 * stroked edge stays inside the rect. The caller decides whether to stroke or fill each path.
 * GetCircle and GetImageFlag each draw on a new raster surface of the given pixel size, encode a
 * snapshot, and return an ImageSource that opens a stream over the encoded bytes.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Nortetec.Helper
{
  public class ImageHelper
  {
    #region paths
    internal static SKPath GetLeftArrowPath(SKRect rect, float strokeWidth)
    {
      // The side of the square icon is the smaller of Right and Bottom, which is the smaller side
      // when the rect starts at the origin. The x values are taken from 0, not from MidX, so in a
      // wider rect the arrow sits at the left. Example: rect 0,0,100,60 and stroke 4 give size 60
      // and offset 2, so the path runs (43,2), tip (15,30), (43,58).
      var cornerOffset = strokeWidth / 2f;
      var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
      var path = new SKPath();
      path.MoveTo((size * 0.75f) - cornerOffset, rect.MidY - (size / 2f) + cornerOffset);
      path.LineTo(size * 0.25f, rect.MidY);
      path.LineTo((size * 0.75f) - cornerOffset, rect.MidY + (size / 2f) - cornerOffset);
      return path;
    }

    internal static SKPath GetRightArrowPath(SKRect rect, float strokeWidth)
    {
      var cornerOffset = strokeWidth / 2f;
      var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
      var path = new SKPath();
      // Mirror of the left arrow: the ends sit at a quarter of size plus the half stroke, and the
      // tip is at three quarters. With size 60 and stroke 4 the path runs (17,2), (45,30),
      // (17,58).
      path.MoveTo((size * 0.25f) + cornerOffset, rect.MidY - (size / 2f) + cornerOffset);
      path.LineTo(size * 0.75f, rect.MidY);
      path.LineTo((size * 0.25f) + cornerOffset, rect.MidY + (size / 2f) - cornerOffset);
      return path;
    }

    internal static SKPath GetTopArrowPath(SKRect rect, float strokeWidth)
    {
      var cornerOffset = strokeWidth / 2f;
      var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
      var path = new SKPath();
      // Same shape turned upward. Here x is centred on MidX, but y is taken from 0, so the arrow
      // sits at the top of a taller rect.
      path.MoveTo(rect.MidX - (size / 2f) + cornerOffset, (size * 0.75f) - cornerOffset);
      path.LineTo(rect.MidX, size * 0.25f);
      path.LineTo(rect.MidX + (size / 2f) - cornerOffset, (size * 0.75f) - cornerOffset);
      return path;
    }

    internal static SKPath GetBottomArrowPath(SKRect rect, float strokeWidth)
    {
      var cornerOffset = strokeWidth / 2f;
      var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
      var path = new SKPath();
      // The open ends lie a quarter of size down, and the tip lies at three quarters.
      path.MoveTo(rect.MidX - (size / 2f) + cornerOffset, (size * 0.25f) + cornerOffset);
      path.LineTo(rect.MidX, size * 0.75f);
      path.LineTo(rect.MidX + (size / 2f) - cornerOffset, (size * 0.25f) + cornerOffset);
      return path;
    }

    internal static SKPath GetCrossPath(SKRect rect, float strokeWidth)
    {
      var offset = strokeWidth / 2f;
      var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
      var path = new SKPath();
      // Two separate strokes, a vertical one and then a horizontal one, each spanning the square
      // minus half a stroke at both ends. The MoveTo between them keeps them from being joined.
      path.MoveTo(rect.MidX, rect.MidY - (size / 2f) + offset);
      path.LineTo(rect.MidX, rect.MidY + (size / 2f) - offset);
      path.MoveTo(rect.MidX - (size / 2f) + offset, rect.MidY);
      path.LineTo(rect.MidX + (size / 2f) - offset, rect.MidY);
      return path;
    }

    internal static SKPath GetZoomInPath(SKRect rect, float strokeWidth)
    {
      var offset = strokeWidth / 2f;
      var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
      var path = new SKPath();
      // Builds the same plus shape as GetCrossPath.
      path.MoveTo(rect.MidX, rect.MidY - (size / 2f) + offset);
      path.LineTo(rect.MidX, rect.MidY + (size / 2f) - offset);
      path.MoveTo(rect.MidX - (size / 2f) + offset, rect.MidY);
      path.LineTo(rect.MidX + (size / 2f) - offset, rect.MidY);
      return path;
    }

    internal static SKPath GetZoomOutPath(SKRect rect, float strokeWidth)
    {
      var offset = strokeWidth / 2f;
      var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
      var path = new SKPath();
      // Draws only the horizontal bar of the plus shape.
      path.MoveTo(rect.MidX - (size / 2f) + offset, rect.MidY);
      path.LineTo(rect.MidX + (size / 2f) - offset, rect.MidY);
      return path;
    }

    internal static SKPath GetClosePath(SKRect rect, float strokeWidth)
    {
      var offset = strokeWidth / 2f;
      var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
      var path = new SKPath();
      // Draws two diagonals from corner to corner of the centred square, each inset by half a
      // stroke, giving an X.
      path.MoveTo(rect.MidX - (size / 2f) + offset, rect.MidY - (size / 2f) + offset);
      path.LineTo(rect.MidX + (size / 2f) - offset, rect.MidY + (size / 2f) - offset);
      path.MoveTo(rect.MidX + (size / 2f) - offset, rect.MidY - (size / 2f) + offset);
      path.LineTo(rect.MidX - (size / 2f) + offset, rect.MidY + (size / 2f) - offset);
      return path;
    }

    internal static SKPath GetPositionPath(SKRect rect, float strokeWidth)
    {
      var offset = strokeWidth / 2f;
      var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
      // The gap is a thirtieth of the icon. It separates the ring from the rim, and it also
      // lengthens the four ticks.
      var gapSize = size / 30f;
      var path = new SKPath();
      // The ring's radius leaves the gap plus a full stroke inside the half size. Example: size 60
      // and stroke 4 give offset 2 and gap 2, so the radius is 30-2-4 = 24.
      path.AddCircle(rect.MidX, rect.MidY, (size / 2f) - gapSize - (offset * 2f), SKPathDirection.Clockwise);
      // Each tick starts half a stroke inside the edge and runs inward past the ring. With the
      // numbers above, the top tick spans MidY-28 to MidY-20 and crosses the ring at MidY-24.
      path.MoveTo(rect.MidX, rect.MidY - (size / 2f) + offset);
      path.LineTo(rect.MidX, rect.MidY - (size / 2f) + (offset * 4f) + gapSize);
      path.MoveTo(rect.MidX, rect.MidY + (size / 2f) - offset);
      path.LineTo(rect.MidX, rect.MidY + (size / 2f) - (offset * 4f) - gapSize);
      path.MoveTo(rect.MidX - (size / 2f) + offset, rect.MidY);
      path.LineTo(rect.MidX - (size / 2f) + (offset * 4f) + gapSize, rect.MidY);
      path.MoveTo(rect.MidX + (size / 2f) - offset, rect.MidY);
      path.LineTo(rect.MidX + (size / 2f) - (offset * 4f) - gapSize, rect.MidY);
      return path;
    }

    internal static SKPath GetStationListPath(SKRect rect, float strokeWidth)
    {
      var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
      // Here the margin comes from the size, not from the stroke. strokeWidth only pushes the
      // outer dots further inward.
      var offset = size / 16;
      var radius = size / 8;
      var path = new SKPath();
      path.AddCircle(rect.MidX, rect.MidY, radius, SKPathDirection.Clockwise);
      // The outer dots are centred size/2 - size/16 - strokeWidth from the middle. Example: size
      // 64 and stroke 2 give radius 8 and centres at MidY-26, MidY and MidY+26.
      path.AddCircle(rect.MidX, rect.MidY - (size / 2f) + offset + strokeWidth, radius, SKPathDirection.Clockwise);
      path.AddCircle(rect.MidX, rect.MidY + (size / 2f) - offset - strokeWidth, radius, SKPathDirection.Clockwise);
      return path;
    }

    internal static SKPath GetMenuPath(SKRect rect, float strokeWidth)
    {
      var offset = strokeWidth / 2f;
      var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
      var path = new SKPath();
      path.MoveTo(rect.MidX - (size / 2f) + offset, rect.MidY - (size / 2f) + offset);
      path.LineTo(rect.MidX + (size / 2f) - offset, rect.MidY - (size / 2f) + offset);
      // The four bars are spaced evenly between the top and bottom lines, which are size minus one
      // stroke apart, so each step is (size - strokeWidth)/3. Example: size 30 and stroke 3 put
      // the bars at MidY-13.5, -4.5, +4.5 and +13.5.
      path.MoveTo(rect.MidX - (size / 2f) + offset, rect.MidY - (size / 2f) + offset + ((size - strokeWidth) / 3f));
      path.LineTo(rect.MidX + (size / 2f) - offset, rect.MidY - (size / 2f) + offset + ((size - strokeWidth) / 3f));
      path.MoveTo(rect.MidX - (size / 2f) + offset, rect.MidY + (size / 2f) - offset - ((size - strokeWidth) / 3f));
      path.LineTo(rect.MidX + (size / 2f) - offset, rect.MidY + (size / 2f) - offset - ((size - strokeWidth) / 3f));
      path.MoveTo(rect.MidX - (size / 2f) + offset, rect.MidY + (size / 2f) - offset);
      path.LineTo(rect.MidX + (size / 2f) - offset, rect.MidY + (size / 2f) - offset);
      return path;
    }

    internal static SKPath GetSearchPath(SKRect rect, float strokeWidth)
    {
      var offset = strokeWidth / 2f;
      var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
      var path = new SKPath();
      // The lens is a circle of radius size/3 minus half a stroke, shifted up and to the left of
      // the centre.
      path.AddCircle(rect.MidX - (size / 3f) + (offset * 3f), rect.MidY - (size / 3f) + (offset * 3f), (size / 3f) - offset, SKPathDirection.Clockwise);
      path.MoveTo(rect.MidX + offset, rect.MidY + offset);
      // The handle runs from just past the centre to the lower right corner, stopping 1.5
      // half-strokes short of it.
      path.LineTo(rect.MidX + (size / 2f) - (offset * 1.5f), rect.MidY + (size / 2f) - (offset * 1.5f));
      return path;
    }

    internal static SKPath GetCameraPath(SKRect rect, float strokeWidth)
    {
      var offset = strokeWidth / 2f;
      // Unlike the square icons, this one uses the full width and height. The lens and the small
      // circle scale with the width only.
      var width = rect.Right;
      var height = rect.Bottom;
      var path = new SKPath();
      var viewRect = new SKRect(offset, offset, width - offset, height - offset);
      // The body is the rect inset by half a stroke, with corner radius equal to the stroke width.
      path.AddRoundRect(viewRect, strokeWidth, strokeWidth, SKPathDirection.Clockwise);
      path.AddCircle(rect.MidX, rect.MidY, width / 5.5f, SKPathDirection.Clockwise);
      // The small circle sits a sixth of the width in from the body's top right corner.
      path.AddCircle(viewRect.Right - (width / 6f), viewRect.Top + (width / 6f), width / 14f, SKPathDirection.Clockwise);
      return path;
    }

    internal static SKPath GetEditPath(SKRect rect, float strokeWidth)
    {
      var offset = strokeWidth / 2f;
      var width = rect.Right;
      var height = rect.Bottom;
      var path = new SKPath();
      // Closed pencil body: a band running from the top right toward the centre, 2.5 half-strokes
      // to each side of the diagonal through the centre.
      path.MoveTo(width - (offset * 6f), offset);
      path.LineTo(rect.MidX - (offset * 2.5f), rect.MidY - (offset * 2.5f));
      path.LineTo(rect.MidX + (offset * 2.5f), rect.MidY + (offset * 2.5f));
      path.LineTo(width - offset, offset * 6f);
      path.Close();
      // An open frame starts at the top middle, runs left, down, right and then up to 55% of the
      // height, leaving its top right open where the pencil crosses.
      path.MoveTo(width * 0.5f, height * 0.15f);
      path.LineTo(offset * 6f, height * 0.15f);
      path.LineTo(offset * 6, height - offset);
      path.LineTo(width - (offset * 6f), height - offset);
      path.LineTo(width - (offset * 6f), height * 0.55f);
      // A closed triangle below and to the left of the band forms the tip. It is shifted two
      // half-strokes from the band's end points.
      path.MoveTo(rect.MidX - (offset * 2.5f) - (offset * 2f), rect.MidY - (offset * 2.5f) + (offset * 2f));
      path.LineTo(rect.MidX + (offset * 2.5f) - (offset * 2f), rect.MidY + (offset * 2.5f) + (offset * 2f));
      path.LineTo(rect.MidX - (offset * 2.5f) - (offset * 2f) - (offset * 2.5f), rect.MidY + (offset * 2.5f) + (offset * 2f) + (offset * 2.5f));
      path.Close();
      return path;
    }

    internal static SKPath GetFaultTrianglePath(SKRect rect, float strokeWidth)
    {
      var offset = strokeWidth / 2f;
      var width = rect.Right;
      var height = rect.Bottom;
      var path = new SKPath();
      // The apex is inset by a full stroke, and the base corners by a full stroke sideways but
      // only half a stroke from the bottom.
      path.MoveTo(rect.MidX, rect.MidY - (height / 2f) + (offset * 2f));
      path.LineTo(rect.MidX - (width / 2f) + (offset * 2f), rect.MidY + (height / 2f) - offset);
      path.LineTo(rect.MidX + (width / 2f) - (offset * 2f), rect.MidY + (height / 2f) - offset);
      path.Close();
      return path;
    }

    /// <summary>
    /// Lightning bolt shifted down by a tenth of the height, sized to sit inside the triangle from
    /// GetFaultTrianglePath.
    /// </summary>
    internal static SKPath GetFaultLightningPath(SKRect rect, float strokeWidth)
    {
      var offset = strokeWidth / 2f;
      var width = rect.Right;
      var height = rect.Bottom;
      var lightningOffset = height / 10f;
      var path = new SKPath();
      // Each y is shifted down by lightningOffset. The bolt reaches a fifth of the height above
      // and below that shifted centre, and a tenth of the width to each side.
      path.MoveTo(rect.MidX + offset, rect.MidY + lightningOffset - (height / 5f));
      path.LineTo(rect.MidX - (width / 10f), rect.MidY + lightningOffset + offset);
      path.LineTo(rect.MidX - offset, rect.MidY + lightningOffset + offset);
      path.LineTo(rect.MidX - offset, rect.MidY + lightningOffset + (height / 5f));
      path.LineTo(rect.MidX + (width / 10f), rect.MidY + lightningOffset - offset);
      path.LineTo(rect.MidX + offset, rect.MidY + lightningOffset - offset);
      path.Close();
      return path;
    }

    /// <summary>
    /// First part of the navigation icon: an open bent line. GetNavigationArrowHeadPath adds the arrow
    /// head.
    /// </summary>
    internal static SKPath GetNavigationLinePath(SKRect rect, float strokeWidth)
    {
      var offset = strokeWidth / 2f;
      var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
      var path = new SKPath();
      // Starts at the bottom edge, two strokes in from the left, rises to a quarter of size above
      // MidY, then turns right to MidX plus one stroke.
      path.MoveTo(rect.MidX - (size / 2f) + (offset * 4f), rect.MidY + (size / 2f) - offset);
      path.LineTo(rect.MidX - (size / 2f) + (offset * 4f), rect.MidY - (size / 4f));
      path.LineTo(rect.MidX + (offset * 2f), rect.MidY - (size / 4f));
      return path;
    }

    /// <summary>
    /// Closed arrow head whose vertical edge starts where GetNavigationLinePath ends.
    /// </summary>
    internal static SKPath GetNavigationArrowHeadPath(SKRect rect, float strokeWidth)
    {
      var offset = strokeWidth / 2f;
      var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
      var path = new SKPath();
      // The vertical edge at MidX plus one stroke spans from the top to MidY. The tip at the right
      // edge is at MidY - size/4, the same height as the line's horizontal leg.
      path.MoveTo(rect.MidX + (offset * 2f), rect.MidY - (size / 2f));
      path.LineTo(rect.MidX + (offset * 2f), rect.MidY);
      path.LineTo(rect.MidX + (size / 2f), rect.MidY - (size / 4f));
      path.Close();
      return path;
    }
    #endregion paths

    internal static ImageSource GetCircle(int width, int height, Color color, bool isStroke, byte alpha = 255)
    {
      // The surface is owned here and disposed once the snapshot is encoded. The returned
      // ImageSource keeps only the encoded data.
      var surface = SKSurface.Create(new SKImageInfo(width, height));
      surface.Canvas.Clear();
      var rect = surface.Canvas.LocalClipBounds;
      using (var paint = new SKPaint())
      {
        // Example with a 64x64 image: size 64, so a filled circle has radius 32-4 = 28, leaving a
        // margin of size/16 all round.
        var size = rect.Right <= rect.Bottom ? rect.Right : rect.Bottom;
        paint.IsAntialias = true;
        paint.Color = color.ToSKColor().WithAlpha(alpha);
        if (isStroke)
        {
          paint.StrokeCap = SKStrokeCap.Square;
          // The stroke is an eighth of the size. Half of it is taken off the radius, so the outer
          // edge of the ring lands where the filled circle's edge would be. For 64x64 this gives
          // stroke 8, radius 24 and outer edge 28.
          paint.StrokeWidth = size / 8f;
          paint.IsStroke = true;
          surface.Canvas.DrawCircle(rect.MidX, rect.MidY, (size / 2f) - (size / 16f) - (paint.StrokeWidth / 2f), paint);
        }
        else
        {
          surface.Canvas.DrawCircle(rect.MidX, rect.MidY, (size / 2f) - (size / 16f), paint);
        }
      }
      surface.Canvas.Flush();
      var snapshot = surface.Snapshot();
      // Encode with no arguments produces PNG bytes. Because those bytes are kept in data, the
      // snapshot and surface can be released before the image is shown.
      var data = snapshot.Encode();
      snapshot.Dispose();
      surface.Dispose();
      // The factory creates a new stream over the same data each time the image source asks for
      // one.
      return ImageSource.FromStream(() => data.AsStream());
    }

    internal static ImageSource GetImageFlag(string text, int width, int height, Color color1, Color color2, byte alpha = 255)
    {
      var surface = SKSurface.Create(new SKImageInfo(width, height));
      surface.Canvas.Clear();
      var rect = surface.Canvas.LocalClipBounds;
      using (var paint = new SKPaint())
      {
        var rectWidth = rect.Right;
        var rectHeight = rect.Bottom;

        SKPoint color1Position = new SKPoint(0, 0);
        SKPoint color2Position = new SKPoint(rect.Width, 0);

        paint.IsAntialias = true;
        paint.IsStroke = false;
        // The gradient runs horizontally from color1 at the left edge to color2 at the right edge.
        // Both colors take the given alpha.
        paint.Shader = SKShader.CreateLinearGradient(color1Position, color2Position, new SKColor[] { color1.ToSKColor().WithAlpha(alpha), color2.ToSKColor().WithAlpha(alpha) }, new float[] { 0, 1 }, SKShaderTileMode.Repeat);
        // The oval is inset by a sixteenth of the width and of the height, so its proportions
        // follow those of the image.
        surface.Canvas.DrawOval(rect.MidX, rect.MidY, rectWidth / 2f - (rectWidth / 16f), rectHeight / 2f - (rectHeight / 16f), paint);
        // The shader is cleared so the text is drawn in plain white rather than in the gradient.
        paint.Shader = null;
        paint.TextAlign = SKTextAlign.Center;
        paint.Color = Color.White.ToSKColor();
        
        SKRect textBounds = new SKRect();
        paint.MeasureText(text, ref textBounds);
        // The text shrinks or grows in 5% steps until it crosses 60% of the width; a text without
        // width (empty or blank) keeps its size. The branch is chosen by comparing against the
        // full width, not against 60%.
        if (textBounds.Width > rect.Width)
        {
          // Example with a 100-pixel width: a 150-pixel text shrinks until it is at most 60. A
          // 30-pixel text grows until it reaches 60. A 70-pixel text matches neither loop
          // condition and is left unchanged.
          while (textBounds.Width > rect.Width * 0.6f)
          {
            paint.TextSize *= 0.95f;
            paint.MeasureText(text, ref textBounds);
          }
        }
        else
        {
          while (textBounds.Width > 0 && textBounds.Width < rect.Width * 0.6f)
          {
            paint.TextSize *= 1.05f;
            paint.MeasureText(text, ref textBounds);
          }
        }
        
        // Text is centred horizontally by TextAlign.Center. Its baseline is placed half the
        // measured text height below MidY, so the glyphs sit roughly centred vertically.
        surface.Canvas.DrawText(text, rect.MidX, rect.MidY + (textBounds.Height / 2f), paint);
      }      
      surface.Canvas.Flush();
      var snapshot = surface.Snapshot();
      var data = snapshot.Encode();
      return ImageSource.FromStream(() => data.AsStream());
    }


  }
}
