/*
 * Three gradient directions; TopBottom is zero and therefore the default value.
 */
namespace Nortetec.Enums
{
    public enum GradientOrientation
    {
        TopBottom,
        LeftRight,
        TopLeftBottomRight
    }
}
