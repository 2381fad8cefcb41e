/*
 * Holds one value of any type as match, stored as given.
 */
namespace Nortetec.Models.BackendApi
{
    public class Match<T>
    {
        // ATTRIBUTES
        public T match { get; set; }

        // CONSTRUCTOR
        public Match(T match)
        {
            this.match = match;
        }
    }
}
