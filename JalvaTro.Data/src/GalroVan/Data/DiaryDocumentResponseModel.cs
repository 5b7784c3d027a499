/*
 * Server response shape of one diary document, which DiaryDocumentMapper turns into a
 * DiaryDocument.
 */
namespace GalroVan.Data
{
	public class DiaryDocumentResponseModel
	{
		public int DiaryId { get; set; }

		public int Id { get; set; }

		public int Type { get; set; }

		public int ItemNumber { get; set; }

		public string ReferenceNumber { get; set; }

		/// <summary>
		/// Dates arrive as strings and pass through MapperBase.ParseDate during mapping, as do
		/// DeliveryDate and FulfillmentDate.
		/// </summary>
		public string IssueDate { get; set; }

		public string Subject { get; set; }

		public int DocumentForm { get; set; }

		public string IssuedBy { get; set; }

		public string DeliveryDate { get; set; }

		public string FulfillmentDate { get; set; }

		public string StorageLocation { get; set; }

		public string Note { get; set; }

		public string Location { get; set; }

		public string Company { get; set; }

		public string Result { get; set; }

        public int AuthorId { get; set; }

        /// <summary>
        /// DiaryDocumentMapper copies only AuthorId to the domain object; the author name, email
        /// and picture stay here.
        /// </summary>
        public string AuthorName { get; set; }

        public string AuthorEmail { get; set; }

        public string AuthorPicture { get; set; }

        public DiaryDocumentAttachmentResponseModel[] Attachments { get; set; }
    }
}
