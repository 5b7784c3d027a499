using System;
using MvvmCross.Commands;
using JalvaTro.Data;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// Authorized person item view class
    /// </summary>
    public class AuthorizedPersonViewItem : AuthorizedPerson
    {
        /// <summary>
        /// Authorized person check box
        /// </summary>
        public bool Checked { get; set; } = false;

        /// <summary>
        /// Last send time
        /// </summary>
        public DateTime LastSend { get; set; }

        /// <summary>
        // Create new
        /// </summary>
        /// <param name="authorizedPerson">Authorized Person</param>
        public AuthorizedPersonViewItem(AuthorizedPerson authorizedPerson)
        {
            // Only these fields are copied from the source person; Checked starts false and
            // LastSend keeps its default.
            this.Id = authorizedPerson.Id;
            this.DiaryId = authorizedPerson.DiaryId;
            this.ProjectMemberId = authorizedPerson.ProjectMemberId;
            this.PersonMemberName = authorizedPerson.PersonMemberName;
            this.PersonRoleName = authorizedPerson.PersonRoleName;
            this.PictureData = authorizedPerson.PictureData;
        }
    }
}
