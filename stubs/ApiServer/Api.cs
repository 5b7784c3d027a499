// Stand-in for the app's REST backend (not to be had): users, domains, projects, structure nodes, drawings,
// diaries (persons, partners, sections, cost-estimate items) and days (notes, non-working, user lock, copying).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalroVan.Data;
using GalroVan.Data.Models;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Section;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using static ApiServer.ApiServerHost;

namespace ApiServer
{
    public static class Api
    {
        public const string D = "/api/projects/{p:int}/diaries/{d:int}";

        public static bool Date(string text, out DateTime date) =>
            DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
            || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) && (date = date.Date) == date;

        public static IResult BadDate(string name = "date") => Json.Bad("INVALID-DATE", $"The {name} is not a date (yyyy-MM-dd).", (name, "Invalid date."));

        public static bool True(HttpRequest r, string name) => string.Equals(r.Query[name], "true", StringComparison.OrdinalIgnoreCase);

        public static IResult WithDiary(HttpContext c, Store s, int p, int d, Func<SeedUser, DiaryResponseModel, IResult> f)
        {
            lock (s.Sync)
            {
                var diary = s.Diary(User(c), p, d);
                return diary == null ? Json.NotFound() : f(User(c), diary);
            }
        }

        public static IResult WithDay(HttpContext c, Store s, int p, int d, string date, Func<SeedUser, DiaryResponseModel, DateTime, IResult> f) =>
            Date(date, out var day) ? WithDiary(c, s, p, d, (u, diary) => f(u, diary, day)) : BadDate();

