/*
 * Wraps the notifications for other entries as one array.
 */
namespace JalvaTro.Data.Models.Day.Other
{
	public class GetOtherEntryNotificationsResponse
	{
        public OtherEntryNotificationResponseModel[] Items { get; set; }
	}
}
