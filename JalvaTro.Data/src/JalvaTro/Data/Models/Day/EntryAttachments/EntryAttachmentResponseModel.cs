/*
 * Attachment metadata in the response shape; EntryAttachmentMapper copies all eight fields into an
 * EntryAttachment, and Size is a long.
 */
namespace JalvaTro.Data.Models.Day.EntryAttachments
{
    public class EntryAttachmentResponseModel
    {
        public int SectionId { get; set; }
        public int EntryId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public bool IsImage { get; set; }
        public bool PreviewAvailable { get; set; }
        public string ContentType { get; set; }
    }
}
