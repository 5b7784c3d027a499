// Stand-in for the app's REST backend (not to be had): the six section types of a diary day: weather headers, and the
// labour, plant, material, work and other headers with their entries, lookups and history.
using System;
using System.Collections.Generic;
using System.Linq;
using GalroVan.Data;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Day.Labour;
using JalvaTro.Data.Models.Day.Material;
using JalvaTro.Data.Models.Day.Other;
using JalvaTro.Data.Models.Day.Plant;
using JalvaTro.Data.Models.Day.Weather;
using JalvaTro.Data.Models.Day.Work;
using JalvaTro.Data.Models.Section;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using static ApiServer.Api;
using static ApiServer.ApiServerHost;

namespace ApiServer
{
    /// <summary>One entry section type: its path, JSON names, client model types, history fields and value lists.</summary>
    public record Kind(int Type, string Path, string Name, Type Request, Type Entry, Type Header, string[] History, (string Route, string Query, string Field, string Result)[] Lists);

    public static class Sections
    {
        public static readonly Kind[] Kinds =
        {
            new(1, "labours", "labour", typeof(CreateLabourEntryRequestModel), typeof(LabourEntryResponseModel), typeof(LabourHeaderResponseModel),
                new[] { "name", "profession", "contractor" }, new[] { ("professions", "Profession", "profession", "professions") }),
            new(2, "plants", "plant", typeof(CreatePlantEntryRequestModel), typeof(PlantEntryResponseModel), typeof(PlantHeaderResponseModel),
                new[] { "name", "crew", "contractor" }, new[] { ("crews", "Crew", "crew", "crews") }),
            new(3, "materials", "material", typeof(CreateMaterialEntryRequestModel), typeof(MaterialEntryResponseModel), typeof(MaterialHeaderResponseModel),
                new[] { "name", "owner", "contractor", "unit" }, new[] { ("units", "Unit", "unit", "units"), ("owners", "Owner", "owner", "owners") }),
            new(4, "works", "work", typeof(CreateWorkEntryRequestModel), typeof(WorkEntryResponseModel), typeof(WorkHeaderResponseModel),
                null, new[] { ("units", "Unit", "unit", "units") }),
            new(5, "others", "other", typeof(CreateOtherEntryRequestModel), typeof(OtherEntryResponseModel), typeof(OtherHeaderResponseModel),
                null, new[] { ("specifications", "specification", "specification", "specifications") }),
        };

        static JObject Request(JObject body, Type t)
        {
            try { return body == null ? null : (JObject)Json.From(body.ToObject(t, Json.Serializer)); }
            catch (Exception) { return null; }
        }

        static JObject Typed(JObject j, Type t) => (JObject)Json.From(j.ToObject(t, Json.Serializer));

        static string FullName(SeedUser u) => u == null ? null : $"{u.GivenName} {u.FamilyName}".Trim();

