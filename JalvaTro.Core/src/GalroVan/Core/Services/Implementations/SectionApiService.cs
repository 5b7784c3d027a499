/*
 * Fetches the sections of one diary from the REST API and maps them onto a DiarySections object
 * tied to that diary. Request building and execution come from BaseApiService, and the constructor
 * passes every dependency to it unchanged.
 */
using GalroVan.Core.Rest;
using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using RestSharp;
using RestSharp.Serializers;
using System;
using System.Threading.Tasks;

namespace GalroVan.Core.Services.Implementations
{
    public class SectionApiService : BaseApiService, ISectionApiService, IMyApiService
    {

        public SectionApiService(IAuthenticationService authenticationService, IMyRestClient restClient, IMvxJsonConverter jsonConverter,
                                 IMvxLog mvxLog, ConnectivityService connectivityService, IMvxMessenger messenger)
            : base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
        {

        }

        /// <summary>
        /// Loads a diary's sections and attaches them to the given diary.
        /// </summary>
        public async Task<JalvaTro.Data.DiarySections> GetSectionsAsync(JalvaTro.Data.Diary diary)
        {
            // Both ids in the path come from the diary, so the diary must already have its
            // ProjectId set.
            var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/sections", Method.GET);
            request.AddUrlSegment("projectId", diary.ProjectId);
            request.AddUrlSegment("diaryId", diary.Id);

            // The typed call deserializes the body into GetSectionsResponse, which is mapped as a
            // whole below rather than item by item.
            var response = await ExecuteTaskAsync<GetSectionsResponse>(request);

            // This timestamp is computed but not passed into the result.
            var responseDateTime = response.Response.Headers.Date ?? DateTimeOffset.UtcNow;

            // Diary is set before mapping, so the mapper receives an object already linked to the
            // caller's diary.
            var diarySection = new JalvaTro.Data.DiarySections { Diary = diary };

            return SectionMapper.Map(diarySection, response.Data);
        }
    }
}
