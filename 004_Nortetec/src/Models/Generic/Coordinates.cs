/*
 * Latitude and longitude pair that can be stored in SQLite and written as JSON; its integer key is
 * left out of the JSON.
 */
using SQLite;

namespace Nortetec.Models.Generic
{
    public class Coordinates
    {
        [PrimaryKey]
        [Newtonsoft.Json.JsonIgnore]
        public int _id { get; set; }

        public double lat { get; set; }
        public double lon { get; set; }

        public Coordinates() { }

        public Coordinates(double latitude, double longitude)
        {
            lat = latitude;
            lon = longitude;
        }
    }
}
