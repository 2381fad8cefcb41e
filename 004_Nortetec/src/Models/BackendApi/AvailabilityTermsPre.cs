/*
 * Holds one value of any type as authentications, stored by the constructor as given, null
 * included.
 */
namespace Nortetec.Models.BackendApi
{
    public class AvailabilityTermsPre<T>
    {
        // ATTRIBUTES
        public T authentications { get; set; }

        // CONSTRUCTOR
        public AvailabilityTermsPre(T authentications)
        {
            this.authentications = authentications;
        }
    }
}
