/*
 * The constructor builds the filtered part, so filtered.filter is ready for add calls.
 */
namespace Nortetec.Models.BackendApi
{
    public class Query
    {
        public Filtered filtered { get; set; }

        public Query()
        {
            filtered = new Filtered();
        }
    }
}
