/*
 * Copies authorized-person fields from the server response into AuthorizedPerson, and between
 * AuthorizedPerson and its offline model in both directions. Each Map overwrites the fields it
 * lists on the target it is given and returns that same instance, so the result can be assigned or
 * chained; fields it does not list keep their old values.
 */
using JalvaTro.Data.Models.Diary;
using JalvaTro.Data;

namespace GalroVan.Data
{
    public class AuthorizedPersonMapper
    {
        /// <summary>
        /// The response names differ, so ProjectMemberName fills PersonMemberName and PersonPicture
        /// fills Picture; PictureData is not assigned and keeps the target's current value.
        /// </summary>
        public static AuthorizedPerson Map(AuthorizedPerson target, AuthorizedPersonResponseModel source)
        {
            target.Id = source.Id;
            target.DiaryId = source.DiaryId;
            target.ProjectMemberId = source.ProjectMemberId;
            target.PersonMemberName = source.ProjectMemberName;
            target.PersonRoleName = source.PersonRoleName;
            target.ProjectMemberEmail = source.ProjectMemberEmail;
            target.Picture = source.PersonPicture;

            return target;
        }

        /// <summary>
        /// ProjectMemberEmail is not among the copied fields, so an AuthorizedPerson rebuilt from
        /// this offline model keeps whatever email its target already held.
        /// </summary>
        public static AuthorizedPersonOfflineModel Map(AuthorizedPersonOfflineModel target, AuthorizedPerson source)
        {
            target.Id = source.Id;
            target.DiaryId = source.DiaryId;
            target.ProjectMemberId = source.ProjectMemberId;
            target.PersonMemberName = source.PersonMemberName;
            target.PersonRoleName = source.PersonRoleName;
            target.Picture = source.Picture;
            target.PictureData = source.PictureData;

            return target;
        }

        public static AuthorizedPerson Map(AuthorizedPerson target, AuthorizedPersonOfflineModel source)
        {
            target.Id = source.Id;
            target.DiaryId = source.DiaryId;
            target.ProjectMemberId = source.ProjectMemberId;
            target.PersonMemberName = source.PersonMemberName;
            target.PersonRoleName = source.PersonRoleName;
            target.Picture = source.Picture;
            target.PictureData = source.PictureData;

            return target;
        }
    }
}
