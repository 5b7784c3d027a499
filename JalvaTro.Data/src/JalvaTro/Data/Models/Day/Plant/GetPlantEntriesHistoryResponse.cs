/*
 * Wraps an array of plant history items for plant entries.
 */
namespace JalvaTro.Data.Models.Day.Plant
{
	public class GetPlantEntriesHistoryResponse
	{
        public PlantEntryHistoryResponseModel[] Items { get; set; }
	}
}
