/*
 * Four backend request kinds, ByBoundingBox through ByIdsList, numbered zero to three.
 */
namespace Nortetec.Models.BackendApi
{
    public enum BackendRequestType
    {
        ByBoundingBox,
        ByDistance,
        ById,
        ByIdsList
    }
}
