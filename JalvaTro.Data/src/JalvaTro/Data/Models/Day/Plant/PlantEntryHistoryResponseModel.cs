/*
 * Response form of a plant history item: name, crew and contractor.
 */
namespace JalvaTro.Data.Models.Day.Plant
{
	public class PlantEntryHistoryResponseModel
	{
        public string Name { get; set; }
        public string Crew { get; set; }
        public string Contractor { get; set; }
    }
}
