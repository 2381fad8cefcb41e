/*
 * Extra station attributes, each held as a string rather than a parsed type.
 */
namespace Nortetec.Models.Station
{
	public class NortetecData
	{
		public string last_modified { get; set; }
		public string open24h { get; set; }
		public string freeForCharge { get; set; }
		public string isPrivate { get; set; }
		public string activestate { get; set; }
	}
}
