/*
 * Five filter kinds, Authentication through IsActive, numbered zero to four.
 */
namespace Nortetec.Enums
{
    public enum FilterType
    {
        Authentication,
        Payment,
        Connector,
        Country,
        IsActive
    }
}
