/*
 * Adds the file bytes, preview bytes, content type and edit state of one DiaryDocument attachment
 * to the inherited AttachmentMetadata.
 */
using GalroVan.Data.Classes;
using JalvaTro.Data;

namespace GalroVan.Data.Models
{
    public class DiaryDocumentAttachment : AttachmentMetadata
    {
        public DiaryDocument DiaryDocument { get; set; }
        public int DiaryDocumentId { get; set; }
        public byte[] Data { get; set; }
        public byte[] PreviewData { get; set; }
        public string ContentType { get; set; }
        public EditState EditState { get; set; }
    }
}
