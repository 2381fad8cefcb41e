/*
 * SQLite row for a payment method keyed by key; its languages dictionary is stored as JSON text in
 * languages_string.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;
namespace Nortetec.Models.Mapping
{
    public class PaymentMethod
    {
        [PrimaryKey]
        public string key { get; set; }
        public string displayLabel { get; set; }

        /// <summary>
        /// Parsed again on each read, so changes to the returned dictionary persist only when it is
        /// assigned back. Null assignments are ignored.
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
