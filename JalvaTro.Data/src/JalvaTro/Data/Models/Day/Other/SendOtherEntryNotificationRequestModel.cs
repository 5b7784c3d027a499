/*
 * Lists the authorized person ids to notify about an other entry.
 */
namespace JalvaTro.Data.Models.Day.Other
{
	public class SendOtherEntryNotificationRequestModel
	{
        public int[] AuthorizedPersonIds { get; set; }
	}
}
