/*
 * Wraps an array of labour history items for labour entries.
 */
namespace JalvaTro.Data.Models.Day.Labour
{
	public class GetLabourEntriesHistoryResponse
	{
        public LabourEntryHistoryResponseModel[] Items { get; set; }
	}
}
