using System.Threading.Tasks;
using GalroVan.Core.Services.Implementations;
using GalroVan.Data.Models.User;
using JalvaTro.Data;

namespace GalroVan.Core.Services.Interfaces
{
    /// <summary>
    /// User calls against the server, covering user info, pictures and trial-project state.
    /// GetTrialProjectState defaults the device token to an empty string and skipAuthorization to
    /// false. SetTrialProjectState takes a plain bool.
    /// </summary>
    public interface IUserApiService : IMyDataService
    {
        /// <summary>
        ///     Retrieves the user info async.
        /// </summary>
        /// <returns>The user info async.</returns>
        Task<UserInfoModel> GetUserInfoAsync();

        /// <summary>
        ///     Gets the user picture async.
        /// </summary>
        /// <returns>The user picture async.</returns>
        /// <param name="member">Member.</param>
        Task<byte[]> GetUserPictureAsync(ProjectMember member);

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
