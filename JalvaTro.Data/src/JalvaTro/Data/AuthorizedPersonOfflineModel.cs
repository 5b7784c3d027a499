/*
 * Offline counterpart of AuthorizedPerson, without the email field and tied to DiaryOfflineModel
 * through SQLiteNetExtensions relationship attributes.
 */
using GalroVan.Data;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace JalvaTro.Data
{
    public class AuthorizedPersonOfflineModel : BaseOfflineModel
    {
        /// <summary>
        /// Declared as the foreign key for the ManyToOne Diary below, so the extensions can fill
        /// that property from the matching DiaryOfflineModel row.
        /// </summary>
        [ForeignKey(typeof(DiaryOfflineModel))]
        public int DiaryId { get; set; }
        [ManyToOne]
        public DiaryOfflineModel Diary { get; set; }
        public int ProjectMemberId { get; set; }
        public string PersonMemberName { get; set; }
        public string PersonRoleName { get; set; }
        public string Picture { get; set; }

        public byte[] PictureData { get; set; }
    }
}
