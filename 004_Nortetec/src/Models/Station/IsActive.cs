/*
 * Active state with a validation date and a note; CsNote compares value as an int.
 */
namespace Nortetec.Models.Station
{
	public class IsActive
	{
		public int value { get; set; }
		public string validationDate { get; set; }
		public string note { get; set; }
	}
}
