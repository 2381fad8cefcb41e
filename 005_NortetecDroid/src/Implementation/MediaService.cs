/*
 * Decodes image bytes, scales the bitmap so its longer side equals the requested bound while
 * keeping the aspect ratio, and returns it re-encoded as JPEG at the given quality. Images smaller
 * than the bound are enlarged.
 */
using System.IO;
using Nortetec.Droid.Implementation;
using Nortetec.Interfaces;
using Android.Graphics;
using Android.Media;

[assembly: Xamarin.Forms.Dependency(typeof(MediaService))]
namespace Nortetec.Droid.Implementation
{
    public class MediaService : IMediaService
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height, int quality)
        {
            BitmapFactory.Options options = new BitmapFactory.Options();
            Bitmap bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);
            int originalHeight = bitmap.Height;
            int originalWidth = bitmap.Width;

            float newHeight = 0f;
            float newWidth = 0f;

            // Taller images are fitted to height; wider or square ones to width. For example,
            // 4000x3000 with width 800 gives ratio 5 and 800x600, and 3000x4000 with height 600
            // gives ratio about 6.67 and 450x600.
            if (originalHeight > originalWidth)
            {
                newHeight = height;
                float ratio = originalHeight / height;
                newWidth = originalWidth / ratio;
            }
            else
            {
                newWidth = width;
                float ratio = originalWidth / width;
                newHeight = originalHeight / ratio;
            }

            // The int casts truncate fractional sizes, and the true flag asks for filtered
            // scaling.
            Bitmap scaled = Bitmap.CreateScaledBitmap(bitmap, (int)newWidth, (int)newHeight, true);
            // The source is recycled right after scaling to free native memory early, unless
            // scaling returned the source itself (already of that size); it is not used afterwards.
            if (scaled != bitmap) bitmap.Recycle();

            using (MemoryStream stream = new MemoryStream())
            {
                scaled.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);
                // The scaled bitmap can be recycled here because its bytes are already in the
                // stream.
                scaled.Recycle();

                return stream.ToArray();
            }
        }
    }
}