        public static JObject EntryJson(HttpContext c, Store s, Kind k, EntryRec e)
        {
            var u = User(c);
            var author = s.User(e.AuthorId);
            var day = s.Day(e.DiaryId, e.Date, false);
            var j = (JObject)e.Data.DeepClone();
            j["id"] = e.Id; j["authorId"] = e.AuthorId; j["authorName"] = FullName(author); j["isAuthor"] = e.AuthorId == u.Id;
            j["authorPicture"] = Base(c.Request) + "pictures/users/" + e.AuthorId;
            j["canChange"] = e.AuthorId == u.Id && (day == null || day.Lock == 0) && !e.LockedByAuthorizedConvertedReport;
            j["hoursAfterLegalDeadline"] = null; j["createdAt"] = e.CreatedAt; j["updatedAt"] = e.UpdatedAt;
            if (j["location"] is JObject loc)
            {
                j["longitude"] = loc["longitude"]; j["latitude"] = loc["latitude"]; j["accuracy"] = loc["accuracy"];
                j["locationSource"] = loc["source"]; j["gpsTime"] = loc["gpsTime"];
            }
            if (k.Type >= 4)
            {
                if (j["marks"] == null || j["marks"].Type == JTokenType.Null) j["marks"] = new JArray();
                j["attachments"] = new JArray(s.EntryAttachments.Where(a => a.OwnerId == e.Id).Select(a => Files.EntryAttachmentJson(a)));
                j["linkedTicketsCount"] = 0;
                var node = s.StructureNodes.FirstOrDefault(n => n.Id == (int?)j["structureNodeId"]);
                j["structureNodeName"] = node?.Name; j["structureNodeFullName"] = node?.FullName;
            }
            if (k.Type == 5)
            {
                var diary = s.Diaries.First(x => x.Id == e.DiaryId);
                j["date"] = e.Date;
                j["categoryName"] = s.Categories.FirstOrDefault(x => x.Id == (int?)j["categoryId"] && x.ProjectId == diary.ProjectId)?.Name;
                j["authorPersonRoleName"] = s.Persons.FirstOrDefault(x => x.DiaryId == e.DiaryId && x.ProjectMemberEmail == author?.Email)?.PersonRoleName;

                var referenced = s.Entries.FirstOrDefault(x => x.Id == (int?)j["referencedOtherEntryId"]);
                if (referenced != null)
                {
                    var refAuthor = s.User(referenced.AuthorId);
                    j["referencedAuthorName"] = FullName(refAuthor); j["referencedAuthorEmail"] = refAuthor?.Email;
                    j["referencedAuthorPersonRoleName"] = s.Persons.FirstOrDefault(x => x.DiaryId == e.DiaryId && x.ProjectMemberEmail == refAuthor?.Email)?.PersonRoleName;
                    j["referencedOtherEntryDate"] = referenced.Date; j["referencedDescription"] = referenced.Data["description"];
                }
                j["referencesCount"] = s.Entries.Count(x => (int?)x.Data["referencedOtherEntryId"] == e.Id);
                j["signatures"] = new JArray(e.Signatures);
                j["lockedByAuthorizedConvertedReport"] = e.LockedByAuthorizedConvertedReport;
                j["notificationsCount"] = s.Notifications.Count(x => x.OtherEntryId == e.Id);
            }
            var result = Typed(j, k.Entry);
            if (k.Type == 5)
                result["lockInfo"] = new JObject { ["lock"] = day?.Lock ?? 0, ["temporaryLockedAt"] = null, ["temporaryLockedBy"] = null, ["lockedAt"] = Json.From(day?.LockedAt), ["lockedBy"] = day?.LockedBy };
            return result;
        }

        static JObject HeaderJson(HttpContext c, Store s, Kind k, DiaryResponseModel diary, SectionResponseModel section, DateTime date)
        {
            var h = s.Header(diary.Id, section.Id, date, 0, false);
            var entries = s.Entries.Where(e => e.SectionId == section.Id && e.Date == date).OrderBy(e => e.Id).Select(e => EntryJson(c, s, k, e)).ToList();
            var day = s.Day(diary.Id, date, false);
            var header = h == null && entries.Count == 0 ? null : new JObject
            {
                ["sectionId"] = section.Id, ["date"] = date, ["dayId"] = day?.Id, ["id"] = h?.Id, ["description"] = h?.Description,
                [k.Name + "Entries"] = new JObject { ["totalCount"] = entries.Count, ["items"] = new JArray(entries) },
                ["canChange"] = section.CanMakeData && (day == null || day.Lock == 0),
            };
            // Labour, plant and material answer an empty header (id null), work and other a null header, when the day has no data.
            if (header == null && k.Type <= 3)
                header = new JObject { ["sectionId"] = section.Id, ["date"] = date, ["dayId"] = day?.Id, ["id"] = null, ["canChange"] = section.CanMakeData,
                    [k.Name + "Entries"] = new JObject { ["totalCount"] = 0, ["items"] = new JArray() } };
            var result = new JObject { [k.Name + "Header"] = header == null ? null : Typed(header, k.Header) };
            if (k.Type == 5) result["canCreateTickets"] = false;
            return result;
        }

