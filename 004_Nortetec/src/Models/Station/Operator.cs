/*
 * Station operator; id is nullable, so an operator may have only a name.
 */
namespace Nortetec.Models.Station
{
	public class Operator
	{
		public int? id { get; set; }
		public string name { get; set; }
	}
}
