/*
 * Labour history item for display; ToString yields Name, or an empty string when Name is null.
 */
namespace JalvaTro.Data.Models.Day.Labour
{
	public class LabourEntryHistoryModel
	{
        public string Name { get; set; }
        public string Profession { get; set; }
        public string Contractor { get; set; }

        public override string ToString()
        {
            return (Name ?? string.Empty).ToString();
        }
    }
}
