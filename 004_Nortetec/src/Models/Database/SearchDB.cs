/*
 * Lightweight SQLite row per station for searching: indexed position, country and active flag,
 * plus plug types, payments and authentications, each kept in its column as one pipe-joined
 * string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SQLite;

namespace Nortetec.Models.Database
{
    public class SearchDB
    {
        [PrimaryKey]
        public long nortetec_id { get; set; }

        [Indexed]
        public double lat { get; set; }

        [Indexed]
        public double lon { get; set; }
        [Indexed]
        public string country { get; set; }
        [Indexed]
        public int active_value { get; set; }

        /// <summary>
        /// Getter splits the column on '|' and returns null when it is null; setter joins with '|'
        /// and ignores a null list, keeping the old string. Example: ["A","B"] stores "A|B"; an
        /// empty list stores "", which reads back as one empty entry; a value containing '|' splits
        /// apart on read.
        /// </summary>
        [Ignore]
        public List<string> plug_types { get { return plug_types_string?.Split('|').ToList(); } set { StringBuilder sb = new StringBuilder(); if (value != null) { foreach (string s in value) { if (sb.Length > 0) { sb.Append("|"); } sb.Append(s); } plug_types_string = sb.ToString(); } } }
        public string plug_types_string { get; set; }

        /// <summary>
        /// Same pipe-joined scheme as plug_types, stored in payments_string.
        /// </summary>
        [Ignore]
        public List<string> payments { get { return payments_string?.Split('|').ToList(); } set { StringBuilder sb = new StringBuilder(); if (value != null) { foreach (string s in value) { if (sb.Length > 0) { sb.Append("|"); } sb.Append(s); } payments_string = sb.ToString(); } } }
        public string payments_string { get; set; }

        /// <summary>
        /// Same pipe-joined scheme, stored in authentications_string.
        /// </summary>
        [Ignore]
        public List<string> authentications { get { return authentications_string?.Split('|').ToList(); } set { StringBuilder sb = new StringBuilder(); if (value != null) { foreach (string s in value) { if (sb.Length > 0) { sb.Append("|"); } sb.Append(s); } authentications_string = sb.ToString(); } } }
        public string authentications_string { get; set; }
    }
}
