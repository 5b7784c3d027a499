/*
 * Bundles labour history items with the profession and partner name arrays.
 */
namespace JalvaTro.Data.Models.Day.Labour
{
	public class GetLabourLookupsResponse
	{
        public LabourEntryHistoryResponseModel[] History { get; set; }
        public string[] Professions { get; set; }
        public string[] Partners { get; set; }
	}
}
