/*
 * Wraps a single plant entry under the lowercase property plantEntry.
 */
namespace JalvaTro.Data.Models.Day.Plant
{
	public class GetPlantEntryResponse
	{
        public PlantEntryResponseModel plantEntry { get; set; }
	}
}
