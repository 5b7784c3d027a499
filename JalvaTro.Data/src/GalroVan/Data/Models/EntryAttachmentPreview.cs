/*
 * Pairs an EntryAttachment with a byte array. The second constructor sets only the attachment and
 * leaves Data null.
 */
namespace GalroVan.Data.Models
{
    public class EntryAttachmentPreview
    {
        public EntryAttachmentPreview()
        {
        }

        public EntryAttachmentPreview(JalvaTro.Data.EntryAttachment attachment)
        {
            Attachment = attachment;
        }

        public JalvaTro.Data.EntryAttachment Attachment { get; set; }

        public byte[] Data { get; set; }
    }
}
