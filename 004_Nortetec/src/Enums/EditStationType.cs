/*
 * Two station editing modes: New, the default zero value, and Edit.
 */
namespace Nortetec.Enums
{
    public enum EditStationType
    {
        New,
        Edit
    }
}
