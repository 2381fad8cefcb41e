/*
 * Groups a note's connectors by kind of change. The constructor starts all four lists empty, so
 * null checks on a newly built container do not fire.
 */
using System.Collections.Generic;
using Nortetec.Models.Station;

namespace Nortetec.Models.Note
{
	public class ConnectorContainer
	{
		public List<Connector> created { get; set; }
		public List<Connector> removed { get; set; }
		public List<Connector> changed { get; set; }
		public List<Connector> unchanged { get; set; }

		public ConnectorContainer() {
			created = new List<Connector>();
			removed = new List<Connector>();
			changed = new List<Connector>();
			unchanged = new List<Connector>();
		}
	}
}
