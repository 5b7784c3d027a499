/*
 * Wraps the referenced other entries as one array.
 */
namespace JalvaTro.Data.Models.Day.Other
{
	public class GetReferencedOtherEntriesResponse
	{
        public OtherEntryResponseModel[] Items { get; set; }
	}
}
