/*
 * Holds the specification and partner name arrays for other entries.
 */
namespace JalvaTro.Data.Models.Day.Other
{
	public class GetOtherLookupsResponse
	{
        public string[] Specifications { get; set; }
        public string[] Partners { get; set; }
	}
}
