/*
 * Holds one value of any type as terms, stored as given.
 */
namespace Nortetec.Models.BackendApi
{
    public class Terms<T>
    {
        // ATTRIBUTES
        public T terms { get; set; }

        // CONSTRUCTOR
        public Terms(T terms)
        {
            this.terms = terms;
        }
    }
}
