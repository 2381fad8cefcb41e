using Newtonsoft.Json;

namespace Nortetec.Models.Station
{
	/// <summary>
	/// Compared by value and type; a null field hashes as 0.
	/// </summary>
	public class Email
	{
		public string value { get; set; }
		public string type { get; set; }

		public override int GetHashCode()
		{
			return (value?.GetHashCode() ?? 0)
				^ (type?.GetHashCode() ?? 0);
		}

		public override bool Equals(object obj)
		{
			Email email = obj as Email;
			if(email == null)
				return false;

			if(this.value != email.value) {
				return false;
			}
			if(this.type != email.type) {
				return false;
			}
			return true;
		}
	}
}
