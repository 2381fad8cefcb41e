/*
 * Link entry with value equality on value and type; the hash XORs both, and CsNote relies on this
 * to compare URL lists.
 */
namespace Nortetec.Models.Station
{
	public class Url
	{
		public string value { get; set; }
		public string type { get; set; }

		public override int GetHashCode()
		{
			return value.GetHashCode()
				^ type.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			Url url = obj as Url;
			if(url == null)
				return false;

			if(this.value != url.value) {
				return false;
			}
			if(this.type != url.type) {
				return false;
			}
			return true;
		}
	}
}
