/*
 * Plant history item for display; ToString yields Name, or an empty string when Name is null.
 */
namespace JalvaTro.Data.Models.Day.Plant
{
	public class PlantEntryHistoryModel
	{
        public string Name { get; set; }
        public string Crew { get; set; }
        public string Contractor { get; set; }

        public override string ToString()
        {
            return (Name ?? string.Empty).ToString();
        }
    }
}
