/*
 * One attachment of an authorised person, with its id, name, byte size, content type and image or
 * preview flags.
 */
namespace JalvaTro.Data.Models.Diary
{
    public class AuthorizedPersonAttachmentResponseModel
    {
        public int AuthorizedPersonId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public bool IsImage { get; set; }
        public bool PreviewAvailable { get; set; }
        public string ContentType { get; set; }
    }
}
