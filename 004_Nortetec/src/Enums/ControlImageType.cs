/*
 * Fourteen control image kinds, starting with None as the default zero value.
 */
namespace Nortetec.Enums
{
    public enum ControlImageType
    {
        None,
        Arrow,
        Cross,
        StationList,
        Position,
        Close,
        Menu,
        Search,
        Camera,
        Edit,
        Fault,
        Navigation,
        ZoomIn,
        ZoomOut,
    }
}
