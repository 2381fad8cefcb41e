/*
 * SQLite row storing one filter string together with an integer type code.
 */
using SQLite;

namespace Nortetec.Models.Database
{
    public class Filter
    {
        [PrimaryKey, AutoIncrement]
        public long _id { get; set; }
        public int type { get; set; }
        public string filter { get; set; }
    }
}
