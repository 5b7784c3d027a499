/*
 * Notification record for an other entry; AuthorizedPersonId is a plain int, unlike the nullable
 * one in the response model.
 */
using System;

namespace JalvaTro.Data.Models.Day.Other
{
	public class OtherEntryNotificationModel
	{
        public int OtherEntryId { get; set; }
        public int Id { get; set; }
        public int AuthorizedPersonId { get; set; }
        public string RecipientName { get; set; }
        public string RecipientEmail { get; set; }
        public DateTime CreatedAt { get; set; }
	}
}
