/*
 * Holds one value of any type as connectors_lnmaPlugTypeSearchKeys; the constructor stores it
 * unchecked, so null passes through.
 */
namespace Nortetec.Models.BackendApi
{
    public class ConnectorTermsPre<T>
    {
        // ATTRIBUTES
        public T connectors_lnmaPlugTypeSearchKeys { get; set; }

        // CONSTRUCTOR
        public ConnectorTermsPre(T connectors_lnmaPlugTypeSearchKeys)
        {
            this.connectors_lnmaPlugTypeSearchKeys = connectors_lnmaPlugTypeSearchKeys;
        }
    }
}
