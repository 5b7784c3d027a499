/*
 * Response form of an other-entry notification; AuthorizedPersonId is nullable, so a recipient
 * without a person id comes back as null.
 */
using System;

namespace JalvaTro.Data.Models.Day.Other
{
	public class OtherEntryNotificationResponseModel
	{
        public int OtherEntryId { get; set; }
        public int Id { get; set; }
        public int? AuthorizedPersonId { get; set; }
        public string RecipientName { get; set; }
        public string RecipientEmail { get; set; }
        public DateTime CreatedAt { get; set; }
	}
}
