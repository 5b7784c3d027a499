/*
 * Storage form of an EntryAttachment. The constructor copies the online fields into flat columns,
 * keeping the edit state as a byte and taking the preview's bytes directly.
 */
using GalroVan.Data.Classes;
using GalroVan.Data.Models;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
	public class EntryAttachmentOfflineModel : AttachmentMetadata
	{
		public EntryAttachmentOfflineModel()
		{

		}

		public EntryAttachmentOfflineModel(EntryAttachment attachment)
		{
			EntryId = attachment.EntryId;
			Id = attachment.Id;
			Name = attachment.Name;
			Size = attachment.Size;
			IsImage = attachment.IsImage;
			PreviewAvailable = attachment.PreviewAvailable;
			ContentType = attachment.ContentType;
			Data = attachment.Data;
			// Stored as the enum's numeric value cast to byte.
			EditState = (byte)attachment.EditState;

			// Without a preview, PreviewData keeps its null default.
			if (attachment.Preview != null)
			{
				PreviewData = attachment.Preview.Data;
			}
		}

		public int SectionId { get; set; }

		public int EntryId { get; set; }

		public string ContentType { get; set; }

		public byte[] Data { get; set; }

		public byte[] PreviewData { get; set; }

		public byte EditState { get; set; }
	}
}
