/*
 * Hit list of a search response: the total match count, the maximum score as a string, and the
 * returned station containers.
 */
using System.Collections.Generic;

namespace Nortetec.Models.BackendApi
{
    public class Hits
    {
        public int total { get; set; }
        public string max_score { get; set; }
        public List<ChargingStationContainer> hits { get; set; }

        public Hits() {
        }
    }
}
