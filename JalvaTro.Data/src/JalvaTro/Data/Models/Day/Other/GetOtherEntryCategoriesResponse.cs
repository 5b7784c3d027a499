/*
 * Wraps the category list together with a canCreate flag.
 */
namespace JalvaTro.Data.Models.Day.Other
{
	public class GetOtherEntryCategoriesResponse
	{
        public OtherEntriesCategoriesResponseModel categories { get; set; }
        public bool canCreate { get; set; }
    }
}