        /// <summary>Checks the section's required fields and the numbers; null when the entry is valid.</summary>
        static IResult Validate(Store s, Kind k, SectionResponseModel section, DiaryResponseModel diary, JObject data)
        {
            var errors = new List<(string, string)>();
            foreach (var f in section.Fields.Where(f => f.Mode == 1))
            {
                var key = f.Name == "Category" ? "categoryId" : f.Name == "Drawing" ? "drawingId" : Json.Camel(f.Name);
                var v = data[key];
                if (v == null || v.Type == JTokenType.Null || v.Type == JTokenType.String && string.IsNullOrWhiteSpace((string)v))
                    errors.Add((f.Name, $"The {f.Caption ?? f.Name} field is required."));
            }
            if (k.Type <= 3 && errors.Count == 0 && string.IsNullOrWhiteSpace((string)data["name"])) errors.Add(("Name", "The Name field is required."));
            if (k.Type >= 4 && errors.Count == 0 && string.IsNullOrWhiteSpace((string)data["description"])) errors.Add(("Description", "The Description field is required."));
            if ((double?)data["quantity"] < 0) errors.Add(("Quantity", "The quantity must not be negative."));
            if ((double?)data["hours"] is double hours && (hours < 0 || hours > 24)) errors.Add(("Hours", "The hours must be between 0 and 24."));
            if ((int?)data["categoryId"] is int cat && !s.Categories.Any(x => x.Id == cat && x.ProjectId == diary.ProjectId)) errors.Add(("CategoryId", "Unknown category."));
            if ((int?)data["structureNodeId"] is int node && !s.StructureNodes.Any(x => x.Id == node && x.ProjectId == diary.ProjectId)) errors.Add(("StructureNodeId", "Unknown structure node."));
            if ((int?)data["drawingId"] is int drawing && !s.Drawings.Any(x => x.Id == drawing && x.ProjectId == diary.ProjectId)) errors.Add(("DrawingId", "Unknown drawing."));
            if ((int?)data["referencedOtherEntryId"] is int re && !s.Entries.Any(x => x.Id == re && x.DiaryId == diary.Id)) errors.Add(("ReferencedOtherEntryId", "Unknown entry."));
            return errors.Count == 0 ? null : Json.Bad("VALIDATION-FAILED", "The entry is not valid.", errors.ToArray());
        }

        static IEnumerable<string> Values(Store s, Kind k, int sectionId, int projectId, string field, string prefix, bool all)
        {
            var lookups = s.Lookups.GetValueOrDefault(projectId) ?? new Lookups();
            var seed = field switch { "profession" => lookups.Professions, "crew" => lookups.Crews, "unit" => lookups.Units, "owner" => lookups.Owners, _ => lookups.Specifications };
            var values = seed.Concat(s.Entries.Where(e => e.SectionId == sectionId).Select(e => (string)e.Data[field]))
                .Where(x => !string.IsNullOrEmpty(x) && (string.IsNullOrEmpty(prefix) || x.Contains(prefix, StringComparison.OrdinalIgnoreCase))).Distinct().OrderBy(x => x);
            return all ? values : values.Take(20);
        }

        static JArray History(Store s, Kind k, int sectionId, string name) => new(s.Entries.Where(e => e.SectionId == sectionId)
            .Where(e => string.IsNullOrEmpty(name) || ((string)e.Data["name"] ?? "").Contains(name, StringComparison.OrdinalIgnoreCase))
            .Select(e => new JObject(k.History.Select(f => new JProperty(f, e.Data[f])))).GroupBy(j => j.ToString()).Select(g => g.First()));

        public static void Map(WebApplication app, Store s)
        {
            foreach (var k in Kinds) MapKind(app, s, k);
            MapWeather(app, s);
        }

