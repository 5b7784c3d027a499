/*
 * Wraps the plant header, which holds the entries for one section and date.
 */
namespace JalvaTro.Data.Models.Day.Plant
{
	public class GetPlantsResponse
	{
        public PlantHeaderResponseModel PlantHeader { get; set; }
	}
}
