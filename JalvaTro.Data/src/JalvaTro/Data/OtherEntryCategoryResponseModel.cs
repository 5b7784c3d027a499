/*
 * Category with project, code and name, matching OtherEntryCategory but without its ToString
 * override.
 */
using GalroVan.Data;

namespace JalvaTro.Data
{
	public class OtherEntryCategoryResponseModel : BaseModel
	{
		public int ProjectId { get; set; }

		public Project Project { get; set; }

		public int Code { get; set; }

		public string Name { get; set; }
	}
}
