/*
 * Describes one document filed in a diary: its Diary reference and DiaryId key, numbering,
 * nullable dates, issuer and storage details, author id and a list of attachments.
 * DiaryDocumentAttachment points back to it through DiaryDocument and DiaryDocumentId, and
 * DiaryDocumentExt copies each of these properties from an existing instance.
 */
using System;
using System.Collections.Generic;

namespace GalroVan.Data.Models
{
    public class DiaryDocument : BaseModel
    {
        public JalvaTro.Data.Diary Diary { get; set; }
        public int DiaryId { get; set; }
        public DocumentType Type { get; set; }
        public int ItemNumber { get; set; }
        public string ReferenceNumber { get; set; }
        public DateTime? IssueDate { get; set; }
        public string Subject { get; set; }
        public DocumentForm DocumentForm { get; set; }
        public string IssuedBy { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public DateTime? FulfillmentDate { get; set; }
        public string StorageLocation { get; set; }
        public string Note { get; set; }
        public string Location { get; set; }
        public string Company { get; set; }
        public string Result { get; set; }
        public int AuthorId { get; set; }
        public List<DiaryDocumentAttachment> Attachments { get; set; }
    }
}
