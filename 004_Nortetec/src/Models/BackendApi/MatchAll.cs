/*
 * Has no members, so it serializes as an empty object for a match-all query.
 */
namespace Nortetec.Models.BackendApi
{
    public class MatchAll
    {
        public MatchAll()
        {
        }
    }
}
