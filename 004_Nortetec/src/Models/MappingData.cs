/*
 * Lookup document with _id and _rev. It holds authentication and payment methods, plug type
 * mappings, countries, and plugs and outlets as lists deserialized from JSON.
 */
using System.Collections.Generic;
using Nortetec.Models.Mapping;
using Newtonsoft.Json;
using SQLite;

namespace Nortetec.Models
{
	public class MappingData
	{
		public string _id { get; set; }
		public string _rev { get; set; }
		public List<AuthenticationMethod> authenticationMethods { get; set; }
		public List<PlugTypeMapping> plugTypeMapping { get; set; }
		public List<Country> countryList { get; set; }
		public List<PaymentMethod> paymentMethods { get; set; }
		public List<PlugOutlet> plugsAndOutlets { get; set; }

		public MappingData() { }
	}
}
