/*
 * One file attached to an invoice, with its invoice id, numeric attachment type and its display
 * name, size and preview flags.
 */
namespace JalvaTro.Data.Models.Domain
{
    public class InvoiceAttachmentViewModel
    {
        public int Id { get; set; }
        public int InvoiceId { get; set; }
        /// <summary>
        /// A numeric code whose readable form is given separately in AttachmentTypeName.
        /// </summary>
        public int AttachmentType { get; set; }
        public string AttachmentTypeName { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public bool IsImage { get; set; }
        public bool PreviewAvailable { get; set; }
    }
}
