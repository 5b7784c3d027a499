/*
 * Reads the current user's info and a project member's picture from either the remote API or the
 * local offline store, as chosen on each call by RequiredDataSource. Trial project state calls are
 * forwarded to the API. Nothing fetched from the server is written to the offline store here, so
 * server reads leave the local copy as it was. Connectivity picks the source for ServerFirst and
 * guards both the Server mode and the trial state query.
 */
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data.Models.User;
using JalvaTro.Core.ApiService;
using JalvaTro.Data;
using Plugin.Settings;
using System;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Implementations
{
    public class UserService : IUserService, IMyDataService
    {
        #region Constructors

        public UserService(
            IUserApiService userApiService,
            IUserOfflineService userOfflineService,
            JalvaTro.Core.ApiService.ConnectivityService connectivityService)
        {
            UserApiService = userApiService;
            UserOfflineService = userOfflineService;
            ConnectivityService = connectivityService;
        }

        #endregion Constructors

        #region Properties

        private readonly IUserApiService UserApiService;
        private readonly IUserOfflineService UserOfflineService;
        private JalvaTro.Core.ApiService.ConnectivityService ConnectivityService;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Server throws NotConnectedException when offline, Local reads only the store, LocalFirst
        /// turns any store exception into an API call, and ServerFirst picks by connectivity. An
        /// enum value that matches no case returns null.
        /// </summary>
        public async Task<UserInfoModel> GetUserInfoAsync(RequiredDataSource requiredServerData)
        {
            UserInfoModel userInfo = null;

            switch (requiredServerData)
            {
                case RequiredDataSource.Server:

                    if (!ConnectivityService.IsConnected(false))
                    {
                        throw new NotConnectedException();
                    }

                    userInfo = await UserApiService.GetUserInfoAsync();
                    break;

                case RequiredDataSource.Local:
                    userInfo = await UserOfflineService.GetUserInfoAsync();
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        userInfo = await UserOfflineService.GetUserInfoAsync();
                    }
                    catch
                    {
                        userInfo = await UserApiService.GetUserInfoAsync();
                    }
                    break;

                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected(false))
                    {
                        userInfo = await UserApiService.GetUserInfoAsync();
                    }
                    else
                    {
                        userInfo = await UserOfflineService.GetUserInfoAsync();
                    }
                    break;
            }

            return userInfo;
        }

        /// <summary>
        /// Follows the same source policy as GetUserInfoAsync, keyed by the member. The picture
        /// bytes are returned as received from whichever source answered.
        /// </summary>
        public async Task<byte[]> GetUserPictureAsync(ProjectMember member, RequiredDataSource requiredServerData)
        {
            byte[] data = null;

            switch (requiredServerData)
            {
                case RequiredDataSource.Server:

                    if (!ConnectivityService.IsConnected(false))
                    {
                        throw new NotConnectedException();
                    }

                    data = await UserApiService.GetUserPictureAsync(member);
                    break;

                case RequiredDataSource.Local:
                    data = await UserOfflineService.GetUserPictureAsync(member);
                    break;

                case RequiredDataSource.LocalFirst:
                    try
                    {
                        data = await UserOfflineService.GetUserPictureAsync(member);
                    }
                    catch
                    {
                        data = await UserApiService.GetUserPictureAsync(member);
                    }
                    break;

                case RequiredDataSource.ServerFirst:
                    if (ConnectivityService.IsConnected(false))
                    {
                        data = await UserApiService.GetUserPictureAsync(member);
                    }
                    else
                    {
                        data = await UserOfflineService.GetUserPictureAsync(member);
                    }
                    break;
            }

            return data;
        }

        /// <summary>
        /// Returns null instead of throwing when offline, so callers must treat null as "not
        /// available". Both optional arguments are forwarded unchanged to the API.
        /// </summary>
        public async Task<TrialProjectStateResponseModel> GetTrialProjectState(
            string notificationDeviceToken = "",
            bool skipAuthorization = false)
        {
            if (!ConnectivityService.IsConnected(false))
            {
                return null;
            }

            return await UserApiService.GetTrialProjectState(
                notificationDeviceToken,
                skipAuthorization);
        }

        /// <summary>
        /// Calls the API directly without checking the connectivity service, so any failure comes
        /// from the API service itself.
        /// </summary>
        public async Task SetTrialProjectState(bool state)
        {
            await UserApiService.SetTrialProjectState(state);
        }
        #endregion Methods
    }
}
