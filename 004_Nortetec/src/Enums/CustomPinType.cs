/*
 * Four custom pin types, Location through SearchLocation, numbered zero to three.
 */
namespace Nortetec.Enums
{
    public enum CustomPinType
    {
        Location,
        Station,
        Troubled,
        SearchLocation
    }
}
