/*
 * Wraps a busy or free report for one connector. It copies the station's id and source key, and
 * sends the connector's position in station.connectors rather than its id, or -1 if no connector
 * has that id.
 */
using System;
using Nortetec.Models.Station;
using Nortetec.Models.Note;

namespace Nortetec.Models
{
	public class CsBusyNote
	{
		public long nortetec_id { get; set; }
		public string sourceKey { get; set; }
		public Object data { get; set; }

		public CsBusyNote(ChargingStation station, BusyStatus status, int connector_id, string dateTime)
		{
			this.nortetec_id = station.nortetec_id;
			this.sourceKey = station.sourceKey;
			connector_id = station.connectors.FindIndex(c => c.id == connector_id);
			this.data = new { busy = new { status, connector_id, dateTime } };
		}

		public enum BusyStatus
		{
			Release, Occupy
		}
	}
}
