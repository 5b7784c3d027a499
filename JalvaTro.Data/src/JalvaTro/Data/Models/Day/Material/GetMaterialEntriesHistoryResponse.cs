/*
 * Wraps an array of material history items for material entries.
 */
namespace JalvaTro.Data.Models.Day.Material
{
	public class GetMaterialEntriesHistoryResponse
	{
        public MaterialEntryHistoryResponseModel[] Items { get; set; }
	}
}
