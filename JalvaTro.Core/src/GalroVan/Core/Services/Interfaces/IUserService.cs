using System.Threading.Tasks;
using GalroVan.Core.Services.Implementations;
using GalroVan.Data.Models.User;
using JalvaTro.Data;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// Combined user service. Info and picture reads default to RequiredDataSource.ServerFirst. The
    /// trial-state methods have no data-source parameter. GetTrialProjectState defaults the device
    /// token to an empty string and skipAuthorization to false.
    /// </summary>
    public interface IUserService : IMyDataService
    {
        /// <summary>
        ///     Retrieves the user info async.
        /// </summary>
        /// <returns>The user info async.</returns>
        /// <param name="requiredServerData">Required server data.</param>
        Task<UserInfoModel> GetUserInfoAsync(RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        ///     Gets the user picture async.
        /// </summary>
        /// <returns>The user picture async.</returns>
        /// <param name="member">Member.</param>
        /// <param name="requiredServerData">Required server data.</param>
        Task<byte[]> GetUserPictureAsync(ProjectMember member,
                                         RequiredDataSource requiredServerData = RequiredDataSource.ServerFirst);

        /// <summary>
        ///     Gets the trial project state.
        /// </summary>
        /// <returns>The trial project state.</returns>
        /// <param name="notificationDeviceToken">Notification device token.</param>
        /// <param name="skipAuthorization">If set to <c>true</c> skip authorization.</param>
        Task<TrialProjectStateResponseModel> GetTrialProjectState(string notificationDeviceToken = "", bool skipAuthorization = false);

        /// <summary>
        ///     Sets the trial project state.
        /// </summary>
        /// <returns>The trial project state.</returns>
        /// <param name="state">If set to <c>true</c> state.</param>
        Task SetTrialProjectState(bool state);
    }
}
