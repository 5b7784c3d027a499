/*
 * Wraps a single material entry under the lowercase property materialEntry.
 */
namespace JalvaTro.Data.Models.Day.Material
{
	public class GetMaterialEntryResponse
	{
        public MaterialEntryResponseModel materialEntry { get; set; }
	}
}
