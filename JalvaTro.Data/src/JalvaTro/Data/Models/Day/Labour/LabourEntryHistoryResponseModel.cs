/*
 * Response form of a labour history item: name, profession and contractor.
 */
namespace JalvaTro.Data.Models.Day.Labour
{
	public class LabourEntryHistoryResponseModel
	{
        public string Name { get; set; }
        public string Profession { get; set; }
        public string Contractor { get; set; }
    }
}
