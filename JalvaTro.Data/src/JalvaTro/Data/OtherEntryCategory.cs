/*
 * Project category for other entries, with a code and a name.
 */
using GalroVan.Data;

namespace JalvaTro.Data
{
	public class OtherEntryCategory : BaseModel
	{
		public int ProjectId { get; set; }

		public Project Project { get; set; }

		public int Code { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Returns Name unchanged, including null.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}
	}
}
