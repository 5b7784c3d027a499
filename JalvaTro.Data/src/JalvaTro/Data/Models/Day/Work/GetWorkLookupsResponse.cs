/*
 * Holds the unit and partner name arrays for work entries.
 */
namespace JalvaTro.Data.Models.Day.Work
{
	public class GetWorkLookupsResponse
	{
        public string[] Units { get; set; }
        public string[] Partners { get; set; }
    }
}
