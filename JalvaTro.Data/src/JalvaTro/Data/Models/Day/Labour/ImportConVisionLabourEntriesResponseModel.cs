/*
 * Reports how many records the labour import brought in.
 */
namespace JalvaTro.Data.Models.Day.Labour
{
	public class ImportConVisionLabourEntriesResponseModel
	{
        public int ImportedRecordsCount { get; set; }
	}
}
