/*
 * Holds one value of any type as not, stored as given.
 */
namespace Nortetec.Models.BackendApi
{
    public class Not<T>
    {
        // ATTRIBUTES
        public T not { get; set; }

        // CONSTRUCTOR
        public Not(T not)
        {
            this.not = not;
        }
    }
}
