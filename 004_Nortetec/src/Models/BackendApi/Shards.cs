/*
 * Shard counts from a search response: total, successful and failed.
 */
namespace Nortetec.Models.BackendApi
{
    public class Shards
    {
        public int total { get; set; }
        public int successful { get; set; }
        public int failed { get; set; }

        public Shards() {
        }
    }
}
