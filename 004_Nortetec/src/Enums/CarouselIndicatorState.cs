/*
 * Two carousel indicator states: Selected is zero, Unselected is one.
 */
namespace Nortetec.Enums
{
    public enum CarouselIndicatorState
    {
        Selected,
        Unselected
    }
}
