/*
 * SQLite row for a country keyed by key, with a label and postCode; languages is kept as JSON text
 * in languages_string.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;

namespace Nortetec.Models.Mapping
{
    public class Country
    {
        [PrimaryKey]
        public string key { get; set; }
        public string displayLabel { get; set; }
        public string postCode { get; set; }
        /// <summary>
        /// For example, {"en":"Label"} is stored as that JSON text and parsed again on every read.
        /// Setting null leaves the old text in place.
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
