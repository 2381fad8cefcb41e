/*
 * Holds two values whose types are chosen separately, as top_left and bottom_right; the
 * constructor stores both as given, unchecked.
 */
namespace Nortetec.Models.BackendApi
{
    public class GeoBoundingBoxPre<T1, T2>
    {
        // ATTRIBUTES
        public T1 top_left { get; set; }
        public T2 bottom_right { get; set; }

        // CONSTRUCTOR
        public GeoBoundingBoxPre(T1 top_left, T2 bottom_right)
        {
            this.top_left = top_left;
            this.bottom_right = bottom_right;
        }
    }
}
