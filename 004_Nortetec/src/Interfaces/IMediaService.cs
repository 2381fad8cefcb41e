/*
 * Contract that takes image bytes, target width, height and quality, and returns bytes.
 */
namespace Nortetec.Interfaces
{
    public interface IMediaService
    {
        byte[] ResizeImage(byte[] imageData, float width, float height, int quality);
    }
}
