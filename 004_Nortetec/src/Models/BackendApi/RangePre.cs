/*
 * Holds one value of any type as lastUpdate, stored as given by the constructor.
 */
namespace Nortetec.Models.BackendApi
{
    public class RangePre<T>
    {
        // ATTRIBUTES
        public T lastUpdate { get; set; }

        // CONSTRUCTOR
        public RangePre(T lastUpdate)
        {
            this.lastUpdate = lastUpdate;
        }
    }
}
