/*
 * Include and exclude lists for partial results; both start empty so callers can use AddRange
 * without null checks.
 */
using System.Collections.Generic;

namespace Nortetec.Models.BackendApi
{
    public class MapData
    {
        public List<string> include { get; set; }
        public List<string> exclude { get; set; }

        public MapData() {
            include = new List<string>();
            exclude = new List<string>();
        }
    }
}
