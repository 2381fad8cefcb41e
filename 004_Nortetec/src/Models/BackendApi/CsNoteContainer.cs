/*
 * Holds note data as nested string dictionaries, plus its images and connectors.
 */
using System.Collections.Generic;

namespace Nortetec.Models.BackendApi
{
    public class CsNoteContainer
    {
		public Dictionary<string, Dictionary<string, string>> data { get; set; }
		public List<Station.Image> images { get; set; }
		public Note.ConnectorContainer connectors { get; set; }
	}
}
