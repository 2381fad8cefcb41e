/*
 * Holds one charging station as read from JSON with Newtonsoft and stored through SQLite
 * attributes, along with its connectors, contact lists, images and status records. Properties
 * marked JsonIgnore hold local values such as current_distance and the label maps, and are never
 * serialized.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Nortetec.Models.Station;
using Nortetec.Models.Generic;
using Nortetec.Models.Note;
using Nortetec.Extensions;
using SQLite;

namespace Nortetec.Models
{
	public class ChargingStation
	{
		public long nortetec_id { get; set; }
		public Coordinates coordinates { get; set; }
		public List<Connector> connectors { get; set; }
		public Details details { get; set; }
		public Address address { get; set; }
		public List<string> payments { get; set; }
		public List<string> authentications { get; set; }
		public List<Email> emails { get; set; }
		public List<Phone> phones { get; set; }
		public List<Url> urls { get; set; }
		public NortetecData nortetec_data { get; set; }
		public IsActive is_Active { get; set; }
		public Lifecyclestate lifecyclestate { get; set; }
		public List<Image> images { get; set; }

		/// <summary>
		/// Serialized as "operator", which is a C# keyword and so cannot be the property name.
		/// </summary>
		[JsonProperty ("operator")]
		public Station.Operator cs_operator { get; set; }

		public string costCurrency { get; set; }
		public int release { get; set; }
		/// <summary>
		/// Stays -1 when the JSON carries no lastUpdate.
		/// </summary>
		public long lastUpdate { get; set; } = -1;
		public string _id { get; set; }
		public string docType { get; set; }
		public string _rev { get; set; }
		public string sourceKey { get; set; }

		[JsonIgnore]
		public double current_distance { get; set; }

		[JsonIgnore]
		public bool isCompleteInLocalDb { get; set; }

		[JsonIgnore]
		public Dictionary<string, string> auth_labels { get; set; }

		[JsonIgnore]
		public Dictionary<string, string> payment_labels { get; set; }

		/// <summary>
		/// Excluded from both the SQLite table and JSON.
		/// </summary>
		[Ignore, JsonIgnore]
		public NoteData noteData { get; set; }
	}
}
