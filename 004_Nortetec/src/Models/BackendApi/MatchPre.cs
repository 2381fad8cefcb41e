/*
 * Holds one value of any type as is_Active_value, stored unchanged by the constructor.
 */
namespace Nortetec.Models.BackendApi
{
    public class MatchPre<T>
    {
        // ATTRIBUTES
        public T is_Active_value { get; set; }

        // CONSTRUCTOR
        public MatchPre(T is_Active_value)
        {
            this.is_Active_value = is_Active_value;
        }
    }
}
