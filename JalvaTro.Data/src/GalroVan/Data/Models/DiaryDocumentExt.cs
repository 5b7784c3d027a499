/*
 * Extends DiaryDocument with a CanEdit flag, so an existing document can be wrapped with that flag
 * without altering the document object itself.
 */
namespace GalroVan.Data.Models
{
    public class DiaryDocumentExt : DiaryDocument
    {
        public DiaryDocumentExt()
        {
        }

        /// <summary>
        /// Copies each DiaryDocument property, Id included, one at a time. A property later added
        /// to DiaryDocument must also be added here, or it stays at its default. Attachments is
        /// assigned by reference, so both objects share one list. A null argument throws
        /// NullReferenceException, and CanEdit stays false until it is set.
        /// </summary>
        public DiaryDocumentExt(DiaryDocument diaryDocument)
        {
            Id = diaryDocument.Id;
            DiaryId = diaryDocument.DiaryId;
            Diary = diaryDocument.Diary;
            Type = diaryDocument.Type;
            ItemNumber = diaryDocument.ItemNumber;
            ReferenceNumber = diaryDocument.ReferenceNumber;
            IssueDate = diaryDocument.IssueDate;
            Subject = diaryDocument.Subject;
            DocumentForm = diaryDocument.DocumentForm;
            IssuedBy = diaryDocument.IssuedBy;
            DeliveryDate = diaryDocument.DeliveryDate;
            FulfillmentDate = diaryDocument.FulfillmentDate;
            StorageLocation = diaryDocument.StorageLocation;
            Note = diaryDocument.Note;
            Location = diaryDocument.Location;
            Company = diaryDocument.Company;
            Result = diaryDocument.Result;
            this.AuthorId = diaryDocument.AuthorId;
            Attachments = diaryDocument.Attachments;
        }

        public bool CanEdit { get; set; }
    }
}
