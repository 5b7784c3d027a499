/*
 * Provides current-user data and the trial-project flag. A UserInfoModel is built from the
 * authentication service's user info, with picture bytes downloaded from the picture URL found
 * there. Member and user pictures are fetched with a plain HttpClient, outside the REST client.
 * The trial-project state is read and set through /api/users endpoints, using the two JSON models
 * declared below.
 */
using GalroVan.Core.Rest;
using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using GalroVan.Data.Models.User;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Data;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Implementations
{
    public class UserApiService : BaseApiService, IUserApiService, IMyDataService
    {
        public UserApiService(IAuthenticationService authenticationService, IMyRestClient restClient, IMvxJsonConverter jsonConverter, 
                              IMvxLog mvxLog, ConnectivityService connectivityService, IMvxMessenger messenger)
            :  base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
        {

        }

        /// <summary>
        /// Only Picture is filled. Missing user info or an empty picture URL leaves it unset on the
        /// returned model.
        /// </summary>
        public async Task<UserInfoModel> GetUserInfoAsync()
        {
            var userInfo = await AuthenticationService.GetUserInfo();

            var model = new UserInfoModel();

            if (userInfo != null && !String.IsNullOrEmpty(userInfo.Picture))
            {
                model.Picture = await GetUserPictureAsync(userInfo.Picture);
            }

            return model;
        }

        public async Task<byte[]> GetUserPictureAsync(string url)
        {
            // A new HttpClient is created per call and no authentication is added to this request.
            HttpClient httpClient = new HttpClient();
            HttpResponseMessage result;

            result = await httpClient.GetAsync(url);

            // A non-success status returns null instead of throwing; failures inside GetAsync
            // itself still propagate.
            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadAsByteArrayAsync();
            }

            return null;
        }

        public async Task<byte[]> GetUserPictureAsync(ProjectMember member)
        {
            // Members without a picture URL get null without any request being made.
            if (!String.IsNullOrEmpty(member.Picture))
            {
                return await GetUserPictureAsync(member.Picture);
            }
            return null;
        }

        public async Task<TrialProjectStateResponseModel> GetTrialProjectState(string notificationDeviceToken, bool skipAuthorization = false)
        {
            var request = await CreateRestRequest("/api/users/current", Method.GET);
            // deviceToken is added only when a token is present; null and "" both omit it.
            if (!string.IsNullOrEmpty(notificationDeviceToken))
            {
                request.AddParameter("deviceToken", notificationDeviceToken);
            }
            // skipAuthorization is passed through as the third ExecuteTaskAsync argument, with
            // null in the second slot.
            var response = await ExecuteTaskAsync<TrialProjectStateResponseModel>(request, null, skipAuthorization);
            return response.Data;
        }

        public async Task SetTrialProjectState(bool state)
        {
            var request = await CreateRestRequest("/api/users/trial-project", Method.PUT);
            // The body is sent as {"createTrialProject": state} through the JsonProperty name
            // below; the response that follows is not read.
            request.AddJsonBody(new PutTrialProjectStateRequestModel { CreateTrialProject = state });
            var response = await ExecuteTaskAsync(request);
        }
    }

    /// <summary>
    /// The JsonProperty names map the server's camelCase fields trialProjectState and userId onto
    /// these properties.
    /// </summary>
    public class TrialProjectStateResponseModel
    {
        [JsonProperty(PropertyName = "trialProjectState")]
        public bool TrialProjectState { get; set; }
        [JsonProperty(PropertyName = "userId")]
        public int UserId { get; set; }
    }

    class PutTrialProjectStateRequestModel
    {
        [JsonProperty(PropertyName = "createTrialProject")]
        public bool CreateTrialProject { get; set; }        
    }
}
