/*
 * Sort by distance from a point on lsdetails.coordinates. The shorter constructors chain to the
 * full one, defaulting to ascending order in kilometres and, with no arguments, to a new
 * Coordinates.
 */
using Nortetec.Models.Generic;
using Newtonsoft.Json;

namespace Nortetec.Models.BackendApi
{
    public class GeoDistance
    {

        // ATTRIBUTES
        [JsonProperty("lsdetails.coordinates")]
        public Coordinates lsdetails_coordinates { get; set; }
        /// <summary>
        /// Order and unit are stored as given, with no validation.
        /// </summary>
        public string order { get; set; }
        public string unit { get; set; }

        // CONSTRUCTORS
        public GeoDistance() : this(new Coordinates())
        {
        }

        public GeoDistance(Coordinates coordinates) : this(coordinates, "asc", "km")
        {
        }

        public GeoDistance(Coordinates coordinates, string order, string unit)
        {
            this.lsdetails_coordinates = coordinates;
            this.order = order;
            this.unit = unit;
        }
    }
}
