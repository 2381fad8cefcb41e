/*
 * Holds one value of any type as range, stored as given.
 */
namespace Nortetec.Models.BackendApi
{
    public class Range<T>
    {
        // ATTRIBUTES
        public T range { get; set; }

        // CONSTRUCTOR
        public Range(T range)
        {
            this.range = range;
        }
    }
}
