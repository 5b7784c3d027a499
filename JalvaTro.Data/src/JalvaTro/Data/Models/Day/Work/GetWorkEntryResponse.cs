/*
 * Wraps a single work entry under the lowercase property workEntry.
 */
namespace JalvaTro.Data.Models.Day.Work
{
	public class GetWorkEntryResponse
	{
        public WorkEntryResponseModel workEntry { get; set; }
	}
}
