// Stand-in for the app's REST backend (not to be had): the in-memory data of the server, started from seed.json,
// and the JSON helpers. Wire shapes come from 002's response/request model classes, serialized with Newtonsoft.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GalroVan.Data;
using GalroVan.Data.Models;
using JalvaTro.Data;
using JalvaTro.Data.Models.Diary;
using JalvaTro.Data.Models.Domain;
using JalvaTro.Data.Models.Section;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ApiServer
{
    public class SeedUser
    {
        public int Id { get; set; }
        public string Sub { get; set; }
        public string Name { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string Email { get; set; }
        public string Locale { get; set; }
        public string Token { get; set; }
        public bool TrialProjectState { get; set; }
    }

    public class Lookups
    {
        public List<string> Professions { get; set; } = new();
        public List<string> Crews { get; set; } = new();
        public List<string> Units { get; set; } = new();
        public List<string> Owners { get; set; } = new();
        public List<string> Specifications { get; set; } = new();
    }

    public class DayRec
    {
        public int Id { get; set; }
        public int DiaryId { get; set; }
        public DateTime Date { get; set; }
        public bool NonWorkingDay { get; set; }
        public int Lock { get; set; }
        public DateTime? LockedAt { get; set; }
        public string LockedBy { get; set; }
        public string PublicNote { get; set; }
        public string PrivateNote { get; set; }
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
        public List<JObject> Signatures { get; set; } = new();
    }

    public class HeaderRec
    {
        public int Id { get; set; }
        public int DiaryId { get; set; }
        public int SectionId { get; set; }
        public DateTime Date { get; set; }
        public string Description { get; set; }
        public int AuthorId { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
        public List<JObject> WeatherEntries { get; set; } = new();
    }

    /// <summary>An entry of a labour, plant, material, work or other section; Data holds the request fields (camelCase).</summary>
    public class EntryRec
    {
        public int Id { get; set; }
        public int DiaryId { get; set; }
        public int SectionId { get; set; }
        public DateTime Date { get; set; }
        public int AuthorId { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
        public JObject Data { get; set; } = new();
        public List<JObject> Signatures { get; set; } = new();
        public bool LockedByAuthorizedConvertedReport { get; set; }
    }

    public class FileRec
    {
        public int Id { get; set; }
        public int OwnerId { get; set; }
        public int SectionId { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public byte[] Data { get; set; }
    }

    public class NotificationRec
    {
        public int OtherEntryId { get; set; }
        public int Id { get; set; }
        public int? AuthorizedPersonId { get; set; }
        public string RecipientName { get; set; }
        public string RecipientEmail { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class Seed
    {
        public List<SeedUser> Users { get; set; } = new();
        public List<ProjectResponseModel> Projects { get; set; } = new();
        public Dictionary<int, List<int>> Members { get; set; } = new();
        public List<DomainResponseModel> Domains { get; set; } = new();
        public List<OtherEntryCategoryResponseModel> Categories { get; set; } = new();
        public List<DiaryResponseModel> Diaries { get; set; } = new();
        public List<AuthorizedPersonResponseModel> Persons { get; set; } = new();
        public Dictionary<int, List<string>> Partners { get; set; } = new();
        public List<SectionResponseModel> Sections { get; set; } = new();
        /// <summary>Each user's rights on a diary's sections (diary id, then user id); no entry is no rights.</summary>
        public Dictionary<int, Dictionary<int, GetSectionsResponse>> SectionRights { get; set; } = new();
        public Dictionary<int, Lookups> Lookups { get; set; } = new();
        public List<DayRec> Days { get; set; } = new();
        public List<HeaderRec> Headers { get; set; } = new();
        public List<EntryRec> Entries { get; set; } = new();
        public List<DrawingListResponseModel> Drawings { get; set; } = new();
        public List<StructureNodeResponseModel> StructureNodes { get; set; } = new();
        public Dictionary<int, List<CostEstimateItemLookupResponseModel>> CostEstimateItems { get; set; } = new();
        public Dictionary<int, List<GetAlertsForecastAlert>> WeatherAlerts { get; set; } = new();
        public List<InvoiceViewModel> Invoices { get; set; } = new();
        public List<DiaryDocumentResponseModel> Documents { get; set; } = new();
    }

    /// <summary>All server data; every handler works under the one lock.</summary>
    public class Store : Seed
    {
        public readonly object Sync = new();
        public List<FileRec> EntryAttachments { get; } = new();
        public List<FileRec> DocumentAttachments { get; } = new();
        public List<NotificationRec> Notifications { get; } = new();
        public Dictionary<string, byte[]> Reports { get; } = new();
        public Dictionary<string, (int UserId, string Key)> DownloadTokens { get; } = new();
        public Dictionary<string, int> IssuedTokens { get; } = new();
        /// <summary>Diaries whose documents the users may not create or delete (the lists answer canCreate false).</summary>
        public HashSet<int> DocumentsReadOnlyDiaries { get; } = new();
        int lastId = 100000;

        public int NextId() => ++lastId;

        public static Store Load(string path)
        {
            // "today" and "today-N"/"today+N" in the seed become dates relative to the current UTC day.
            var text = Regex.Replace(File.ReadAllText(path), "\"today(([+-])(\\d+))?\"", m =>
            {
                var days = m.Groups[1].Success ? int.Parse(m.Groups[3].Value) * (m.Groups[2].Value == "-" ? -1 : 1) : 0;
                return "\"" + DateTime.UtcNow.Date.AddDays(days).ToString("yyyy-MM-dd") + "\"";
            });
            var store = JsonConvert.DeserializeObject<Store>(text, Json.Settings);
            foreach (var u in store.Users) store.IssuedTokens[u.Token] = u.Id;
            store.lastId = Math.Max(store.lastId, new[] { store.Days.Select(x => x.Id), store.Headers.Select(x => x.Id), store.Entries.Select(x => x.Id),
                store.Headers.SelectMany(h => h.WeatherEntries.Select(w => (int)w["id"])), store.Documents.Select(x => x.Id) }.SelectMany(x => x).DefaultIfEmpty().Max());
            foreach (var e in store.Entries) store.Header(e.DiaryId, e.SectionId, e.Date, e.AuthorId, true);
            foreach (var h in store.Headers) store.Day(h.DiaryId, h.Date, true);
            return store;
        }

        public SeedUser User(int id) => Users.FirstOrDefault(u => u.Id == id);

        public ProjectResponseModel Project(SeedUser user, int projectId) =>
            Members.TryGetValue(projectId, out var m) && m.Contains(user.Id) ? Projects.FirstOrDefault(p => p.Id == projectId) : null;

        public DiaryResponseModel Diary(SeedUser user, int projectId, int diaryId) =>
            Project(user, projectId) == null ? null : Diaries.FirstOrDefault(d => d.Id == diaryId && d.ProjectId == projectId);

        public SectionResponseModel Section(DiaryResponseModel diary, int sectionId, int? type = null) =>
            Sections.FirstOrDefault(s => s.Id == sectionId && s.DiaryId == diary.Id && (type == null || s.Type == type));

        public DayRec Day(int diaryId, DateTime date, bool create)
        {
            var day = Days.FirstOrDefault(d => d.DiaryId == diaryId && d.Date == date);
            if (day == null && create) Days.Add(day = new DayRec { Id = NextId(), DiaryId = diaryId, Date = date });
            return day;
        }

        public HeaderRec Header(int diaryId, int sectionId, DateTime date, int authorId, bool create)
        {
            var h = Headers.FirstOrDefault(x => x.SectionId == sectionId && x.Date == date);
            if (h == null && create)
            {
                Day(diaryId, date, true);
                Headers.Add(h = new HeaderRec { Id = NextId(), DiaryId = diaryId, SectionId = sectionId, Date = date, AuthorId = authorId });
            }
            return h;
        }

        public bool SectionHasData(int sectionId, DateTime date)
        {
            var h = Headers.FirstOrDefault(x => x.SectionId == sectionId && x.Date == date);
            return (h != null && (!string.IsNullOrEmpty(h.Description) || h.WeatherEntries.Count > 0))
                || Entries.Any(e => e.SectionId == sectionId && e.Date == date);
        }

        public void Touch(int diaryId, DateTime date) => Day(diaryId, date, true).UpdatedAt = DateTime.UtcNow;

        /// <summary>Revokes the user's bearer token and issues a new one, which the next sign-in hands out.</summary>
        public void RenewToken(int userId)
        {
            lock (Sync)
            {
                var user = User(userId);
                IssuedTokens.Remove(user.Token);
                user.Token = Guid.NewGuid().ToString("N");
                IssuedTokens[user.Token] = userId;
            }
        }

        public string NewToken(int userId, string key)
        {
            var token = Guid.NewGuid().ToString("N");
            DownloadTokens[token] = (userId, key);
            return token;
        }
    }

    public static class Json
    {
        public static readonly JsonSerializerSettings Settings = new()
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            DateFormatString = "yyyy-MM-ddTHH:mm:ss",
        };
        public static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        public static JToken From(object o) => o == null ? JValue.CreateNull() : JToken.FromObject(o, Serializer);

        public static IResult Ok(object o) => Results.Content(JsonConvert.SerializeObject(o ?? new JObject(), Settings), "application/json");

        public static IResult Empty() => Ok(new JObject());

        public static IResult Bad(string code, string message, params (string Key, string Value)[] errors) =>
            Results.Content(JsonConvert.SerializeObject(new JObject
            {
                ["code"] = code,
                ["message"] = message,
                ["errors"] = new JArray(errors.Select(e => new JObject { ["Key"] = e.Key, ["Value"] = e.Value })),
            }), "application/json", null, 400);

        public static IResult NotFound() => Results.NotFound();

        public static IResult Unauthorized() => Results.Unauthorized();

        /// <summary>Reads a JSON body into T; null when the body is missing or not valid JSON for T.</summary>
        public static async Task<T> Body<T>(HttpRequest request) where T : class
        {
            try
            {
                using var reader = new StreamReader(request.Body);
                var text = await reader.ReadToEndAsync();
                return string.IsNullOrWhiteSpace(text) ? null : JsonConvert.DeserializeObject<T>(text, Settings);
            }
            catch (JsonException) { return null; }
        }

        public static string Camel(string name) => char.ToLowerInvariant(name[0]) + name.Substring(1);
    }
}
