/*
 * Deserialized search response: the time taken, a timeout flag, shard counts, and the hits holding
 * the matched stations.
 */
namespace Nortetec.Models.BackendApi
{
    public class BackendResponse
    {
        public int took { get; set; }
        public bool timed_out { get; set; }
        public Shards _shards { get; set; }
        public Hits hits { get; set; }

        public BackendResponse() { }
    }
}
