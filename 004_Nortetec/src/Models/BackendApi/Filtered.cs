/*
 * Pairs the match query with the filter. The constructor creates both, so a new instance matches
 * charging-station documents with an empty filter.
 */
namespace Nortetec.Models.BackendApi
{
    public class Filtered
    {
        public QueryMatch query { get; set; }
        public Filter filter { get; set; }

        public Filtered()
        {
            query = new QueryMatch();
            filter = new Filter();
        }
    }
}