        static void MapKind(WebApplication app, Store s, Kind k)
        {
            string H = D + "/days/{date}/" + k.Path + "/{sec:int}", L = D + "/" + k.Path + "/{sec:int}";

            IResult WithSection(HttpContext c, int p, int d, string date, int sec, Func<SeedUser, DiaryResponseModel, SectionResponseModel, DateTime, IResult> f) =>
                WithDay(c, s, p, d, date, (u, diary, day) => s.Section(diary, sec, k.Type) is SectionResponseModel section ? f(u, diary, section, day) : Json.NotFound());

            EntryRec Entry(SectionResponseModel section, DateTime date, int id) => s.Entries.FirstOrDefault(e => e.Id == id && e.SectionId == section.Id && e.Date == date);

            app.MapGet(H, (HttpContext c, int p, int d, string date, int sec) => WithSection(c, p, d, date, sec, (u, diary, section, day) => Json.Ok(HeaderJson(c, s, k, diary, section, day))));

            app.MapPost(H, async (HttpContext c, int p, int d, string date, int sec) =>
            {
                var body = await Json.Body<HeaderDescriptionRequestModel>(c.Request);
                if (body == null) return Json.Bad("INVALID-REQUEST", "The description is missing.", ("Description", "Missing body."));
                return WithSection(c, p, d, date, sec, (u, diary, section, day) =>
                {
                    if (Locked(s, diary.Id, day) is IResult locked) return locked;
                    var h = s.Header(diary.Id, section.Id, day, u.Id, true);
                    h.Description = body.Description; h.UpdatedAt = DateTime.UtcNow;
                    s.Touch(diary.Id, day);
                    return Json.Empty();
                });
            });

            app.MapPost(H + "/entries", async (HttpContext c, int p, int d, string date, int sec) =>
            {
                var data = Request(await Json.Body<JObject>(c.Request), k.Request);
                if (data == null) return Json.Bad("INVALID-REQUEST", "The entry is missing or not valid JSON for this section.");
                return WithSection(c, p, d, date, sec, (u, diary, section, day) =>
                {
                    if ((Locked(s, diary.Id, day) ?? Validate(s, k, section, diary, data)) is IResult bad) return bad;
                    s.Header(diary.Id, section.Id, day, u.Id, true);
                    var e = new EntryRec { Id = s.NextId(), DiaryId = diary.Id, SectionId = section.Id, Date = day, AuthorId = u.Id, Data = data };
                    s.Entries.Add(e);
                    s.Touch(diary.Id, day);
                    return Json.Ok(new JObject { ["id"] = e.Id });
                });
            });

            app.MapGet(H + "/entries/{id:int}", (HttpContext c, int p, int d, string date, int sec, int id) => WithSection(c, p, d, date, sec, (u, diary, section, day) =>
                Entry(section, day, id) is EntryRec e ? Json.Ok(new JObject { [k.Name + "Entry"] = EntryJson(c, s, k, e) }) : Json.NotFound()));

            app.MapPut(H + "/entries/{id:int}", async (HttpContext c, int p, int d, string date, int sec, int id) =>
            {
                var data = Request(await Json.Body<JObject>(c.Request), k.Request);
                if (data == null) return Json.Bad("INVALID-REQUEST", "The entry is missing or not valid JSON for this section.");
                return WithSection(c, p, d, date, sec, (u, diary, section, day) =>
                {
                    if (Entry(section, day, id) is not EntryRec e) return Json.NotFound();
                    if ((Locked(s, diary.Id, day) ?? Validate(s, k, section, diary, data)) is IResult bad) return bad;
                    if (e.AuthorId != u.Id) return Json.Bad("NOT-AUTHOR", "Only the author may change the entry.");
                    e.Data = data; e.UpdatedAt = DateTime.UtcNow;
                    s.Touch(diary.Id, day);
                    return Json.Empty();
                });
            });

            app.MapDelete(H + "/entries/{id:int}", (HttpContext c, int p, int d, string date, int sec, int id) => WithSection(c, p, d, date, sec, (u, diary, section, day) =>
            {
                if (Entry(section, day, id) is not EntryRec e) return Json.NotFound();
                if (Locked(s, diary.Id, day) is IResult locked) return locked;
                if (e.AuthorId != u.Id) return Json.Bad("NOT-AUTHOR", "Only the author may delete the entry.");
                s.Entries.Remove(e);
                s.EntryAttachments.RemoveAll(a => a.OwnerId == e.Id);
                s.Touch(diary.Id, day);
                return Json.Empty();
            }));

            IResult WithLookupSection(HttpContext c, int p, int d, int sec, Func<DiaryResponseModel, SectionResponseModel, IResult> f) =>
                WithDiary(c, s, p, d, (u, diary) => s.Section(diary, sec, k.Type) is SectionResponseModel section ? f(diary, section) : Json.NotFound());

            if (k.History != null)
                app.MapGet(L + "/history", (HttpContext c, int p, int d, int sec) => WithLookupSection(c, p, d, sec, (diary, section) =>
                    Json.Ok(new JObject { ["items"] = History(s, k, section.Id, c.Request.Query["Name"]) })));

            foreach (var list in k.Lists)
                app.MapGet(L + "/" + list.Route, (HttpContext c, int p, int d, int sec) => WithLookupSection(c, p, d, sec, (diary, section) =>
                    Json.Ok(new JObject { [list.Result] = new JArray(Values(s, k, section.Id, diary.ProjectId, list.Field, c.Request.Query[list.Query], True(c.Request, "c")).ToArray()) })));

            app.MapGet(L + "/lookups", (HttpContext c, int p, int d, int sec) => WithLookupSection(c, p, d, sec, (diary, section) =>
            {
                var j = new JObject();
                if (k.History != null) j["history"] = History(s, k, section.Id, null);
                var list = k.Lists[0];
                j[list.Result] = new JArray(Values(s, k, section.Id, diary.ProjectId, list.Field, null, true).ToArray());
                j["partners"] = new JArray(Partners(s, diary.Id).ToArray());
                return Json.Ok(j);
            }));

            // ConVision (an outside attendance system) is not reachable here: an enabled diary imports no records.
            if (k.Type == 1)
                app.MapPost(H + "/convision-import", (HttpContext c, int p, int d, string date, int sec) => WithSection(c, p, d, date, sec, (u, diary, section, day) =>
                    !diary.ConVision ? Json.Bad("CONVISION-DISABLED", "ConVision is not enabled for this diary.") : Locked(s, diary.Id, day) ?? Json.Ok(new JObject { ["importedRecordsCount"] = 0 })));
        }

