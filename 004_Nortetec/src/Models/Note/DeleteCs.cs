/*
 * Id of the station a note asks to delete; 0 means none was set.
 */
namespace Nortetec.Models.Note
{
	public class DeleteCs
	{
		public long nortetec_id = 0;
	}
}
