/*
 * Carries the contractors whose labour entries are to be imported.
 */
namespace JalvaTro.Data.Models.Day.Labour
{
	public class ImportConVisionLabourEntriesRequestModel
	{
        public ConVisionContractorRequestModel[] Contractors { get; set; }
	}
}
