/*
 * Stored signature tied to a diary by foreign key. Signing and upload times are kept as plain
 * strings, and nothing here parses them.
 */
using GalroVan.Data;
using JalvaTro.Data.Models;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
	public class SignatureOfflineModel : BaseModel
	{
		[ForeignKey(typeof(Diary))]
		public int DiaryId { get; set; }

		public string SignatureName { get; set; }

		public string SigningDateTime { get; set; }
		public string UploadedBy { get; set; }

		public string UploadedByRoleName { get; set; }
		public string UploadedAt { get; set; }
	}
}
