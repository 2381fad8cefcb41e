/*
 * Holds one value of any type as gte, stored as given.
 */
namespace Nortetec.Models.BackendApi
{
    public class GtePre<T>
    {
        // ATTRIBUTES
        public T gte { get; set; }

        // CONSTRUCTOR
        public GtePre(T gte)
        {
            this.gte = gte;
        }
    }
}
