/*
 * Icon list document with _id and _rev, filled by JSON deserialization.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Nortetec.Models.Mapping;

namespace Nortetec.Models
{
	public class IconMapping
	{
		public string _id { get; set; }
		public string _rev { get; set; }
		public List<Icon> icons { get; set; }

		public IconMapping() { }
	}
}
