/*
 * Unspecified is -1, so Authentication starts at 0 and Open24Hours is 6.
 */
namespace Nortetec.Enums
{
    public enum DropDownDataType
    {
        Unspecified = -1,
        Authentication,
        Payment,
        Connector,
        Country,
        Language,
        ActiveState,
        Open24Hours
    }
}
