/*
 * Lifecycle value and its date, both kept as plain strings.
 */
namespace Nortetec.Models.Generic
{
    public class Lifecyclestate
    {
        public string value { get; set; }
        public string date { get; set; }
    }
}
