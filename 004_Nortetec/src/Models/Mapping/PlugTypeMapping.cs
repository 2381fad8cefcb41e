/*
 * SQLite row mapping a plug type key to its label and ranking; localized labels are stored as JSON
 * text in languages_string.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;

namespace Nortetec.Models.Mapping
{
    public class PlugTypeMapping
    {
        [PrimaryKey]
        public int plugTypeKey { get; set; }
        public string displayLabel { get; set; }
        public int ranking { get; set; }

        /// <summary>
        /// Each get deserializes a new dictionary, so it must be reassigned after changes. Null
        /// assignments are ignored.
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
