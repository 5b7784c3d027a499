/*
 * Server view of an authorised person, with ids, display names, role code and name, picture,
 * notification and PDF flags, validity and attachments.
 */
namespace JalvaTro.Data.Models.Diary
{
    public class AuthorizedPersonResponseModel
    {
        public int DiaryId { get; set; }
        public int ProjectMemberId { get; set; }
        public int PersonRoleId { get; set; }

        public int Id { get; set; }
        public string ProjectMemberName { get; set; }
        public int PersonRoleCode { get; set; }
        public string PersonRoleName { get; set; }
        public string ProjectMemberEmail { get; set; }
        public string PersonPicture { get; set; }
        public bool OtherEntryNotification { get; set; }
        /// <summary>
        /// Kept as a string rather than a DateTime, so any parsing happens wherever the value is
        /// read.
        /// </summary>
        public string ValidUntil { get; set; }
        public bool OmitInPdf { get; set; }
        public AuthorizedPersonAttachmentResponseModel[] Attachments { get; set; }
    }
}
