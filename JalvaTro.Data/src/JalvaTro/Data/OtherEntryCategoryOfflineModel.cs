/*
 * Stored category: project id, code and name, without the Project object.
 */
using GalroVan.Data;

namespace JalvaTro.Data
{
	public class OtherEntryCategoryOfflineModel : BaseModel
    {
       	public int ProjectId { get; set; }
		public int Code { get; set; }

		public string Name { get; set; }
    }
}
