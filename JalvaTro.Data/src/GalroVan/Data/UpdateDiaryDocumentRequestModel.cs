/*
 * Holds the editable fields of a diary document that are sent when updating it. The nullable dates
 * may be left empty, while DocumentForm is a non-nullable int code and defaults to 0 when not set.
 */
using System;

namespace GalroVan.Data
{
	public class UpdateDiaryDocumentRequestModel
	{
		public string ReferenceNumber { get; set; }

		public DateTime? IssueDate {get; set;}

		public string Subject { get; set; }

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
