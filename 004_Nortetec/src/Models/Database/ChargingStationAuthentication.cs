/*
 * SQLite row linking one authentication string to a charging station id; the station column is
 * indexed but not unique, so one station can have several rows.
 */
using SQLite;

namespace Nortetec.Models.Database
{
    public class ChargingStationAuthentication
    {
        [PrimaryKey, AutoIncrement]
        public long _id { get; set; }

        [Indexed]
        public long chargingStation { get; set; }

        public string authentication { get; set; }

        public ChargingStationAuthentication() { }

        public ChargingStationAuthentication(long id, string auth)
        {
            this.chargingStation = id;
            this.authentication = auth;
        }

    }
}
