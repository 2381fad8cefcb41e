/*
 * Three image states; Removed is zero, so an unset value reads as Removed.
 */
namespace Nortetec.Models.Station
{
    public enum ImageNewOrRemoved
    {
        Removed,
        New,
        Existing
    }
}
