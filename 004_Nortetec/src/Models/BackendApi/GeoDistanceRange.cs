/*
 * Distance filter around a point on lsdetails.coordinates, with the distance written as a string
 * with its unit. The constructors chain to the full one: the default is "100km", and an integer
 * distance gets "km" appended, so 25 becomes "25km".
 */
using Nortetec.Models.Generic;
using Newtonsoft.Json;

namespace Nortetec.Models.BackendApi
{
    public class GeoDistanceRange
    {
        // ATTRIBUTES
        [JsonProperty("lsdetails.coordinates")]
        public Coordinates lsdetails_coordinates { get; set; }
        /// <summary>
        /// Not normalized here; BackendRequest appends "km" to bare numbers before passing them in.
        /// </summary>
        public string distance { get; set; }

        // CONSTRUCTOR
        public GeoDistanceRange() : this(new Coordinates())
        {
        }

        public GeoDistanceRange(Coordinates coordinates) : this(coordinates, "100km")
        {
        }

        public GeoDistanceRange(Coordinates coordinates, int distance) : this(coordinates, distance.ToString() + "km")
        {
        }

        public GeoDistanceRange(Coordinates coordinates, string distance)
        {
            this.lsdetails_coordinates = coordinates;
            this.distance = distance;
        }
    }
}
