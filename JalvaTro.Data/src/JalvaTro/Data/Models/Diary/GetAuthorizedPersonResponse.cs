/*
 * Response wrapper holding a single authorised person.
 */
namespace JalvaTro.Data.Models.Diary
{
    public class GetAuthorizedPersonResponse
    {
        public AuthorizedPersonResponseModel AuthorizedPerson { get; set; }
    }
}