        static JObject WeatherEntry(Store s, CreateWeatherEntryRequestModel x, JObject old = null) => new()
        {
            ["id"] = old?["id"] ?? s.NextId(), ["time"] = x.Time, ["type"] = x.Type, ["temperature"] = x.Temperature, ["temperatureFromSensor"] = x.TemperatureFromSensor,
            ["temperatureReadOnly"] = false, ["humidity"] = x.Humidity, ["windSpeed"] = x.WindSpeed, ["windBearing"] = x.WindBearing, ["precipitation"] = x.Precipitation,
            ["createdAt"] = old?["createdAt"] ?? DateTime.UtcNow, ["updatedAt"] = DateTime.UtcNow, ["hoursAfterLegalDeadline"] = null,
        };

        static IResult ValidateWeather(IEnumerable<CreateWeatherEntryRequestModel> entries)
        {
            var list = entries?.ToList() ?? new();
            if (list.Any(e => e == null || e.Time < 0 || e.Time > 23)) return Json.Bad("VALIDATION-FAILED", "The weather is not valid.", ("Time", "The time must be an hour between 0 and 23."));
            if (list.GroupBy(e => e.Time).Any(g => g.Count() > 1)) return Json.Bad("VALIDATION-FAILED", "The weather is not valid.", ("Time", "Each hour may appear once."));
            if (list.Any(e => e.Humidity < 0 || e.Humidity > 100)) return Json.Bad("VALIDATION-FAILED", "The weather is not valid.", ("Humidity", "The humidity must be between 0 and 100."));
            return null;
        }

