/*
 * Bundles material history items with the unit and partner name arrays.
 */
namespace JalvaTro.Data.Models.Day.Material
{
	public class GetMaterialLookupsResponse
	{
        public MaterialEntryHistoryResponseModel[] History { get; set; }
        public string[] Units { get; set; }
        public string[] Partners { get; set; }
	}
}
