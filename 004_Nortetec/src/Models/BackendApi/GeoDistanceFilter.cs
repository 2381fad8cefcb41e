/*
 * Holds one value of any type as geo_distance, stored unchecked by the constructor.
 */
namespace Nortetec.Models.BackendApi
{
    public class GeoDistance<T>
    {
        // ATTRIBUTES
        public T geo_distance { get; set; }

        // CONSTRUCTOR
        public GeoDistance(T geo_distance)
        {
            this.geo_distance = geo_distance;
        }
    }
}