        public static JObject DayJson(Store s, DiaryResponseModel diary, DateTime date)
        {
            var day = s.Day(diary.Id, date, false) ?? new DayRec { DiaryId = diary.Id, Date = date };
            var sections = s.Sections.Where(x => x.DiaryId == diary.Id).OrderBy(x => x.Order)
                .Select(x => new JObject { ["sectionId"] = x.Id, ["type"] = x.Type, ["hasAnyData"] = s.SectionHasData(x.Id, date) }).ToList();
            return new JObject
            {
                ["diaryId"] = diary.Id,
                ["date"] = date.ToString("yyyy-MM-ddT00:00:00"),
                ["nonWorkingDay"] = day.NonWorkingDay,
                ["lockInfo"] = new JObject { ["lock"] = day.Lock, ["temporaryLockedAt"] = null, ["temporaryLockedBy"] = null, ["lockedAt"] = Json.From(day.LockedAt), ["lockedBy"] = day.LockedBy },
                ["updatedAt"] = day.UpdatedAt.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture),
                ["hasAnyData"] = sections.Any(x => (bool)x["hasAnyData"]),
                ["sectionsHasAnyData"] = new JArray(sections),
                ["dailyReportSignatures"] = new JArray(day.Signatures),
                ["publicNote"] = day.PublicNote,
                ["privateNote"] = day.PrivateNote,
            };
        }

        /// <summary>Entry writes are refused on a locked day, as the server would.</summary>
        public static IResult Locked(Store s, int diaryId, DateTime date)
        {
            var day = s.Day(diaryId, date, false);
            return day != null && day.Lock != 0 ? Json.Bad("DAY-LOCKED", "The day is locked.") : null;
        }

        static JObject NodeJson(Store s, StructureNodeResponseModel n)
        {
            var j = (JObject)Json.From(n);
            var drawings = s.Drawings.Where(x => x.StructureNodeId == n.Id).ToList();
            j["drawings"] = Json.From(drawings.Select(x => DrawingJson(s, x)).ToList());
            j["drawingsCount"] = drawings.Count;
            return j;
        }

        static DrawingListResponseModel DrawingJson(Store s, DrawingListResponseModel x)
        {
            x.StructureNodeFullName = s.StructureNodes.FirstOrDefault(n => n.Id == x.StructureNodeId)?.FullName;
            return x;
        }

        public static ProjectResponseModel NewTrialProject(Store s, SeedUser u)
        {
            var template = s.Projects.First();
            var p = Json.From(template).ToObject<ProjectResponseModel>(Json.Serializer);
            p.Id = s.NextId(); p.Name = "Demo project"; p.ShortName = "DEMO"; p.BillingMode = 0; p.ProjectBillingModeExpiration = 0;
            p.CreatedAt = DateTime.UtcNow; p.HasPicture = false; p.ProjectStart = DateTime.UtcNow.ToString("yyyy-MM-dd"); p.ProjectFinish = null;
            s.Projects.Add(p);
            s.Members[p.Id] = new List<int> { u.Id };
            var diaryTemplate = s.Diaries.First(d => d.ProjectId == template.Id);
            var diary = Json.From(diaryTemplate).ToObject<DiaryResponseModel>(Json.Serializer);
            diary.Id = s.NextId(); diary.ProjectId = p.Id; diary.Name = "Demo diary"; diary.DiaryStartDay = DateTime.UtcNow.Date.AddDays(-30); diary.DiaryEndDay = null;
            s.Diaries.Add(diary);
            s.SectionRights[diary.Id] = new() { [u.Id] = new GetSectionsResponse { CanMakeRegularEntry = true, CanMakeOtherEntry = true } };
            foreach (var sec in s.Sections.Where(x => x.DiaryId == diaryTemplate.Id).ToList())
            {
                var copy = Json.From(sec).ToObject<SectionResponseModel>(Json.Serializer);
                copy.Id = s.NextId(); copy.DiaryId = diary.Id;
                foreach (var f in copy.Fields) { f.SectionId = copy.Id; f.Id = s.NextId(); }
                foreach (var x in copy.Settings) x.SectionId = copy.Id;
                s.Sections.Add(copy);
            }
            s.Persons.Add(new JalvaTro.Data.Models.Diary.AuthorizedPersonResponseModel
            {
                DiaryId = diary.Id, Id = s.NextId(), ProjectMemberId = u.Id, PersonRoleId = 1, PersonRoleCode = 1, PersonRoleName = "Contractor",
                ProjectMemberName = $"{u.GivenName} {u.FamilyName}", ProjectMemberEmail = u.Email, OtherEntryNotification = true, Attachments = new JalvaTro.Data.Models.Diary.AuthorizedPersonAttachmentResponseModel[0],
            });
            return p;
        }

        public static void Map(WebApplication app, Store s)
        {
            // users
            app.MapGet("/api/users/current", (HttpContext c) => { lock (s.Sync) return Json.Ok(new JObject { ["trialProjectState"] = User(c).TrialProjectState, ["userId"] = User(c).Id }); });
            app.MapPut("/api/users/trial-project", async (HttpContext c) =>
            {
                var body = await Json.Body<JObject>(c.Request);
                if (body == null || body.GetValue("createTrialProject", StringComparison.OrdinalIgnoreCase)?.Type != JTokenType.Boolean)
                    return Json.Bad("INVALID-REQUEST", "createTrialProject is required.", ("CreateTrialProject", "The CreateTrialProject field is required."));
                lock (s.Sync)
                {
                    var u = User(c);
                    if ((bool)body.GetValue("createTrialProject", StringComparison.OrdinalIgnoreCase) && !u.TrialProjectState) NewTrialProject(s, u);
                    u.TrialProjectState = true;
                    return Json.Empty();
                }
            });

            // domains
            IEnumerable<DomainResponseModel> Domains(SeedUser u) => s.Domains.Where(x => s.Projects.Any(p => p.DomainId == x.Id && s.Project(u, p.Id) != null));
            app.MapGet("/api/domains", (HttpContext c) => { lock (s.Sync) { var items = Domains(User(c)).ToList(); return Json.Ok(new GetDomainsResponse { Items = items, TotalCount = items.Count }); } });
            app.MapGet("/api/domains/{id:int}", (HttpContext c, int id) => { lock (s.Sync) { var x = Domains(User(c)).FirstOrDefault(y => y.Id == id); return x == null ? Json.NotFound() : Json.Ok(new GetDomainResponse { Domain = x }); } });
            app.MapGet("/api/domains/{id:int}/invoices", (HttpContext c, int id) =>
            {
                lock (s.Sync)
                {
                    if (!Domains(User(c)).Any(y => y.Id == id)) return Json.NotFound();
                    var items = s.Invoices.Where(x => x.DomainId == id).ToArray();
                    return Json.Ok(new JObject { ["totalCount"] = items.Length, ["items"] = Json.From(items) });
                }
            });

            // projects
            app.MapGet("/api/projects", (HttpContext c) =>
            {
                lock (s.Sync)
                {
                    var items = s.Projects.Where(p => s.Project(User(c), p.Id) != null).ToList();
                    var desc = True(c.Request, "desc");
                    items = c.Request.Query["sort"] == "name" ? (desc ? items.OrderByDescending(p => p.Name) : items.OrderBy(p => p.Name)).ToList()
                        : (desc ? items.OrderByDescending(p => p.Id) : items.OrderBy(p => p.Id)).ToList();
                    return Json.Ok(new GetProjectsResponse { Items = items, TotalCount = items.Count, CanCreate = false });
                }
            });
            app.MapGet("/api/projects/{p:int}", (HttpContext c, int p) => { lock (s.Sync) { var x = s.Project(User(c), p); return x == null ? Json.NotFound() : Json.Ok(new GetProjectResponse { Project = x }); } });
            app.MapGet("/api/projects/{p:int}/picture", (HttpContext c, int p) => { lock (s.Sync) return s.Project(User(c), p) == null ? Json.NotFound() : Results.File(Png, "image/png"); });
            app.MapGet("/api/projects/{p:int}/other-entry-categories", (HttpContext c, int p) =>
            {
                lock (s.Sync)
                {
                    if (s.Project(User(c), p) == null) return Json.NotFound();
                    var items = s.Categories.Where(x => x.ProjectId == p).Select(x => new JObject { ["id"] = x.Id, ["projectId"] = x.ProjectId, ["code"] = x.Code, ["name"] = x.Name }).ToList();
                    return Json.Ok(new JObject { ["categories"] = new JObject { ["totalCount"] = items.Count, ["items"] = new JArray(items) }, ["canCreate"] = false });
                }
            });
            app.MapGet("/api/projects/{p:int}/invoices", (HttpContext c, int p) =>
            {
                lock (s.Sync)
                {
                    if (s.Project(User(c), p) == null) return Json.NotFound();
                    var items = s.Invoices.Where(x => x.ProjectId == p).ToArray();
                    return Json.Ok(new JObject { ["totalCount"] = items.Length, ["items"] = Json.From(items) });
                }
            });
            // Billing stand-in: a mobile payment is never confirmed, the invoice and the project stay unpaid.
            app.MapPost("/api/projects/{p:int}/invoices/{id:int}/mobile-payment", (HttpContext c, int p, int id) =>
            {
                lock (s.Sync)
                {
                    if (s.Project(User(c), p) == null || !s.Invoices.Any(x => x.ProjectId == p && x.Id == id)) return Json.NotFound();
                    return Json.Bad("PAYMENT-NOT-CONFIRMED", "The payment could not be confirmed; the invoice stays unpaid.");
                }
            });
            app.MapGet("/api/projects/{p:int}/weather/alerts", (HttpContext c, int p) =>
            {
                lock (s.Sync)
                    return s.Project(User(c), p) == null ? Json.NotFound() : Json.Ok(new JObject { ["items"] = Json.From(s.WeatherAlerts.GetValueOrDefault(p) ?? new()) });
            });

            // structure nodes and drawings
            app.MapGet("/api/projects/{p:int}/structure-nodes", (HttpContext c, int p) =>
            {
                lock (s.Sync)
                {
                    if (s.Project(User(c), p) == null) return Json.NotFound();
                    var items = s.StructureNodes.Where(x => x.ProjectId == p).Select(x => NodeJson(s, x)).ToList();
                    return Json.Ok(new JObject { ["items"] = new JArray(items), ["totalCount"] = items.Count });
                }
            });
            app.MapGet("/api/projects/{p:int}/structure-nodes/{id:int}", (HttpContext c, int p, int id) =>
            {
                lock (s.Sync)
                {
                    var x = s.Project(User(c), p) == null ? null : s.StructureNodes.FirstOrDefault(n => n.ProjectId == p && n.Id == id);
                    return x == null ? Json.NotFound() : Json.Ok(NodeJson(s, x));
                }
            });
            app.MapGet("/api/projects/{p:int}/drawings", (HttpContext c, int p) =>
            {
                lock (s.Sync)
                {
                    if (s.Project(User(c), p) == null) return Json.NotFound();
                    var node = c.Request.Query["StructureNodeId"].ToString();
                    var items = s.Drawings.Where(x => x.ProjectId == p && (node == "" || x.StructureNodeId?.ToString() == node)).Select(x => DrawingJson(s, x)).ToList();
                    return Json.Ok(new GetDrawingsResponseModel { Items = items, TotalCount = items.Count });
                }
            });
            DrawingListResponseModel Drawing(HttpContext c, int p, int id) => s.Project(User(c), p) == null ? null : s.Drawings.FirstOrDefault(x => x.ProjectId == p && x.Id == id);
            app.MapGet("/api/projects/{p:int}/drawings/{id:int}", (HttpContext c, int p, int id) =>
            {
                lock (s.Sync) { var x = Drawing(c, p, id); return x == null ? Json.NotFound() : Json.Ok(new JObject { ["drawing"] = Json.From(x) }); }
            });
            app.MapGet("/api/projects/{p:int}/drawings/{id:int}/tiles/{index:int}", (HttpContext c, int p, int id, int index) =>
            {
                lock (s.Sync)
                {
                    var x = Drawing(c, p, id);
                    var tiles = x == null || x.TileWidth <= 0 || x.TileHeight <= 0 ? 0 : (int)Math.Ceiling((double)x.Width / x.TileWidth) * (int)Math.Ceiling((double)x.Height / x.TileHeight);
                    // The blank PNG, then its drawing and index after the end chunk (image readers stop there), so each tile differs.
                    return index < 0 || index >= tiles ? Json.NotFound() : Results.File(Png.Concat(System.Text.Encoding.ASCII.GetBytes($"drawing {id} tile {index}")).ToArray(), "image/png");
                }
            });
            app.MapGet("/api/projects/{p:int}/drawings/{id:int}/preview", (HttpContext c, int p, int id) => { lock (s.Sync) return Drawing(c, p, id) == null ? Json.NotFound() : Results.File(Png, "image/png"); });
            app.MapGet("/api/projects/{p:int}/drawings/{id:int}/markspreview", (HttpContext c, int p, int id) => { lock (s.Sync) return Drawing(c, p, id) == null ? Json.NotFound() : Results.File(Png, "image/png"); });
            // No tickets are kept by this stand-in, so every ticket id is unknown.
            app.MapGet("/api/projects/{p:int}/tickets/{id:int}/marks/preview", (int p, int id) => Json.NotFound());

            // diaries
            app.MapGet("/api/projects/{p:int}/diaries", (HttpContext c, int p) =>
            {
                lock (s.Sync)
                {
                    if (s.Project(User(c), p) == null) return Json.NotFound();
                    var items = s.Diaries.Where(x => x.ProjectId == p).ToList();
                    return Json.Ok(new GetDiariesResponse { Items = items, TotalCount = items.Count, CanCreate = false });
                }
            });
            app.MapGet(D, (HttpContext c, int p, int d) => WithDiary(c, s, p, d, (u, diary) => Json.Ok(new GetDiaryResponse { Diary = diary })));
            app.MapGet(D + "/partners", (HttpContext c, int p, int d) => WithDiary(c, s, p, d, (u, diary) =>
                Json.Ok(new JObject { ["items"] = new JArray(Partners(s, diary.Id).ToArray()) })));
            app.MapGet(D + "/persons", (HttpContext c, int p, int d) => WithDiary(c, s, p, d, (u, diary) =>
            {
                var items = Persons(c, s, diary.Id);
                return Json.Ok(new JObject { ["canCreate"] = false, ["totalCount"] = items.Count, ["items"] = Json.From(items) });
            }));
            app.MapGet(D + "/persons/find", (HttpContext c, int p, int d) => WithDiary(c, s, p, d, (u, diary) =>
            {
                var x = Persons(c, s, diary.Id).FirstOrDefault(a => string.Equals(a.ProjectMemberEmail, u.Email, StringComparison.OrdinalIgnoreCase));
                return x == null ? Json.NotFound() : Json.Ok(new JObject { ["authorizedPerson"] = Json.From(x) });
            }));
            app.MapGet(D + "/sections", (HttpContext c, int p, int d) => WithDiary(c, s, p, d, (u, diary) =>
            {
                var r = s.SectionRights.GetValueOrDefault(diary.Id)?.GetValueOrDefault(u.Id) ?? new GetSectionsResponse();
                // A section takes data from a user with the right for its kind: other entries (type 5) or regular ones.
                var items = s.Sections.Where(x => x.DiaryId == diary.Id).OrderBy(x => x.Order).Select(x => Json.From(x).ToObject<SectionResponseModel>(Json.Serializer)).ToList();
                foreach (var x in items) x.CanMakeData &= x.Type == 5 ? r.CanMakeOtherEntry : r.CanMakeRegularEntry;
                return Json.Ok(new GetSectionsResponse { Items = items, TotalCount = items.Count, CanMakeRegularEntry = r.CanMakeRegularEntry, CanMakeOtherEntry = r.CanMakeOtherEntry, CanAdministrate = r.CanAdministrate });
            }));
            app.MapGet(D + "/cost-estimate-items/find", (HttpContext c, int p, int d) => WithDiary(c, s, p, d, (u, diary) =>
            {
                var name = c.Request.Query["name"].ToString();
                var items = (s.CostEstimateItems.GetValueOrDefault(p) ?? new()).Where(x => name == "" || (x.Name ?? "").Contains(name, StringComparison.OrdinalIgnoreCase)).ToList();
                return Json.Ok(new JObject { ["items"] = Json.From(items) });
            }));

            // days
            app.MapGet(D + "/days", (HttpContext c, int p, int d) =>
            {
                if (!Date(c.Request.Query["FromDate"], out var from)) return BadDate("FromDate");
                if (!Date(c.Request.Query["ToDate"], out var to)) return BadDate("ToDate");
                if (to < from || (to - from).TotalDays > 366) return Json.Bad("INVALID-RANGE", "ToDate must not be before FromDate, and the range must not exceed a year.", ("ToDate", "Invalid range."));
                return WithDiary(c, s, p, d, (u, diary) =>
                {
                    var items = new JArray();
                    for (var day = from; day <= to; day = day.AddDays(1)) items.Add(DayJson(s, diary, day));
                    return Json.Ok(new JObject { ["items"] = items });
                });
            });
            app.MapPost(D + "/days/{date}", async (HttpContext c, int p, int d, string date) =>
            {
                var body = await Json.Body<SetUpdateDayNotesRequestModel>(c.Request);
                if (body == null) return Json.Bad("INVALID-REQUEST", "The notes are missing.");
                return WithDay(c, s, p, d, date, (u, diary, day) =>
                {
                    var rec = s.Day(diary.Id, day, true);
                    rec.PublicNote = body.PublicNote; rec.PrivateNote = body.PrivateNote; rec.UpdatedAt = DateTime.UtcNow;
                    return Json.Empty();
                });
            });
            app.MapPost(D + "/days/nonworking", async (HttpContext c, int p, int d) =>
            {
                var body = await Json.Body<SetNonWorkingDayRequestModel>(c.Request);
                if (body == null || !Date(body.FromDate, out var from)) return BadDate("FromDate");
                var to = from;
                if (!string.IsNullOrEmpty(body.ToDate) && (!Date(body.ToDate, out to) || to < from)) return BadDate("ToDate");
                return WithDiary(c, s, p, d, (u, diary) =>
                {
                    for (var day = from; day <= to; day = day.AddDays(1))
                    {
                        var rec = s.Day(diary.Id, day, true);
                        rec.NonWorkingDay = body.NonWorkingDay; rec.UpdatedAt = DateTime.UtcNow;
                    }
                    return Json.Empty();
                });
            });
            app.MapPost(D + "/days/{date}/user-lock", async (HttpContext c, int p, int d, string date) =>
            {
                var body = await Json.Body<SetUserLockDayRequest>(c.Request);
                if (body?.Lock == null) return Json.Bad("INVALID-REQUEST", "lock is required.", ("Lock", "The Lock field is required."));
                return WithDay(c, s, p, d, date, (u, diary, day) =>
                {
                    var rec = s.Day(diary.Id, day, true);
                    rec.Lock = body.Lock.Value ? rec.Lock | (int)Lock.UserLock : rec.Lock & ~(int)Lock.UserLock;
                    rec.LockedAt = rec.Lock == 0 ? null : DateTime.UtcNow; rec.LockedBy = rec.Lock == 0 ? null : u.Name; rec.UpdatedAt = DateTime.UtcNow;
                    return Json.Empty();
                });
            });
            app.MapPost(D + "/days/{date}/duplicate-entries", async (HttpContext c, int p, int d, string date) =>
            {
                var body = await Json.Body<DuplicateDayEntriesRequestModel>(c.Request);
                if (body == null || !Date(body.SourceDate, out var source)) return BadDate("SourceDate");
                return WithDay(c, s, p, d, date, (u, diary, target) =>
                {
                    if (source == target) return Json.Bad("SAME-DATE", "The source date must differ from the target date.", ("SourceDate", "Same as the target date."));
                    if (body.SectionIds == null || body.SectionIds.Length == 0 || body.SectionIds.Any(id => s.Section(diary, id) == null))
                        return Json.Bad("INVALID-SECTIONS", "Unknown or missing section ids.", ("SectionIds", "Unknown section."));
                    if (Locked(s, diary.Id, target) is IResult locked) return locked;
                    int count = 0;
                    foreach (var id in body.SectionIds)
                    {
                        var from = s.Header(diary.Id, id, source, u.Id, false);
                        if (from != null && (from.WeatherEntries.Count > 0 || !string.IsNullOrEmpty(from.Description)))
                        {
                            var to = s.Header(diary.Id, id, target, u.Id, true);
                            to.Description ??= from.Description;
                            foreach (var w in from.WeatherEntries.Where(w => !to.WeatherEntries.Any(x => (int)x["time"] == (int)w["time"])))
                            {
                                var copy = (JObject)w.DeepClone(); copy["id"] = s.NextId(); copy["createdAt"] = copy["updatedAt"] = DateTime.UtcNow;
                                to.WeatherEntries.Add(copy); count++;
                            }
                        }
                        foreach (var e in s.Entries.Where(e => e.SectionId == id && e.Date == source && (body.CopyEntriesAuthorOption == 0 || e.AuthorId == u.Id)).ToList())
                        {
                            s.Header(diary.Id, id, target, u.Id, true);
                            var copy = new EntryRec { Id = s.NextId(), DiaryId = diary.Id, SectionId = id, Date = target, AuthorId = u.Id, Data = (JObject)e.Data.DeepClone() };
                            copy.Data["copiedEntryId"] = e.Id;
                            s.Entries.Add(copy); count++;
                            if (body.CopyWithAttachments)
                                foreach (var a in s.EntryAttachments.Where(a => a.OwnerId == e.Id).ToList())
                                    s.EntryAttachments.Add(new FileRec { Id = s.NextId(), OwnerId = copy.Id, SectionId = id, Name = a.Name, ContentType = a.ContentType, Data = a.Data });
                        }
                    }
                    s.Touch(diary.Id, target);
                    return Json.Ok(new JObject { ["duplicatedEntriesCount"] = count });
                });
            });
        }

        public static IEnumerable<string> Partners(Store s, int diaryId) =>
            (s.Partners.GetValueOrDefault(diaryId) ?? new()).Concat(s.Entries.Where(e => e.DiaryId == diaryId).Select(e => (string)e.Data["contractor"]))
            .Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderBy(x => x);

        static List<JalvaTro.Data.Models.Diary.AuthorizedPersonResponseModel> Persons(HttpContext c, Store s, int diaryId) =>
            s.Persons.Where(x => x.DiaryId == diaryId).Select(x =>
            {
                var copy = Json.From(x).ToObject<JalvaTro.Data.Models.Diary.AuthorizedPersonResponseModel>(Json.Serializer);
                copy.PersonPicture = Base(c.Request) + "pictures/persons/" + x.Id;
                copy.Attachments ??= new JalvaTro.Data.Models.Diary.AuthorizedPersonAttachmentResponseModel[0];
                return copy;
            }).ToList();
    }
}
