/*
 * Wraps the material header, which holds the entries for one section and date.
 */
namespace JalvaTro.Data.Models.Day.Material
{
	public class GetMaterialsResponse
	{
        public MaterialHeaderResponseModel MaterialHeader { get; set; }
	}
}
