/*
 * SQLite row describing one plug outlet option. It is keyed by lnmaPlugTypeClientId and carries
 * plug type, phase, voltage, default and maximum amps, and a ranking.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;

namespace Nortetec.Models.Mapping
{
    public class PlugOutlet
    {
        [PrimaryKey]
        public int lnmaPlugTypeClientId { get; set; }
        public int lnmaPlugTypeKey { get; set; }
        public int ranking { get; set; }
        public string displayLabel { get; set; }
        public string plugType { get; set; }
        public string phase { get; set; }
        public bool isAmpsVoltsInName { get; set; }
        public int volts { get; set; }
        public int amps_default { get; set; }
        public int amps_max { get; set; }

        /// <summary>
        /// Backed by languages_string as JSON text. Each read returns a new dictionary, and setting
        /// null keeps the stored text.
        /// </summary>
        [Ignore]
        public Dictionary<string, string> languages
        {
            get
            {
                return languages_string == null ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(languages_string);
            }
            set
            {
                if (value != null)
                {
                    languages_string = JsonConvert.SerializeObject(value);
                }
            }
        }

        public string languages_string { get; set; }
    }
}
