/*
 * SQLite row linking one payment string to a charging station id; the indexed station column is
 * not unique, so a station can have several payments.
 */
using SQLite;

namespace Nortetec.Models.Database
{
    public class ChargingStationPayment
    {
        [PrimaryKey, AutoIncrement]
        public long _id { get; set; }

        [Indexed]
        public long chargingStation { get; set; }

        public string payment { get; set; }

        public ChargingStationPayment() { }

        public ChargingStationPayment(long id, string pay)
        {
            this.chargingStation = id;
            this.payment = pay;
        }
    }
}