        static void MapWeather(WebApplication app, Store s)
        {
            const string H = D + "/days/{date}/weather/{sec:int}";

            IResult WithSection(HttpContext c, int p, int d, string date, int sec, Func<SeedUser, DiaryResponseModel, SectionResponseModel, DateTime, IResult> f) =>
                WithDay(c, s, p, d, date, (u, diary, day) => s.Section(diary, sec, 0) is SectionResponseModel section ? f(u, diary, section, day) : Json.NotFound());

            JObject HeaderJson(HttpContext c, DiaryResponseModel diary, SectionResponseModel section, DateTime date)
            {
                var h = s.Header(diary.Id, section.Id, date, 0, false);
                var day = s.Day(diary.Id, date, false);
                var u = User(c);
                var author = h == null ? null : s.User(h.AuthorId);
                var j = new JObject
                {
                    ["sectionId"] = section.Id, ["date"] = date, ["dayId"] = h == null ? null : day?.Id, ["id"] = h?.Id, ["description"] = h?.Description,
                    ["authorId"] = h?.AuthorId ?? 0, ["authorName"] = FullName(author), ["isAuthor"] = h == null || h.AuthorId == u.Id,
                    ["authorPicture"] = h == null ? null : Base(c.Request) + "pictures/users/" + h.AuthorId,
                    ["weatherEntries"] = new JArray(h?.WeatherEntries.OrderBy(x => (int)x["time"]) ?? Enumerable.Empty<JObject>()),
                    ["canChange"] = section.CanMakeData && (day == null || day.Lock == 0), ["updatedAt"] = h?.UpdatedAt, ["createdAt"] = h?.CreatedAt,
                };
                return new JObject { ["weather"] = Typed(j, typeof(WeatherHeaderResponseModel)) };
            }

            app.MapGet(H, (HttpContext c, int p, int d, string date, int sec) => WithSection(c, p, d, date, sec, (u, diary, section, day) => Json.Ok(HeaderJson(c, diary, section, day))));

            app.MapPost(H, async (HttpContext c, int p, int d, string date, int sec) =>
            {
                var body = await Json.Body<PostCreateWeatherRequestModel>(c.Request);
                if (body == null) return Json.Bad("INVALID-REQUEST", "The weather is missing.");
                return WithSection(c, p, d, date, sec, (u, diary, section, day) =>
                {
                    if ((Locked(s, diary.Id, day) ?? ValidateWeather(body.WeatherEntries)) is IResult bad) return bad;
                    var h = s.Header(diary.Id, section.Id, day, u.Id, false);
                    if (h != null && (h.WeatherEntries.Count > 0 || !string.IsNullOrEmpty(h.Description)))
                        return Json.Bad("WEATHER-EXISTS", "The weather of this day already exists; update it instead.");
                    h = s.Header(diary.Id, section.Id, day, u.Id, true);
                    h.AuthorId = u.Id; h.Description = body.Description;
                    h.WeatherEntries = (body.WeatherEntries ?? new CreateWeatherEntryRequestModel[0]).Select(x => WeatherEntry(s, x)).ToList();
                    s.Touch(diary.Id, day);
                    return Json.Ok(new JObject { ["id"] = h.Id });
                });
            });

            app.MapPut(H, async (HttpContext c, int p, int d, string date, int sec) =>
            {
                var body = await Json.Body<PutUpdateWeatherRequestModel>(c.Request);
                if (body == null) return Json.Bad("INVALID-REQUEST", "The weather is missing.");
                return WithSection(c, p, d, date, sec, (u, diary, section, day) =>
                {
                    var h = s.Header(diary.Id, section.Id, day, u.Id, false);
                    if (h == null) return Json.NotFound();
                    if ((Locked(s, diary.Id, day) ?? ValidateWeather(body.WeatherEntries)) is IResult bad) return bad;
                    h.Description = body.Description; h.UpdatedAt = DateTime.UtcNow;
                    h.WeatherEntries = (body.WeatherEntries ?? new UpdateWeatherEntryRequestModel[0])
                        .Select(x => WeatherEntry(s, x, h.WeatherEntries.FirstOrDefault(o => (int)o["id"] == x.Id && x.Id != 0))).ToList();
                    s.Touch(diary.Id, day);
                    return Json.Ok(new JObject { ["id"] = h.Id });
                });
            });

            app.MapDelete(H, (HttpContext c, int p, int d, string date, int sec) => WithSection(c, p, d, date, sec, (u, diary, section, day) =>
            {
                var h = s.Header(diary.Id, section.Id, day, u.Id, false);
                if (h == null) return Json.NotFound();
                if (Locked(s, diary.Id, day) is IResult locked) return locked;
                s.Headers.Remove(h);
                s.Touch(diary.Id, day);
                return Json.Empty();
            }));

            // Import from a weather service: none is reachable here, so the values are derived from the project's position, the day and the hour.
            app.MapPost(H + "/import", (HttpContext c, int p, int d, string date, int sec) => WithSection(c, p, d, date, sec, (u, diary, section, day) =>
            {
                var project = s.Projects.First(x => x.Id == diary.ProjectId);
                if (project.Latitude == null || project.Longitude == null) return Json.Bad("NO-LOCATION", "The project has no location to import weather for.");
                if (Locked(s, diary.Id, day) is IResult locked) return locked;
                var hours = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(section.Settings.FirstOrDefault(x => x.Key == "WeatherHours")?.Value?.ToString() ?? "[]");
                var h = s.Header(diary.Id, section.Id, day, u.Id, true);
                foreach (var hour in hours.Select(int.Parse).Where(x => !h.WeatherEntries.Any(w => (int)w["time"] == x)))
                {
                    var seasonal = 10 - 12 * Math.Cos((day.DayOfYear - 15) / 365.0 * 2 * Math.PI) - Math.Abs(project.Latitude.Value - 45) / 5;
                    h.WeatherEntries.Add(WeatherEntry(s, new CreateWeatherEntryRequestModel
                    {
                        Time = hour, Type = 0, Temperature = Math.Round(seasonal + 4 * Math.Sin((hour - 9) / 24.0 * 2 * Math.PI), 1), TemperatureFromSensor = true,
                        Humidity = 60, WindSpeed = 3, WindBearing = 180, Precipitation = 0,
                    }));
                }
                s.Touch(diary.Id, day);
                return Json.Ok(new JObject { ["id"] = h.Id });
            }));

            app.MapGet(H + "/history", (HttpContext c, int p, int d, string date, int sec) => WithSection(c, p, d, date, sec, (u, diary, section, day) =>
            {
                var last = s.Headers.Where(h => h.SectionId == section.Id && h.Date < day && h.WeatherEntries.Count > 0).OrderByDescending(h => h.Date).FirstOrDefault();
                var items = last?.WeatherEntries.Select(w => { var x = (JObject)w.DeepClone(); x["sectionId"] = section.Id;
                    foreach (var f in new[] { "humidity", "windSpeed", "windBearing", "precipitation" }) x[f] = (double?)x[f] ?? 0;
                    return Typed(x, typeof(WeatherHistoryResponseModel)); });
                return Json.Ok(new JObject { ["items"] = new JArray(items ?? Enumerable.Empty<JObject>()), ["description"] = last?.Description });
            }));
        }
    }
}
