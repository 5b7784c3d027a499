/*
 * Builds authorized REST requests, sends them through an IMyRestClient and turns HTTP results into
 * typed exceptions. CreateRestRequest sets the base URL and a bearer header from
 * IAuthenticationService. The RestSharp client then only composes the absolute URL, while
 * IMyRestClient performs the call. On a 401, unless skipped, the ExecuteTaskAsync overloads sign
 * in again, refresh the header and retry once. If the signed-in user changes during that sign-in,
 * the change is published as a messenger message instead of being retried. Every returned response
 * has passed CheckResponseErrors, so callers only get responses whose status is 200 OK.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Rest.Interfaces;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Core.Utils;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using RestSharp;

namespace JalvaTro.Core.ApiService
{
    public class BaseApiService
    {
        /// <summary>
        /// This client is kept for its base URL and BuildUri; requests are not executed through it
        /// here.
        /// </summary>
        protected readonly RestClient RestClient;
        protected readonly IMyRestClient MyRestClient;
        /// <summary>
        /// Consulted only when a response is missing, to tell a lost connection apart from a server
        /// that did not answer.
        /// </summary>
        protected ConnectivityService ConnectivityService;
        readonly IMvxJsonConverter JsonConverter;
        readonly IMvxLog MvxLog;
        readonly IMvxMessenger messenger;

        public IAuthenticationService AuthenticationService { get; set; }

        public BaseApiService(IAuthenticationService authenticationService, IMyRestClient restClient,
            IMvxJsonConverter jsonConverter, IMvxLog mvxLog, ConnectivityService connectivityService, IMvxMessenger messenger)
        {
            JsonConverter = jsonConverter;
            MvxLog = mvxLog;
            try
            {
                RestClient = new RestClient();
            }
            catch (Exception)
            {

                RestClient = new RestClient();
            }
            MyRestClient = restClient;
            AuthenticationService = authenticationService;
            ConnectivityService = connectivityService;
            this.messenger = messenger;
        }

        public async Task<RestRequest> CreateRestRequest(string resource, Method method = Method.GET)
        {
            try
            {
                // BaseApiUrl is read on every request, so a changed server address applies to the
                // next request. If building the Uri throws, for example on a null or malformed
                // value, the configured company API URL is used instead.
                RestClient.BaseUrl = new Uri(MyRestClient.BaseApiUrl);
            }
            catch (Exception)
            {
                RestClient.BaseUrl = new Uri(JalvaTroCompanySettings.APIServerURL);
            }
            var request = new RestRequest(resource, method);
            // The header carries the token current at creation time. ExecuteTaskAsync replaces it
            // after a re-login, and AddOrUpdateParameter avoids a duplicate header when it does.
            request.AddOrUpdateParameter("authorization", $"Bearer {await AuthenticationService.GetToken()}", ParameterType.HttpHeader);

            return request;
        }

        public virtual async Task<MyHttpResponse> ExecuteTaskAsync(RestRequest request, object data = null, bool skipAuthorization = false)
        {
            // Combines the client's base URL with the request's resource and segments into the
            // absolute URL handed to MyRestClient.
            Uri fullUrl = RestClient.BuildUri(request);

            var res = await MyRestClient.MakeApiCall(request, fullUrl.AbsoluteUri, data);
            // A missing first result throws NotResponseException at once. Only a missing retry
            // result reaches CheckResponseErrors, which then checks connectivity.
            if ((res == null) || (res.Response == null))
            {
                throw new NotResponseException();
            }
            // With skipAuthorization set, a 401 goes straight to CheckResponseErrors and becomes
            // UnauthorizedException.
            if ((res.Response.StatusCode == HttpStatusCode.Unauthorized) && skipAuthorization == false)
            {
                try
                {
                    var auth = await AuthenticationService.LoginAsync();
                    // Only one retry is made. If login does not authenticate, or the retried call
                    // also returns 401, CheckResponseErrors throws UnauthorizedException.
                    if (auth.IsAuthenticated)
                    {
                        request.AddOrUpdateParameter("authorization", $"Bearer {await AuthenticationService.GetToken()}", ParameterType.HttpHeader);

                        res = await MyRestClient.MakeApiCall(request, fullUrl.AbsoluteUri, data);
                    }
                }
                catch (AuthorizationLoggedUserChangeException)
                {
                    // The user change is announced, but the request is not retried. The original
                    // 401 response therefore still reaches CheckResponseErrors, which throws
                    // UnauthorizedException.
                    SendLogedUserChangeMessage();
                }
            }
            CheckResponseErrors(res);
            return res;
        }

        public virtual async Task<MyHttpResponse<T>> ExecuteTaskAsync<T>(RestRequest request, object data = null, bool skipAuthorization = false)
        {
            Uri fullUrl = RestClient.BuildUri(request);
            MyHttpResponse<T> res;

            // Requests without attached files follow the same single-retry flow as the non-generic
            // overload; requests with files are sent through PostFile.
            if (request.Files.Count == 0)
            {
                res = await MyRestClient.MakeApiCall<T>(request, fullUrl.AbsoluteUri, data);
                if (res == null || res.Response == null)
                {
                    throw new NotResponseException();
                }
                if (res.Response.StatusCode == HttpStatusCode.Unauthorized && skipAuthorization == false)
                {
                    try
                    {
                        var auth = await AuthenticationService.LoginAsync();
                        if (auth.IsAuthenticated)
                        {
                            request.AddOrUpdateParameter("authorization", $"Bearer {await AuthenticationService.GetToken()}", ParameterType.HttpHeader);

                            res = await MyRestClient.MakeApiCall<T>(request, fullUrl.AbsoluteUri, data);
                        }
                    }
                    catch (AuthorizationLoggedUserChangeException)
                    {
                        SendLogedUserChangeMessage();
                    }
                }
            }
            else
            {
                // Upload form fields come from the GetOrPost parameters. Each value is cast to
                // int, so a non-integer value throws InvalidCastException, and a repeated name
                // makes Dictionary.Add throw ArgumentException.
                var data2 = new System.Collections.Generic.Dictionary<string, string>();
                foreach (Parameter param in request.Parameters)
                {
                    if (param.Type == ParameterType.GetOrPost)
                    {
                        data2.Add(param.Name, ((int)(param.Value)).ToString());
                    }    
                }
                // Only the first attached file is uploaded, with its Writer supplying the content.
                res = await MyRestClient.PostFile<T>(fullUrl.AbsoluteUri, request.Files[0].FileName, request.Files[0].Writer, data2);

                if (res == null || res.Response == null)
                {
                    throw new NotResponseException();
                }
                if (res.Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    try
                    {
                        var auth = await AuthenticationService.LoginAsync();
                        if (auth.IsAuthenticated)
                        {
                            request.AddOrUpdateParameter("authorization", $"Bearer {await AuthenticationService.GetToken()}", ParameterType.HttpHeader);

                            // The retry sends data2, so the form parameters also go with the
                            // second upload.
                            res = await MyRestClient.PostFile<T>(fullUrl.AbsoluteUri, request.Files[0].FileName, request.Files[0].Writer, data2);
                        }
                    }
                    catch (AuthorizationLoggedUserChangeException)
                    {
                        SendLogedUserChangeMessage();
                    }
                }
            }


            CheckResponseErrors(res);
            return res;
        }

        /// <summary>
        /// Publishes a DeltaDataUpdatedMessage keyed "msg_LogedUserChange" so that messenger
        /// subscribers can react to the signed-in user changing.
        /// </summary>
        void SendLogedUserChangeMessage()
        {
            var fillNarrativeMessage = new DeltaDataUpdatedMessage(this, "msg_LogedUserChange");
            messenger.Publish(fillNarrativeMessage);
        }

        /// <summary>
        /// Checks run in a fixed order: missing response, 404, 401, 400, 500, then any status other
        /// than 200. For example, 204 NoContent throws InvalidRequestException("NoContent").
        /// </summary>
        protected virtual void CheckResponseErrors(MyHttpResponse responseResult)
        {
            if ((responseResult == null) || (responseResult.Response == null))
            {
                // IsConnected() also returns false while ForceOffline is set, and that case yields
                // NotConnectedException too.
                if (!ConnectivityService.IsConnected())
                {
                    throw new NotConnectedException();
                }
                else
                {
                    throw new NotResponseException();
                }
            }
            if (responseResult.Response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new NotFoundException();
            }
            if (responseResult.Response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedException();
            }
            if (responseResult.Response.StatusCode == HttpStatusCode.BadRequest)
            {
                var validationDic = new ValidationDictionary();
                // The server's parsed error model is passed on when present, so callers can read
                // its Code and ResourceStringCode. Otherwise the exception builds a generic
                // unknown-code error.
                if (responseResult.Error != null)
                {
                    throw new InvalidRequestException(responseResult.Error);
                }

                throw new InvalidRequestException();
            }
            if (responseResult.Response.StatusCode == HttpStatusCode.InternalServerError)
            {
                throw new InternalServerErrorException();
            }
            if (responseResult.Response.StatusCode != HttpStatusCode.OK)
            {
                throw new InvalidRequestException(responseResult.Response.StatusCode.ToString());
            }
        }

        /// <summary>
        /// Handles raw RestSharp responses. A 404 is checked before the transport status, then
        /// timeouts and transport errors, then 401, 400 and any non-200 status.
        /// </summary>
        protected virtual void CheckResponseErrors(IRestResponse response)
        {
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new NotFoundException();
            }
            if (response.ResponseStatus == ResponseStatus.TimedOut)
            {
                throw new NotResponseException();
            }
            if (response.ResponseStatus == ResponseStatus.Error)
            {
                if (response.ErrorException is WebException)
                {
                    var exceptionToCheck = (WebException)response.ErrorException;
                    // A failed connection becomes NotResponseException carrying the WebException
                    // message; any other transport error is rethrown as stored in ErrorException.
                    if (exceptionToCheck.Status == WebExceptionStatus.ConnectFailure)
                    {
                        throw new NotResponseException(exceptionToCheck.Message);
                    }

                    throw response.ErrorException;
                }
                else
                {
                    throw response.ErrorException;
                }
            }
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedException();
            }
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new InvalidRequestException();
            }
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new InvalidRequestException(response.StatusCode.ToString());
            }
        }
    }
}
