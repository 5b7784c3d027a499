/*
 * Wraps the server's weather endpoint for one diary section and day. Each method fills the
 * project, diary, day and section placeholders and executes the request through the inherited
 * ExecuteTaskAsync. WeatherMapper converts between WeatherHeader and the request or response
 * models. Weather is handled as one header per section and day. Read, create, update and delete
 * therefore share one route and differ only by HTTP method, while history and import add a path
 * part; none uses an entry id. The class keeps no fields. Only PostCreateWeatherAsync returns the
 * server's id; update and import discard theirs.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Day.Weather;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using RestSharp;
using GalroVan.Data;

namespace GalroVan.Core.Services.Implementations
{
    /// <summary>
    /// Request creation and execution are inherited; this class only chooses routes and maps
    /// models.
    /// </summary>
    public class WeatherApiService : BaseApiService, IWeatherApiService
    {
        #region Constructors

        public WeatherApiService(IAuthenticationService authenticationService, IMyRestClient restClient, IMvxJsonConverter jsonConverter, IMvxLog mvxLog, ConnectivityService connectivityService, IMvxMessenger messenger) : base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
        {
        }

        #endregion

        #region IWeatherApiService

        /// <summary>
        /// With no id segment, the delete covers the whole weather record for this section and day.
        /// </summary>
        public async Task DeleteWeatherAsync(Section section, DateTime date)
        {
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/weather/{sectionId}", Method.DELETE);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            // The invariant culture keeps the segment as four-digit year, month and day joined by
            // hyphens on any device culture.
            const string format = "yyyy-MM-dd";
            _ = request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            _ = request.AddUrlSegment("sectionId", section.Id);

            _ = await ExecuteTaskAsync(request);
        }

        public async Task<WeatherHeader> GetWeatherAsync(Section section, DateTime date)
        {
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/weather/{sectionId}", Method.GET);

            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);

            MyHttpResponse<GetWeatherResponse> response = await ExecuteTaskAsync<GetWeatherResponse>(request);

            // A null weather Id means the day has no weather yet, so callers get NotFoundException
            // instead of an empty header.
            if (response.Data.Weather.Id == null)
            {
                throw new NotFoundException("Weather.Id==null");
            }

            return GalroVan.Data.WeatherMapper.Map(new WeatherHeader(), response.Data.Weather, section);
        }

        /// <summary>
        /// Unlike plant history, this history route is scoped to one day and yields a single
        /// header, not a list.
        /// </summary>
        public async Task<WeatherHeader> GetWeatherHistoryAsync(Section section, DateTime date)
        {
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/weather/{sectionId}/history", Method.GET);
            
            request.AddUrlSegment("projectId", section.Diary.ProjectId);
            request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            request.AddUrlSegment("sectionId", section.Id);

            MyHttpResponse<GetWeatherHistoryResponse> header = await ExecuteTaskAsync<GetWeatherHistoryResponse>(request);

            // The whole response goes to a two-argument Map overload, and unlike GetWeatherAsync
            // no section is passed in.
            return GalroVan.Data.WeatherMapper.Map(new WeatherHeader(), header.Data);
        }

        public async Task<int> PostCreateWeatherAsync(Section section, DateTime date, WeatherHeader header)
        {
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/weather/{sectionId}", Method.POST);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            _ = request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            _ = request.AddUrlSegment("sectionId", section.Id);


            var bodyCreate = new PostCreateWeatherRequestModel();
            // The mapper fills a create-specific request model from the header; its return value
            // is the body sent.
            var body = WeatherMapper.Map(bodyCreate, header);

            _ = request.AddJsonBody(body);

            MyHttpResponse<IdResponseModel> response = await ExecuteTaskAsync<IdResponseModel>(request);

            // The header passed in is not updated with this id; the caller keeps it if needed.
            return response.Data.Id;
        }

        public async Task PostImportWeatherAsync(Section section, DateTime date)
        {
            // The import is triggered by a bodyless POST to the import sub-route of the same
            // section and day.
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/weather/{sectionId}/import", Method.POST);

            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            _ = request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            _ = request.AddUrlSegment("sectionId", section.Id);
            // The response is parsed as an IdResponseModel but discarded, so the imported weather
            // is not returned here.
            _ = await ExecuteTaskAsync<IdResponseModel>(request);
        }

        public async Task PutUpdateWeatherAsync(Section section, DateTime date, WeatherHeader header)
        {
            RestRequest request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/days/{date}/weather/{sectionId}", Method.PUT);
            _ = request.AddUrlSegment("projectId", section.Diary.ProjectId);
            _ = request.AddUrlSegment("diaryId", section.Diary.Id);
            const string format = "yyyy-MM-dd";
            _ = request.AddUrlSegment("date", date.ToString(format, CultureInfo.InvariantCulture));
            _ = request.AddUrlSegment("sectionId", section.Id);


            // Updates use PutUpdateWeatherRequestModel, a separate type from the create model,
            // whereas the plant and work services reuse their create model for updates.
            var bodyCreate = new PutUpdateWeatherRequestModel();
            var body = WeatherMapper.Map(bodyCreate, header);
            _ = request.AddJsonBody(body);

            _ = await ExecuteTaskAsync<IdResponseModel>(request);
        }

        #endregion
    }

}
