/*
 * SQLite row for an authentication method keyed by type; its languages dictionary is stored as
 * JSON text in the languages_string column.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;

namespace Nortetec.Models.Mapping
{
    public class AuthenticationMethod
    {

        [PrimaryKey]
        public string type { get; set; }
        public string displayLabel { get; set; }

        /// <summary>
        /// Deserialized afresh on each read, so edits to the returned dictionary are lost unless it
        /// is assigned back. Assigning null keeps the stored text.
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
