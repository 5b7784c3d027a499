/*
 * Wraps a single other entry under the lowercase property otherEntry.
 */
namespace JalvaTro.Data.Models.Day.Other
{
	public class GetOtherEntryResponse
	{
        public OtherEntryResponseModel otherEntry { get; set; }
	}
}
