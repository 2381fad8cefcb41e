/*
 * Holds one value of any type as geo_bounding_box, set by the constructor without checks.
 */
namespace Nortetec.Models.BackendApi
{
    public class GeoBoundingBox<T>
    {
        // ATTRIBUTES
        public T geo_bounding_box { get; set; }

        // CONSTRUCTOR
        public GeoBoundingBox(T geo_bounding_box)
        {
            this.geo_bounding_box = geo_bounding_box;
        }
    }
}
