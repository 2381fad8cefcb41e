/*
 * Wrapper that places one station under mapData.
 */
namespace Nortetec.Models.Station
{
	public class Fields
	{
		public ChargingStation mapData { get; set; }
	}
}
