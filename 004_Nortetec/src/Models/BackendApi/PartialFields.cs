/*
 * Holds the field lists under mapData, the same name ChargingStationContainer reads back through
 * fields.mapData.
 */
namespace Nortetec.Models.BackendApi
{
    public class PartialFields
    {
        public MapData mapData { get; set; }

        public PartialFields()
        {
            mapData = new MapData();
        }
    }
}
