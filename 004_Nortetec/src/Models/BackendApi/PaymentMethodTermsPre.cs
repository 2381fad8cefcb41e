/*
 * Holds one value of any type as payments; the constructor stores it unchecked.
 */
namespace Nortetec.Models.BackendApi
{
    public class PaymentMethodTermsPre<T>
    {
        // ATTRIBUTES
        public T payments { get; set; }

        // CONSTRUCTOR
        public PaymentMethodTermsPre(T payments)
        {
            this.payments = payments;
        }
    }
}
