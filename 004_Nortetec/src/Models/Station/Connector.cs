/*
 * Connector of a station, stored in SQLite with its own auto-increment key and an indexed link to
 * its parent. It is serialized without those keys or the display-only fields. Value equality
 * covers five plug and power fields and ignores id, which lets CsNote find removed connectors with
 * Except.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;

namespace Nortetec.Models.Station
{
	public class Connector
	{
		[PrimaryKey, AutoIncrement, JsonIgnore]
		public long _id { get; set; }
		[JsonIgnore, Indexed]
		public long _foreign { get; set; }
		public int id { get; set; }
		public int? volts { get; set; }
		[Ignore]
		public List<int> lnmaPlugTypeSearchKeys { get; set; }
		public int? amps { get; set; }
		public int? watts { get; set; }
		public int connectorCount { get; set; }
		public int lnmaPlugTypeKey { get; set; }
		public string plugType { get; set; }
		public int lnmaPlugTypeClientId { get; set; }
		public string phase { get; set; }
		[JsonIgnore]
		public string mode { get; set; }

		[Ignore, JsonIgnore]
		public int ranking { get; set; }
		[Ignore, JsonIgnore]
		public string label { get; set; }
		[Ignore, JsonIgnore]
		public string busyTime { get; set; }
		[Ignore, JsonIgnore]
		public bool isNew { get; set; }
		[Ignore, JsonIgnore]
		public bool isUpdate { get; set; }

		/// <summary>
		/// Shallow copy, except that lnmaPlugTypeSearchKeys gets its own list, so the copy's keys
		/// can change without touching the original. A null list becomes an empty one.
		/// </summary>
		public Connector Clone() {
			Connector conn = (Connector)MemberwiseClone();
			conn.lnmaPlugTypeSearchKeys = new List<int>();
			if (lnmaPlugTypeSearchKeys != null) {
				foreach (var key in lnmaPlugTypeSearchKeys) {
					conn.lnmaPlugTypeSearchKeys.Add(key);
				}
			}
			return conn;
		}

		/// <summary>
		/// XOR of the same five fields that Equals compares, so equal connectors hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return lnmaPlugTypeClientId.GetHashCode()
				^ volts.GetHashCode()
				^ amps.GetHashCode()
				^ watts.GetHashCode()
				^ connectorCount.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			Connector conn = obj as Connector;
			if(conn == null)
				return false;

			if (this.lnmaPlugTypeClientId != conn.lnmaPlugTypeClientId) {
				return false;
			}
			if (this.volts != conn.volts) {
				return false;
			}
			if (this.amps != conn.amps) {
				return false;
			}
			if (this.watts != conn.watts) {
				return false;
			}
			if (this.connectorCount != conn.connectorCount) {
				return false;
			}
			return true;
		}
	}
}
