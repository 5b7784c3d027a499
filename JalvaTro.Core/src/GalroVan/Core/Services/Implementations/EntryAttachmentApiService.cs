/*
 * Talks to the server's attachment endpoints for diary entries. Each method builds a request whose
 * route nests project, diary, section, entry and attachment ids, runs it through the base service
 * and unwraps the reply. Ids come either as plain integers or from an EntryAttachment, whose
 * Section.Diary chain must be loaded. A full download takes two calls in order: a token is fetched
 * first and then sent with the data request. Uploads send the file as multipart form data and
 * return the id from the JSON reply, read through the small response classes at the end.
 */
using JalvaTro.Core.ApiService;
using GalroVan.Core.Rest.Interfaces;
using GalroVan.Core.Services.Interfaces;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using JalvaTro.Data;
using MimeMapping;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GalroVan.Core.Services.Implementations
{
	/// <summary>
	/// Holds no state of its own; request creation, execution and error checking come from
	/// BaseApiService.
	/// </summary>
	public class EntryAttachmentApiService : BaseApiService, IEntryAttachmentApiService
	{
		public EntryAttachmentApiService(
		  JalvaTro.Core.ApiService.Auth.IAuthenticationService authenticationService,
		  IMyRestClient restClient,
		  IMvxJsonConverter jsonConverter,
		  IMvxLog mvxLog,
		  ConnectivityService connectivityService,
		  IMvxMessenger messenger)
		  : base(authenticationService, restClient, jsonConverter, mvxLog, connectivityService, messenger)
		{
		}

		public async Task<byte[]> GetAttachmentPrewiewAsync(EntryAttachment attachment)
		{
			return await GetAttachmentPrewiewAsync(attachment.Section.Diary.ProjectId, attachment.Section.Diary.Id, attachment.Section.Id, attachment.EntryId, attachment.Id);
		}

		public async Task<byte[]> GetAttachmentPrewiewAsync(int projectId, int diaryId, int sectionId, int entryId, int attachmentId)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/sections/{sectionId}/entries/{entryId}/attachments/{id}/preview");
			// Forces the response to be treated as JSON whatever content type the server sends, so
			// RestSharp's deserializer still runs on it.
			request.OnBeforeDeserialization = resp => { resp.ContentType = "application/json"; };
			request.AddUrlSegment("projectId", projectId);
			request.AddUrlSegment("diaryId", diaryId);
			request.AddUrlSegment("sectionId", sectionId);
			request.AddUrlSegment("entryId", entryId);
			request.AddUrlSegment("id", attachmentId);

			var response = await ExecuteTaskAsync(request);
			// Returns the raw bytes of the HTTP content rather than a deserialized model, so the
			// preview payload passes through unchanged.
			return response.Response.Content.ReadAsByteArrayAsync().Result;
		}

		public async Task<byte[]> GetAttachmentDataAsync(EntryAttachment attachment)
		{
			// A default CancellationToken can never be cancelled, so this overload always waits
			// for both calls to finish.
			return await GetAttachmentDataAsync(attachment, new CancellationToken());
		}

		public async Task<byte[]> GetAttachmentDataAsync(EntryAttachment attachment, CancellationToken cancellationToken)
		{
			return await GetAttachmentDataAsync(attachment.Section.Diary.ProjectId, attachment.Section.Diary.Id, attachment.Section.Id, attachment.EntryId, attachment.Id, cancellationToken);
		}

		public async Task<byte[]> GetAttachmentDataAsync(int projectId, int diaryId, int sectionId, int entryId, int attachmentId, CancellationToken cancellationToken)
		{
			// The token must be fetched before the data request, because it is sent as the Token
			// parameter below. Only the download gets the cancellation token, so cancelling cannot
			// stop this first call.
			var token = await GetAttachmentTokenAsync(projectId, diaryId, sectionId, entryId, attachmentId);

			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/sections/{sectionId}/entries/{entryId}/attachments/{id}");
			request.OnBeforeDeserialization = resp => { resp.ContentType = "application/json"; };
			request.AddUrlSegment("projectId", projectId);
			request.AddUrlSegment("diaryId", diaryId);
			request.AddUrlSegment("sectionId", sectionId);
			request.AddUrlSegment("entryId", entryId);
			request.AddUrlSegment("id", attachmentId);
			request.AddParameter("Token", token);

			// Runs the client directly so the cancellation token reaches the HTTP call. Errors are
			// then checked explicitly by CheckResponseErrors, and the body is returned as raw
			// bytes.
			var response = await RestClient.ExecuteAsync(request, cancellationToken);
			CheckResponseErrors(response);
			return await Task.FromResult(response.RawBytes);
		}

		private async Task<string> GetAttachmentTokenAsync(int projectId, int diaryId, int sectionId, int entryId, int attachmentId)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/sections/{sectionId}/entries/{entryId}/attachments/{id}/token");
			request.OnBeforeDeserialization = resp => { resp.ContentType = "application/json"; };
			request.AddUrlSegment("projectId", projectId);
			request.AddUrlSegment("diaryId", diaryId);
			request.AddUrlSegment("sectionId", sectionId);
			request.AddUrlSegment("entryId", entryId);
			request.AddUrlSegment("id", attachmentId);

			// The token is read from the "token" field of the reply through TokenResponse.
			var response = await ExecuteTaskAsync<TokenResponse>(request);
			return response.Data.Token;
		}

		public async Task<int> PostAttachmentAsync(EntryAttachment attachment)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/sections/{sectionId}/entries/{entryId}/attachments", Method.POST);
			request.AddUrlSegment("projectId", attachment.Section.Diary.ProjectId);
			request.AddUrlSegment("diaryId", attachment.Section.Diary.Id);
			request.AddUrlSegment("sectionId", attachment.Section.Id);
			request.AddUrlSegment("entryId", attachment.EntryId);
			// The attachment's bytes go in a form part named file, with the attachment's name as
			// the file name.
			request.AddFile("file", attachment.Data, attachment.Name);
			// Forces multipart encoding, which the file part needs in order to be sent as a form
			// upload.
			request.AlwaysMultipartFormData = true;

			var response = await ExecuteTaskAsync<IdResponseModel>(request);

			// The new attachment's id comes from the "id" field of the reply.
			return response.Data.Id;
		}

		public async Task DeleteAttachmentAsync(EntryAttachment attachment)
		{
			var request = await CreateRestRequest("/api/projects/{projectId}/diaries/{diaryId}/sections/{sectionId}/entries/{entryId}/attachments/{id}", Method.DELETE);
			request.AddUrlSegment("projectId", attachment.Section.Diary.ProjectId);
			request.AddUrlSegment("diaryId", attachment.Section.Diary.Id);
			request.AddUrlSegment("sectionId", attachment.Section.Id);
			request.AddUrlSegment("entryId", attachment.EntryId);
			request.AddUrlSegment("id", attachment.Id);

			await ExecuteTaskAsync(request);
		}
	}

	/// <summary>
	/// Shape of the token endpoint's JSON reply.
	/// </summary>
	internal class TokenResponse
	{
		[JsonProperty(PropertyName = "token")]
		public string Token { get; set; }
	}

	/// <summary>
	/// Shape of a JSON reply that carries a new record's id. The labour service in this namespace
	/// reads it too.
	/// </summary>
	internal class IdResponseModel
	{
		[JsonProperty(PropertyName = "id")]
		public int Id { get; set; }
	}
}
