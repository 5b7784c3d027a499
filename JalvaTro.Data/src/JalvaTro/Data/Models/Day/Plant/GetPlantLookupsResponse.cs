/*
 * Bundles plant history items with the crew and partner name arrays.
 */
namespace JalvaTro.Data.Models.Day.Plant
{
	public class GetPlantLookupsResponse
	{
        public PlantEntryHistoryResponseModel[] History { get; set; }
        public string[] Crews { get; set; }
        public string[] Partners { get; set; }
	}
}
