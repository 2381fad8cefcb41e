/*
 * Image file names a note adds or removes; both lists start null.
 */
using System.Collections.Generic;
using Nortetec.Models.Station;

namespace Nortetec.Models.Note
{
	public class ImageContainer
	{
		public List<string> created { get; set; }
		public List<string> removed { get; set; }
	}
}
