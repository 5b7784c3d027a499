/*
 * Attachment metadata tied to an entry and a section, with edit state, type, an optional report,
 * signature counts, a preview and the raw bytes.
 */
using System;
using GalroVan.Data.Classes;
using GalroVan.Data.Models;

namespace JalvaTro.Data
{
	public class EntryAttachment : AttachmentMetadata
	{
		public Section Section { get; set; }

		public int SectionId { get; set; }

		public int EntryId { get; set; }

		public EditState EditState { get; set; }

		public EntryAttachmentType Type { get; set; }

		public Guid? ReportId { get; set; }

		public int? ExpectedSignatureCount { get; set; }

		public int? SignedSignatureCount { get; set; }

		/// <summary>
		/// Only code in this assembly can assign it.
		/// </summary>
		public string ContentType { get; internal set; }

		public EntryAttachmentPreview Preview { get; set; }

		public byte[] Data { get; set; }
	}
}
