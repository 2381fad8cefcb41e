/*
 * Lists three Android entry input modes: AdjustResize, AdjustPan and AdjustNothing.
 */
namespace Nortetec.Enums
{
    public enum AndroidEntryInputMode
    {
        AdjustResize,
        AdjustPan,
        AdjustNothing
    }
}
