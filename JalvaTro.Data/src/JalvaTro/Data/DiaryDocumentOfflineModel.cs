/*
 * Offline record of one document logged in a diary, with its type, item number, reference, issue,
 * delivery and fulfilment dates, storage location, result and author id.
 */
using System;
using GalroVan.Data;
using GalroVan.Data.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
    public class DiaryDocumentOfflineModel : BaseOfflineModel
    {
        /// <summary>
        /// Declared as a foreign key to DiaryOfflineModel, while the ManyToOne navigation below is
        /// typed as Diary.
        /// </summary>
        [ForeignKey(typeof(DiaryOfflineModel))]
        public int DiaryId { get; set; }
        [ManyToOne]
        public Diary Diary { get; set; }
        public DocumentType Type { get; set; }
        public int ItemNumber { get; set; }
        public string ReferenceNumber { get; set; }
        /// <summary>
        /// IssueDate, DeliveryDate and FulfillmentDate are all nullable, so a document can be
        /// stored with any of them unset.
        /// </summary>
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
        /// <summary>
        /// Stored as a bare int with no relationship attribute, so the author is not loaded with
        /// the document.
        /// </summary>
        public int AuthorId { get; set; }
    }
}
