/*
 * Five arrow orientations, with Default at zero followed by four directions.
 */
namespace Nortetec.Enums
{
    public enum ArrowOrientation
    {
        Default,
        Right,
        Top,
        Left,
        Bottom
    }
}
