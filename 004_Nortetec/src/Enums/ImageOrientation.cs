/*
 * The values skip two: Left is 0, Top 1, Bottom 3, Right 4.
 */
namespace Nortetec.Enums
{
    public enum ImageOrientation
    {
        Left,
        Top,
        Bottom = 3,
        Right
    }
}
