/*
 * One sort clause, either by geo distance or by lastUpdate; the GeoDistance constructor sets only
 * the distance part and leaves lastUpdate null.
 */
namespace Nortetec.Models.BackendApi
{
    public class Sort
    {

        // ATTRIBUTES
        public GeoDistance _geo_distance { get; set; }
        public string lastUpdate { get; set; }

        // CONSTRUCTOR
        public Sort()
        {

        }

        public Sort(GeoDistance geoDistance)
        {
            this._geo_distance = geoDistance;
        }

    }
}
