/*
 * Holds one person authorised on a diary: the owning diary by DiaryId and Diary, the project
 * member's id, name, role and email, and a Picture string alongside PictureData bytes.
 */
using GalroVan.Data;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
    public class AuthorizedPerson : BaseModel
    {
        public int DiaryId { get; set; }
        public Diary Diary { get; set; }
        public int ProjectMemberId { get; set; }
        public string PersonMemberName { get; set; }
        public string PersonRoleName { get; set; }
        public string ProjectMemberEmail { get; set; }
        public string Picture { get; set; }

        public byte[] PictureData { get; set; }
    }
}
