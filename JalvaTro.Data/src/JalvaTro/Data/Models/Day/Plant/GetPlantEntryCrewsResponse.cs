/*
 * Wraps the crew names for plant entries as one array.
 */
namespace JalvaTro.Data.Models.Day.Plant
{
	public class GetPlantEntryCrewsResponse
	{
        public string[] Crews { get; set; }
	}
}
