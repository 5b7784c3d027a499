/*
 * Attachment metadata nested in a diary document response; DiaryDocumentMapper copies all seven
 * properties into a DiaryDocumentAttachment.
 */
namespace GalroVan.Data
{
    public class DiaryDocumentAttachmentResponseModel
	{
		public int DiaryDocumentId { get; set; }

		public int Id { get; set; }

		public string Name { get; set; }

		public long Size { get; set; }

		public bool IsImage { get; set; }

		public bool PreviewAvailable { get; set; }

		public string ContentType { get; set; }
	}
}
