/*
 * A section field as returned by the server, with its caption, PDF caption, mode, order and
 * optional maximum length.
 */
namespace JalvaTro.Data.Models.Section
{
    public class SectionFieldResponseModel
    {
        public int SectionId { get; set; }
        public int SectionType { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public string PdfCaption { get; set; }
        public int Mode { get; set; }
        /// <summary>
        /// Stored as a byte, so the order ranges from 0 to 255.
        /// </summary>
        public byte Order { get; set; }
        public int? MaxLength { get; set; }
    }
}
