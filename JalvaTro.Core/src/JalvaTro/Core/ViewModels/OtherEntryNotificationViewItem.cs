/*
 * Wraps a notification record for display: the constructor copies the notification's ids,
 * recipient name and email, and creation time, and leaves PictureData null so the caller can fill
 * it from a matching authorized person.
 */
using MvvmCross.Commands;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Other;

namespace JalvaTro.Core.ViewModels
{
    public class OtherEntryNotificationViewItem: OtherEntryNotificationModel
    {
        /// <summary>
        /// Person picture
        /// </summary>
        public byte[] PictureData { get; set; }

        /// <summary>
        /// PictureData is not copied here; it stays null until the caller sets it.
        /// </summary>
        public OtherEntryNotificationViewItem(OtherEntryNotificationModel otherEntryNotificationModel)
        {
            this.OtherEntryId = otherEntryNotificationModel.OtherEntryId;
            this.Id = otherEntryNotificationModel.Id;
            this.AuthorizedPersonId = otherEntryNotificationModel.AuthorizedPersonId;
            this.RecipientName = otherEntryNotificationModel.RecipientName;
            this.RecipientEmail = otherEntryNotificationModel.RecipientEmail;
            this.CreatedAt = otherEntryNotificationModel.CreatedAt;
        }
    }
}
