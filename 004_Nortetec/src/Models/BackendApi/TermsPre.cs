/*
 * Holds one value of any type as nortetec_id, stored unchanged by the constructor.
 */
namespace Nortetec.Models.BackendApi
{
    public class TermsPre<T>
    {
        // ATTRIBUTES
        public T nortetec_id { get; set; }

        // CONSTRUCTOR
        public TermsPre(T nortetec_id)
        {
            this.nortetec_id = nortetec_id;
        }
    }
}
