/*
 * Converts diary documents between the server response model, the DiaryDocument domain object, the
 * offline storage model, and the create and update request models. Every overload writes into a
 * target the caller supplies and returns that same instance, so callers can pass a new object
 * inline. Only the response-to-domain direction parses date strings, casts integer codes to enums
 * and builds the attachment list; the offline pair copies fields one to one and leaves attachments
 * alone. The request mappers leave out Id, DiaryId, ItemNumber and AuthorId, and the update mapper
 * also omits Type.
 */
using System.Collections.Generic;
using GalroVan.Data.Models;
using JalvaTro.Data;

namespace GalroVan.Data
{
	public class DiaryDocumentMapper : MapperBase
	{
		/// <summary>
		/// Type and DocumentForm are cast straight to enums without range checks, so an unknown
		/// integer becomes an undefined enum value and no error is raised. The three date strings
		/// go through MapperBase.ParseDate. AuthorName, AuthorEmail and AuthorPicture from the
		/// response are not copied.
		/// </summary>
		public static DiaryDocument Map(DiaryDocument target, DiaryDocumentResponseModel source)
		{
			target.Id = source.Id;
			target.DiaryId = source.DiaryId;
			target.Type = (DocumentType) source.Type;
			target.ItemNumber = source.ItemNumber;
			target.ReferenceNumber = source.ReferenceNumber;
			target.IssueDate = ParseDate(source.IssueDate);
			target.Subject = source.Subject;
			target.DocumentForm = (DocumentForm) source.DocumentForm;
			target.IssuedBy = source.IssuedBy;
			target.DeliveryDate = ParseDate(source.DeliveryDate);
			target.FulfillmentDate = ParseDate(source.FulfillmentDate);
			target.StorageLocation = source.StorageLocation;
			target.Note = source.Note;
			target.Location = source.Location;
			target.Company = source.Company;
			target.Result = source.Result;
            target.AuthorId = source.AuthorId;

            // A null Attachments array leaves target.Attachments untouched, so a reused target
            // keeps its previous list; an empty array gives a new empty list.
            if (source.Attachments != null)
            {
                target.Attachments = new List<DiaryDocumentAttachment>();

                foreach (var attachment in source.Attachments)
                {
                    // Each attachment gets its back-reference to the parent document before its
                    // fields are copied, and the attachment overload returns that same new
                    // instance.
                    target.Attachments.Add(Map(new DiaryDocumentAttachment { DiaryDocument = target }, attachment));
                }
            }

			return target;
		}

        public static DiaryDocumentAttachment Map(DiaryDocumentAttachment target, DiaryDocumentAttachmentResponseModel source)
        {
            target.DiaryDocumentId = source.DiaryDocumentId;
            target.Id = source.Id;
            target.Name = source.Name;
            target.Size = source.Size;
            target.IsImage = source.IsImage;
            target.PreviewAvailable = source.PreviewAvailable;
            target.ContentType = source.ContentType;

            return target;
        }

        /// <summary>
        /// Copies the domain document into its offline shape field by field; attachments are not
        /// part of this copy.
        /// </summary>
        public static DiaryDocumentOfflineModel Map(DiaryDocumentOfflineModel target, DiaryDocument source)
        {
            target.Id = source.Id;
            target.DiaryId = source.DiaryId;
            target.Type = source.Type;
            target.ItemNumber = source.ItemNumber;
            target.ReferenceNumber = source.ReferenceNumber;
            target.IssueDate = source.IssueDate;
            target.Subject = source.Subject;
            target.DocumentForm = source.DocumentForm;
            target.IssuedBy = source.IssuedBy;
            target.DeliveryDate = source.DeliveryDate;
            target.FulfillmentDate = source.FulfillmentDate;
            target.StorageLocation = source.StorageLocation;
            target.Note = source.Note;
            target.Location = source.Location;
            target.Company = source.Company;
            target.Result = source.Result;
            target.AuthorId = source.AuthorId;

            return target;
        }

        /// <summary>
        /// Reverse of the offline mapping above: the same seventeen fields come back, and
        /// target.Attachments is left as it was.
        /// </summary>
        public static DiaryDocument Map(DiaryDocument target, DiaryDocumentOfflineModel source)
        {
            target.Id = source.Id;
            target.DiaryId = source.DiaryId;
            target.Type = source.Type;
            target.ItemNumber = source.ItemNumber;
            target.ReferenceNumber = source.ReferenceNumber;
            target.IssueDate = source.IssueDate;
            target.Subject = source.Subject;
            target.DocumentForm = source.DocumentForm;
            target.IssuedBy = source.IssuedBy;
            target.DeliveryDate = source.DeliveryDate;
            target.FulfillmentDate = source.FulfillmentDate;
            target.StorageLocation = source.StorageLocation;
            target.Note = source.Note;
            target.Location = source.Location;
            target.Company = source.Company;
            target.Result = source.Result;
            target.AuthorId = source.AuthorId;

            return target;
        }

        public static CreateDiaryDocumentRequestModel Map(CreateDiaryDocumentRequestModel target, DiaryDocument source)
		{
            // The enums are narrowed to byte for the request; DocumentForm is then widened back
            // into the model's int property.
            target.Type = (byte)source.Type;
            target.ReferenceNumber = source.ReferenceNumber;
            target.IssueDate = source.IssueDate;
            target.Subject = source.Subject;
            target.DocumentForm = (byte)source.DocumentForm;
            target.IssuedBy = source.IssuedBy;
            target.DeliveryDate = source.DeliveryDate;
            target.FulfillmentDate = source.FulfillmentDate;
            target.StorageLocation = source.StorageLocation;
            target.Note = source.Note;
            target.Location = source.Location;
            target.Company = source.Company;
            target.Result = source.Result;

			return target;
		}

		/// <summary>
		/// Same payload as create except that Type is not written, so a document's type is not sent
		/// when editing.
		/// </summary>
		public static UpdateDiaryDocumentRequestModel Map(UpdateDiaryDocumentRequestModel target, DiaryDocument source)
		{
            target.ReferenceNumber = source.ReferenceNumber;
            target.IssueDate = source.IssueDate;
            target.Subject = source.Subject;
            target.DocumentForm = (byte)source.DocumentForm;
            target.IssuedBy = source.IssuedBy;
            target.DeliveryDate = source.DeliveryDate;
            target.FulfillmentDate = source.FulfillmentDate;
            target.StorageLocation = source.StorageLocation;
            target.Note = source.Note;
            target.Location = source.Location;
            target.Company = source.Company;
            target.Result = source.Result;

			return target;
		}
	}
}
