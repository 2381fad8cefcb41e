/*
 * Phone entry with value equality on value and type, which lets CsNote's Except calls detect added
 * or removed numbers regardless of list order.
 */
namespace Nortetec.Models.Station
{
	public class Phone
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
			Phone phone = obj as Phone;
			if(phone == null)
				return false;

			if(this.value != phone.value) {
				return false;
			}
			if(this.type != phone.type) {
				return false;
			}
			return true;
		}
	}
}
