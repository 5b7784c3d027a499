/*
 * Paged list of authorised persons, with a total count and a create permission flag.
 */
namespace JalvaTro.Data.Models.Diary
{
    public class GetAuthorizedPersonsResponse
    {
        public bool CanCreate { get; set; }
        public int TotalCount { get; set; }
        public AuthorizedPersonResponseModel[] Items { get; set; }
    }
}
