/*
 * Wraps the work header, which holds the entries for one section and date.
 */
namespace JalvaTro.Data.Models.Day.Work
{
	public class GetWorksResponse
	{
        public WorkHeaderResponseModel WorkHeader { get; set; }
	}
}
