/*
 * Copies attachment metadata between the response shape, the in-memory EntryAttachment and its
 * offline stored form. Every overload writes into the caller's target and returns that same
 * instance, so calls can be chained. Only the offline-to-memory direction also moves Data, the
 * edit state and the preview bytes.
 */
using GalroVan.Data.Classes;
using GalroVan.Data.Models;

namespace JalvaTro.Data.Models.Day.EntryAttachments
{
    public class EntryAttachmentMapper
    {
        /// <summary>
        /// Data, EditState and Preview on the target are left as they were.
        /// </summary>
        public static EntryAttachment Map(EntryAttachment target, EntryAttachmentResponseModel source)
        {
            target.SectionId = source.SectionId;
            target.EntryId = source.EntryId;
            target.Id = source.Id;
            target.Name = source.Name;
            target.Size = source.Size;
            target.IsImage = source.IsImage;
            target.PreviewAvailable = source.PreviewAvailable;
            target.ContentType = source.ContentType;

            return target;
        }

        /// <summary>
        /// The attachment's Data, edit state and preview are not written to the offline form here.
        /// </summary>
        public static EntryAttachmentOfflineModel Map(EntryAttachmentOfflineModel target, EntryAttachment source)
        {
            target.SectionId = source.SectionId;
            target.EntryId = source.EntryId;
            target.Id = source.Id;
            target.Name = source.Name;
            target.Size = source.Size;
            target.IsImage = source.IsImage;
            target.PreviewAvailable = source.PreviewAvailable;
            target.ContentType = source.ContentType;

            return target;
        }

        public static EntryAttachment Map(EntryAttachment target, EntryAttachmentOfflineModel source)
        {
            target.SectionId = source.SectionId;
            target.EntryId = source.EntryId;
            target.Id = source.Id;
            target.Name = source.Name;
            target.Size = source.Size;
            target.IsImage = source.IsImage;
            target.PreviewAvailable = source.PreviewAvailable;
            target.ContentType = source.ContentType;
            target.Data = source.Data;
            // The stored value must match the underlying number of an EditState member.
            target.EditState = (EditState) source.EditState;

            // When PreviewAvailable is false no Preview is set, and any Preview the target already
            // had is kept.
            if (source.PreviewAvailable)
            {
                target.Preview = new EntryAttachmentPreview(target) { Data = source.PreviewData };
            }

            return target;
        }
    }
}
