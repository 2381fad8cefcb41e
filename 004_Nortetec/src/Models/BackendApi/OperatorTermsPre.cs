/*
 * Holds one value of any type as address_country; the constructor stores it unchecked.
 */
namespace Nortetec.Models.BackendApi
{
    public class OperatorTermsPre<T>
    {
        // ATTRIBUTES
        public T address_country { get; set; }

        // CONSTRUCTOR
        public OperatorTermsPre(T address_country)
        {
            this.address_country = address_country;
        }
    }
}
