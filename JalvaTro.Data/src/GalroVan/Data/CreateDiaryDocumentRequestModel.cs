/*
 * Carries the fields sent when creating a diary document. DiaryDocumentMapper fills it from a
 * DiaryDocument and leaves out the document's Id, DiaryId, ItemNumber and AuthorId.
 */
using System;

namespace GalroVan.Data
{
	public class CreateDiaryDocumentRequestModel
	{
        public byte Type { get; set; }

        public string ReferenceNumber { get; set; }

        public DateTime? IssueDate { get; set; }

        public string Subject { get; set; }

        /// <summary>
        /// DiaryDocumentMapper fills this through a byte cast of the DocumentForm enum, so the
        /// value it writes stays within 0 to 255.
        /// </summary>
        public int DocumentForm { get; set; }

        public string IssuedBy { get; set; }

        public DateTime? DeliveryDate { get; set; }

        public DateTime? FulfillmentDate { get; set; }

        public string StorageLocation { get; set; }

        public string Note { get; set; }

        public string Location { get; set; }

        public string Company { get; set; }

        public string Result { get; set; }
    }
}
