/*
 * Holds one image payload string and its content type; the second constructor defaults the type to
 * image/jpeg.
 */
namespace Nortetec.Models.Note
{
    public class ImageData
    {
        public string content_type { get; set; }
        public string data { get; set; }

        public ImageData()
        {
        }

        public ImageData(string image, string contentType = "image/jpeg")
        {
            data = image;
            content_type = contentType;
        }

    }
}
