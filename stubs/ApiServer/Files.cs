// Stand-in for the app's REST backend (not to be had): entry attachments, other-entry extras (references, notifications,
// reports), diary documents with attachments, and the daily report PDF built with PDFsharp from the day's stored data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Data;
using JalvaTro.Data.Models.Day.Other;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using static ApiServer.Api;
using static ApiServer.ApiServerHost;

namespace ApiServer
{
    public static class Files
    {
        public static JObject EntryAttachmentJson(FileRec a) => new()
        {
            ["sectionId"] = a.SectionId, ["entryId"] = a.OwnerId, ["id"] = a.Id, ["name"] = a.Name, ["size"] = a.Data.LongLength,
            ["isImage"] = a.ContentType.StartsWith("image/"), ["previewAvailable"] = a.ContentType.StartsWith("image/"), ["contentType"] = a.ContentType,
        };

        static JObject DocumentAttachmentJson(FileRec a) => new()
        {
            ["diaryDocumentId"] = a.OwnerId, ["id"] = a.Id, ["name"] = a.Name, ["size"] = a.Data.LongLength,
            ["isImage"] = a.ContentType.StartsWith("image/"), ["previewAvailable"] = a.ContentType.StartsWith("image/"), ["contentType"] = a.ContentType,
        };

        /// <summary>Reads the first file part of a multipart body, whatever its field name.</summary>
        static async Task<(FileRec File, IResult Error)> Upload(HttpRequest r)
        {
            if (!r.HasFormContentType) return (null, Json.Bad("NO-FILE", "A multipart body with a file is required.", ("file", "Missing file.")));
            var form = await r.ReadFormAsync();
            var file = form.Files.FirstOrDefault();
            if (file == null || file.Length == 0) return (null, Json.Bad("NO-FILE", "A multipart body with a file is required.", ("file", "Missing file.")));
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            var name = Path.GetFileName(file.FileName ?? file.Name);
            var type = string.IsNullOrEmpty(file.ContentType) || file.ContentType == "application/octet-stream" ? MimeType(name) : file.ContentType;
            return (new FileRec { Name = name, ContentType = type, Data = ms.ToArray() }, null);
        }

        static string MimeType(string name) => Path.GetExtension(name ?? "").ToLowerInvariant() switch
        {
            ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".gif" => "image/gif", ".bmp" => "image/bmp", ".pdf" => "application/pdf",
            ".mp4" => "video/mp4", ".txt" => "text/plain", _ => "application/octet-stream",
        };

        static IResult BlackListed(Store s, DiaryResponseModel diary, FileRec f)
        {
            var list = s.Projects.First(p => p.Id == diary.ProjectId).FileTypesBlackList ?? new List<string>();
            var ext = Path.GetExtension(f.Name ?? "").TrimStart('.');
            return list.Any(x => string.Equals(x.TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase))
                ? Json.Bad("FILE-TYPE-FORBIDDEN", $"Files of type {ext} are not allowed in this project.", ("file", "Forbidden file type.")) : null;
        }

        static IResult Pdf(Store s, FileRec f) => f.Data.Length >= 4 && f.Data[0] == '%' && f.Data[1] == 'P' && f.Data[2] == 'D' && f.Data[3] == 'F'
            ? null : Json.Bad("NOT-PDF", "The file is not a PDF.", ("file", "Not a PDF."));

        static IResult Download(HttpContext c, Store s, string key, byte[] data, string type, string name)
        {
            var token = c.Request.Query["Token"].ToString();
            if (!s.DownloadTokens.TryGetValue(token, out var t) || t.Key != key) return Json.Bad("INVALID-TOKEN", "The download token is missing or does not match.", ("Token", "Invalid token."));
            return Results.File(data, type, name);
        }

        static IResult Preview(FileRec a) => a.ContentType.StartsWith("image/") ? Results.File(a.Data, a.ContentType) : Results.File(Png, "image/png");

        public static void Map(WebApplication app, Store s)
        {
            MapEntryAttachments(app, s);
            MapOtherExtras(app, s);
            MapDocuments(app, s);
            MapDailyReport(app, s);
        }

        static void MapEntryAttachments(WebApplication app, Store s)
        {
            const string A = D + "/sections/{sec:int}/entries/{e:int}/attachments";
            IResult WithEntry(HttpContext c, int p, int d, int sec, int e, Func<SeedUser, DiaryResponseModel, EntryRec, IResult> f) => WithDiary(c, s, p, d, (u, diary) =>
                s.Entries.FirstOrDefault(x => x.Id == e && x.SectionId == sec && x.DiaryId == diary.Id) is EntryRec entry ? f(u, diary, entry) : Json.NotFound());
            IResult WithFile(HttpContext c, int p, int d, int sec, int e, int id, Func<SeedUser, DiaryResponseModel, EntryRec, FileRec, IResult> f) => WithEntry(c, p, d, sec, e, (u, diary, entry) =>
                s.EntryAttachments.FirstOrDefault(a => a.Id == id && a.OwnerId == entry.Id) is FileRec file ? f(u, diary, entry, file) : Json.NotFound());

            app.MapPost(A, async (HttpContext c, int p, int d, int sec, int e) =>
            {
                var (file, error) = await Upload(c.Request);
                return error ?? WithEntry(c, p, d, sec, e, (u, diary, entry) =>
                {
                    if ((BlackListed(s, diary, file) ?? Locked(s, diary.Id, entry.Date)) is IResult bad) return bad;
                    file.Id = s.NextId(); file.OwnerId = entry.Id; file.SectionId = sec;
                    s.EntryAttachments.Add(file);
                    entry.UpdatedAt = DateTime.UtcNow;
                    return Json.Ok(new JObject { ["id"] = file.Id });
                });
            });
            app.MapGet(A + "/{id:int}/token", (HttpContext c, int p, int d, int sec, int e, int id) => WithFile(c, p, d, sec, e, id, (u, diary, entry, f) =>
                Json.Ok(new JObject { ["token"] = s.NewToken(u.Id, "entry-attachment/" + f.Id) })));
            app.MapGet(A + "/{id:int}", (HttpContext c, int p, int d, int sec, int e, int id) => WithFile(c, p, d, sec, e, id, (u, diary, entry, f) =>
                Download(c, s, "entry-attachment/" + f.Id, f.Data, f.ContentType, f.Name)));
            app.MapGet(A + "/{id:int}/preview", (HttpContext c, int p, int d, int sec, int e, int id) => WithFile(c, p, d, sec, e, id, (u, diary, entry, f) => Preview(f)));
            app.MapDelete(A + "/{id:int}", (HttpContext c, int p, int d, int sec, int e, int id) => WithFile(c, p, d, sec, e, id, (u, diary, entry, f) =>
            {
                if (Locked(s, diary.Id, entry.Date) is IResult locked) return locked;
                s.EntryAttachments.Remove(f);
                return Json.Empty();
            }));
        }

        static void MapOtherExtras(WebApplication app, Store s)
        {
            const string E = D + "/days/{date}/others/{sec:int}/entries/{id:int}";
            var kind = Sections.Kinds.First(k => k.Type == 5);
            IResult WithEntry(HttpContext c, int p, int d, string date, int sec, int id, Func<SeedUser, DiaryResponseModel, EntryRec, IResult> f) => WithDay(c, s, p, d, date, (u, diary, day) =>
                s.Section(diary, sec, 5) != null && s.Entries.FirstOrDefault(x => x.Id == id && x.SectionId == sec && x.Date == day) is EntryRec entry ? f(u, diary, entry) : Json.NotFound());

            app.MapGet(E + "/references", (HttpContext c, int p, int d, string date, int sec, int id) => WithEntry(c, p, d, date, sec, id, (u, diary, entry) =>
            {
                // The thread: the entry it answers, then the entries that answer it.
                var items = s.Entries.Where(x => x.Id == (int?)entry.Data["referencedOtherEntryId"]).Concat(s.Entries.Where(x => (int?)x.Data["referencedOtherEntryId"] == entry.Id));
                return Json.Ok(new JObject { ["items"] = new JArray(items.Select(x => Sections.EntryJson(c, s, kind, x))) });
            }));
            app.MapGet(E + "/notifications", (HttpContext c, int p, int d, string date, int sec, int id) => WithEntry(c, p, d, date, sec, id, (u, diary, entry) =>
                Json.Ok(new JObject { ["items"] = Json.From(s.Notifications.Where(x => x.OtherEntryId == entry.Id).ToList()) })));
            app.MapPost(E + "/notification-send", async (HttpContext c, int p, int d, string date, int sec, int id) =>
            {
                var body = await Json.Body<SendOtherEntryNotificationRequestModel>(c.Request);
                if (body?.AuthorizedPersonIds == null || body.AuthorizedPersonIds.Length == 0)
                    return Json.Bad("NO-RECIPIENTS", "At least one authorized person is required.", ("AuthorizedPersonIds", "No recipients."));
                return WithEntry(c, p, d, date, sec, id, (u, diary, entry) =>
                {
                    var persons = body.AuthorizedPersonIds.Select(pid => s.Persons.FirstOrDefault(x => x.Id == pid && x.DiaryId == diary.Id)).ToList();
                    if (persons.Any(x => x == null)) return Json.Bad("UNKNOWN-PERSON", "An authorized person is not of this diary.", ("AuthorizedPersonIds", "Unknown person."));
                    var last = 0;
                    foreach (var person in persons)
                        s.Notifications.Add(new NotificationRec { Id = last = s.NextId(), OtherEntryId = entry.Id, AuthorizedPersonId = person.Id,
                            RecipientName = person.ProjectMemberName, RecipientEmail = person.ProjectMemberEmail, CreatedAt = DateTime.UtcNow });
                    return Json.Ok(new JObject { ["id"] = last });
                });
            });

            string Key(EntryRec e) => "other-report/" + e.Id;
            app.MapGet(E + "/other-entry-report/generate", (HttpContext c, int p, int d, string date, int sec, int id) => WithEntry(c, p, d, date, sec, id, (u, diary, entry) =>
            {
                s.Reports[Key(entry)] = OtherEntryPdf(s, diary, entry, True(c.Request, "forSigning"));
                return Json.Empty();
            }));
            app.MapGet(E + "/other-entry-report/token", (HttpContext c, int p, int d, string date, int sec, int id) => WithEntry(c, p, d, date, sec, id, (u, diary, entry) =>
                Json.Ok(new JObject { ["token"] = s.NewToken(u.Id, Key(entry)) })));
            app.MapGet(E + "/other-entry-report", (HttpContext c, int p, int d, string date, int sec, int id) => WithEntry(c, p, d, date, sec, id, (u, diary, entry) =>
                Download(c, s, Key(entry), s.Reports.GetValueOrDefault(Key(entry)) ?? OtherEntryPdf(s, diary, entry, false), "application/pdf", $"entry-{entry.Id}.pdf")));
            foreach (var authorized in new[] { false, true })
                app.MapPost(E + (authorized ? "/authorized-other-entry-report" : "/other-entry-report"), async (HttpContext c, int p, int d, string date, int sec, int id) =>
                {
                    var (file, error) = await Upload(c.Request);
                    return error ?? Pdf(s, file) ?? WithEntry(c, p, d, date, sec, id, (u, diary, entry) =>
                    {
                        s.Reports[Key(entry)] = file.Data;
                        entry.Signatures.Add(new JObject { ["name"] = $"{u.GivenName} {u.FamilyName}", ["signedAt"] = DateTime.UtcNow });
                        if (authorized) entry.LockedByAuthorizedConvertedReport = true;
                        entry.UpdatedAt = DateTime.UtcNow;
                        return Json.Empty();
                    });
                });
        }

        static readonly string[] DocumentTypeNames = { null, "Basic document", "Project documentation", "Test and measurement", "Other" };
        static readonly string[] DocumentFormNames = { "Undefined", "List", "Digital" };

        static JObject DocumentJson(Store s, DiaryDocumentResponseModel x)
        {
            var j = (JObject)Json.From(x);
            j["attachments"] = new JArray(s.DocumentAttachments.Where(a => a.OwnerId == x.Id).Select(DocumentAttachmentJson));
            return j;
        }

        static string DateText(DateTime? d) => d?.ToString("yyyy-MM-ddTHH:mm:ss");

        static IResult ValidateDocument(int type, int form, string subject)
        {
            var errors = new List<(string, string)>();
            if (type < 1 || type > 4) errors.Add(("Type", "Unknown document type."));
            if (form < 0 || form > 2) errors.Add(("DocumentForm", "Unknown document form."));
            if (string.IsNullOrWhiteSpace(subject)) errors.Add(("Subject", "The Subject field is required."));
            return errors.Count == 0 ? null : Json.Bad("VALIDATION-FAILED", "The document is not valid.", errors.ToArray());
        }

        static void MapDocuments(WebApplication app, Store s)
        {
            const string DOC = D + "/documents";
            IResult WithDocument(HttpContext c, int p, int d, int id, Func<SeedUser, DiaryResponseModel, DiaryDocumentResponseModel, IResult> f) => WithDiary(c, s, p, d, (u, diary) =>
                s.Documents.FirstOrDefault(x => x.Id == id && x.DiaryId == diary.Id) is DiaryDocumentResponseModel doc ? f(u, diary, doc) : Json.NotFound());
            IResult WithFile(HttpContext c, int p, int d, int doc, int id, Func<SeedUser, FileRec, IResult> f) => WithDocument(c, p, d, doc, (u, diary, document) =>
                s.DocumentAttachments.FirstOrDefault(a => a.Id == id && a.OwnerId == document.Id) is FileRec file ? f(u, file) : Json.NotFound());

            app.MapGet(DOC, (HttpContext c, int p, int d) => WithDiary(c, s, p, d, (u, diary) =>
            {
                var filter = c.Request.Query["DocumentType"].ToString();
                int? type = filter == "" ? null : Enum.TryParse<GalroVan.Data.Models.DocumentType>(filter, true, out var t) ? (int)t : -1;
                var items = s.Documents.Where(x => x.DiaryId == diary.Id && (type == null || x.Type == type)).OrderBy(x => x.Type).ThenBy(x => x.ItemNumber).Select(x => DocumentJson(s, x)).ToList();
                return Json.Ok(new JObject { ["canCreate"] = !s.DocumentsReadOnlyDiaries.Contains(diary.Id), ["totalCount"] = items.Count, ["items"] = new JArray(items) });
            }));
            app.MapGet(DOC + "/lookups", (HttpContext c, int p, int d) => WithDiary(c, s, p, d, (u, diary) => Json.Ok(new JObject
            {
                ["projectId"] = diary.ProjectId, ["diaryId"] = diary.Id,
                ["documentTypes"] = new JArray(Enumerable.Range(1, 4).Select(i => new JObject { ["value"] = i, ["text"] = DocumentTypeNames[i] })),
                ["documentForms"] = new JArray(Enumerable.Range(0, 3).Select(i => new JObject { ["value"] = i, ["text"] = DocumentFormNames[i] })),
                ["partners"] = new JArray(Partners(s, diary.Id).ToArray()),
            })));
            app.MapPost(DOC, async (HttpContext c, int p, int d) =>
            {
                var b = await Json.Body<CreateDiaryDocumentRequestModel>(c.Request);
                if (b == null) return Json.Bad("INVALID-REQUEST", "The document is missing.");
                return ValidateDocument(b.Type, b.DocumentForm, b.Subject) ?? WithDiary(c, s, p, d, (u, diary) =>
                {
                    var doc = new DiaryDocumentResponseModel
                    {
                        DiaryId = diary.Id, Id = s.NextId(), Type = b.Type, ItemNumber = s.Documents.Where(x => x.DiaryId == diary.Id && x.Type == b.Type).Select(x => x.ItemNumber).DefaultIfEmpty().Max() + 1,
                        ReferenceNumber = b.ReferenceNumber, IssueDate = DateText(b.IssueDate), Subject = b.Subject, DocumentForm = b.DocumentForm, IssuedBy = b.IssuedBy,
                        DeliveryDate = DateText(b.DeliveryDate), FulfillmentDate = DateText(b.FulfillmentDate), StorageLocation = b.StorageLocation, Note = b.Note,
                        Location = b.Location, Company = b.Company, Result = b.Result, AuthorId = u.Id, AuthorName = $"{u.GivenName} {u.FamilyName}", AuthorEmail = u.Email,
                        AuthorPicture = Base(c.Request) + "pictures/users/" + u.Id,
                    };
                    s.Documents.Add(doc);
                    return Json.Ok(new JObject { ["id"] = doc.Id });
                });
            });
            app.MapPut(DOC + "/{id:int}", async (HttpContext c, int p, int d, int id) =>
            {
                var b = await Json.Body<UpdateDiaryDocumentRequestModel>(c.Request);
                if (b == null) return Json.Bad("INVALID-REQUEST", "The document is missing.");
                return WithDocument(c, p, d, id, (u, diary, doc) =>
                {
                    if (ValidateDocument(doc.Type, b.DocumentForm, b.Subject) is IResult bad) return bad;
                    doc.ReferenceNumber = b.ReferenceNumber; doc.IssueDate = DateText(b.IssueDate); doc.Subject = b.Subject; doc.DocumentForm = b.DocumentForm;
                    doc.IssuedBy = b.IssuedBy; doc.DeliveryDate = DateText(b.DeliveryDate); doc.FulfillmentDate = DateText(b.FulfillmentDate);
                    doc.StorageLocation = b.StorageLocation; doc.Note = b.Note; doc.Location = b.Location; doc.Company = b.Company; doc.Result = b.Result;
                    return Json.Ok(new JObject { ["id"] = doc.Id });
                });
            });
            app.MapDelete(DOC + "/{id:int}", (HttpContext c, int p, int d, int id) => WithDocument(c, p, d, id, (u, diary, doc) =>
            {
                s.Documents.Remove(doc);
                s.DocumentAttachments.RemoveAll(a => a.OwnerId == doc.Id);
                return Json.Empty();
            }));
            app.MapPost(DOC + "/{doc:int}/attachments", async (HttpContext c, int p, int d, int doc) =>
            {
                var (file, error) = await Upload(c.Request);
                return error ?? WithDocument(c, p, d, doc, (u, diary, document) =>
                {
                    if (BlackListed(s, diary, file) is IResult bad) return bad;
                    file.Id = s.NextId(); file.OwnerId = document.Id;
                    s.DocumentAttachments.Add(file);
                    return Json.Ok(new JObject { ["id"] = file.Id });
                });
            });
            app.MapGet(DOC + "/{doc:int}/attachments/{id:int}/token", (HttpContext c, int p, int d, int doc, int id) => WithFile(c, p, d, doc, id, (u, f) =>
                Json.Ok(new JObject { ["token"] = s.NewToken(u.Id, "document-attachment/" + f.Id) })));
            app.MapGet(DOC + "/{doc:int}/attachments/{id:int}", (HttpContext c, int p, int d, int doc, int id) => WithFile(c, p, d, doc, id, (u, f) =>
                Download(c, s, "document-attachment/" + f.Id, f.Data, f.ContentType, f.Name)));
            app.MapGet(DOC + "/{doc:int}/attachments/{id:int}/preview", (HttpContext c, int p, int d, int doc, int id) => WithFile(c, p, d, doc, id, (u, f) => Preview(f)));
            app.MapDelete(DOC + "/{doc:int}/attachments/{id:int}", (HttpContext c, int p, int d, int doc, int id) => WithFile(c, p, d, doc, id, (u, f) =>
            {
                s.DocumentAttachments.Remove(f);
                return Json.Empty();
            }));
        }

        static void MapDailyReport(WebApplication app, Store s)
        {
            const string R = D + "/days/{date}/daily-report";
            string Key(DiaryResponseModel diary, DateTime day) => $"daily-report/{diary.Id}/{day:yyyy-MM-dd}";

            app.MapGet(R + "/generate", (HttpContext c, int p, int d, string date) => WithDay(c, s, p, d, date, (u, diary, day) =>
            {
                s.Reports[Key(diary, day)] = DailyReportPdf(s, diary, day, True(c.Request, "forSigning"));
                return Json.Empty();
            }));
            app.MapGet(R + "/token", (HttpContext c, int p, int d, string date) => WithDay(c, s, p, d, date, (u, diary, day) =>
                Json.Ok(new JObject { ["token"] = s.NewToken(u.Id, Key(diary, day)) })));
            app.MapGet(R, (HttpContext c, int p, int d, string date) => WithDay(c, s, p, d, date, (u, diary, day) =>
                Download(c, s, Key(diary, day), s.Reports.GetValueOrDefault(Key(diary, day)) ?? DailyReportPdf(s, diary, day, false), "application/pdf", $"daily-report-{day:yyyy-MM-dd}.pdf")));
            app.MapPost(R, async (HttpContext c, int p, int d, string date) =>
            {
                var (file, error) = await Upload(c.Request);
                return error ?? Pdf(s, file) ?? WithDay(c, s, p, d, date, (u, diary, day) =>
                {
                    s.Reports[Key(diary, day)] = file.Data;
                    var rec = s.Day(diary.Id, day, true);
                    rec.Signatures.Add(new JObject { ["name"] = $"{u.GivenName} {u.FamilyName}", ["signedAt"] = DateTime.UtcNow });
                    rec.UpdatedAt = DateTime.UtcNow;
                    return Json.Empty();
                });
            });
        }

        // ---- PDF (PDFsharp; the fonts come from the PDFsharp package itself, so no system fonts are needed) ----

        sealed class PackageFonts : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new(bold ? "SegoeWP-Bold" : "SegoeWP");
            public byte[] GetFont(string faceName) => faceName == "SegoeWP-Bold" ? PdfSharp.WPFonts.FontDataHelper.SegoeWPBold : PdfSharp.WPFonts.FontDataHelper.SegoeWP;
        }

        static readonly object PdfSync = new();
        static bool fontsSet;

        static byte[] BuildPdf(string title, IEnumerable<(string Text, bool Bold)> lines, bool forSigning)
        {
            lock (PdfSync)
            {
                if (!fontsSet)
                {
                    // The resolver is process-wide: when another part of the process has set one, ours only backs it up.
                    try
                    {
                        if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new PackageFonts();
                        else GlobalFontSettings.FallbackFontResolver ??= new PackageFonts();
                    }
                    catch (InvalidOperationException) { }
                    fontsSet = true;
                }
                var doc = new PdfDocument();
                doc.Info.Title = title;
                XFont regular = new("Segoe WP", 10), bold = new("Segoe WP", 12, XFontStyleEx.Bold);
                PdfPage page = null;
                XGraphics gfx = null;
                double y = 0;
                void NewPage() { gfx?.Dispose(); page = doc.AddPage(); gfx = XGraphics.FromPdfPage(page); y = 50; }
                NewPage();
                gfx.DrawString(title, new XFont("Segoe WP", 16, XFontStyleEx.Bold), XBrushes.Black, 50, y); y += 30;
                foreach (var (text, isBold) in lines)
                {
                    if (y > page.Height.Point - 140) NewPage();
                    gfx.DrawString(text.Length > 110 ? text.Substring(0, 107) + "..." : text, isBold ? bold : regular, XBrushes.Black, 50, y);
                    y += isBold ? 20 : 15;
                }
                if (forSigning)
                {
                    // An empty signature field on the last page, for the app's signer to fill.
                    var rect = new XRect(50, page.Height.Point - 120, 220, 60);
                    gfx.DrawRectangle(XPens.Gray, rect);
                    gfx.DrawString("Signature", regular, XBrushes.Gray, rect.X, rect.Y - 5);
                    var field = new PdfDictionary(doc);
                    field.Elements["/Type"] = new PdfName("/Annot");
                    field.Elements["/Subtype"] = new PdfName("/Widget");
                    field.Elements["/FT"] = new PdfName("/Sig");
                    field.Elements["/T"] = new PdfString("Signature1");
                    field.Elements["/F"] = new PdfInteger(4);
                    field.Elements["/Rect"] = new PdfArray(doc, new PdfReal(rect.X), new PdfReal(page.Height.Point - rect.Bottom), new PdfReal(rect.Right), new PdfReal(page.Height.Point - rect.Y));
                    field.Elements["/P"] = page.Reference;
                    doc.Internals.AddObject(field);
                    var annots = page.Elements.GetArray("/Annots");
                    if (annots == null) page.Elements["/Annots"] = annots = new PdfArray(doc);
                    annots.Elements.Add(field.Reference);
                    var form = new PdfDictionary(doc);
                    form.Elements["/Fields"] = new PdfArray(doc, field.Reference);
                    doc.Internals.AddObject(form);
                    doc.Internals.Catalog.Elements["/AcroForm"] = form.Reference;
                }
                gfx.Dispose();
                using var ms = new MemoryStream();
                doc.Save(ms, false);
                return ms.ToArray();
            }
        }

        static string Values(JObject data) => string.Join(", ", data.Properties()
            .Where(x => x.Value.Type is JTokenType.String or JTokenType.Integer or JTokenType.Float && !x.Name.EndsWith("Id") && x.Name is not ("id" or "time"))
            .Select(x => $"{x.Name}: {x.Value}"));

        public static byte[] DailyReportPdf(Store s, DiaryResponseModel diary, DateTime date, bool forSigning)
        {
            var project = s.Projects.First(p => p.Id == diary.ProjectId);
            var day = s.Day(diary.Id, date, false);
            var lines = new List<(string, bool)> { ($"{project.Name} - {diary.Name}", true), ($"Date: {date:yyyy-MM-dd}{(day?.NonWorkingDay == true ? " (non-working day)" : "")}", false) };
            if (!string.IsNullOrEmpty(day?.PublicNote)) lines.Add(("Note: " + day.PublicNote, false));
            foreach (var section in s.Sections.Where(x => x.DiaryId == diary.Id).OrderBy(x => x.Order))
            {
                lines.Add((section.Name, true));
                var h = s.Header(diary.Id, section.Id, date, 0, false);
                if (!string.IsNullOrEmpty(h?.Description)) lines.Add((h.Description, false));
                foreach (var w in h?.WeatherEntries.OrderBy(x => (int)x["time"]) ?? Enumerable.Empty<JObject>())
                    lines.Add(($"{(int)w["time"]:00}:00  {Values(w)}", false));
                foreach (var e in s.Entries.Where(x => x.SectionId == section.Id && x.Date == date).OrderBy(x => x.Id))
                    lines.Add(($"- {Values(e.Data)}  ({s.User(e.AuthorId)?.Name})", false));
                if (!s.SectionHasData(section.Id, date)) lines.Add(("(no entries)", false));
            }
            foreach (var sig in day?.Signatures ?? new List<JObject>()) lines.Add(($"Signed by {sig["name"]} at {sig["signedAt"]}", false));
            return BuildPdf($"Daily report {date:yyyy-MM-dd}", lines, forSigning);
        }

        static byte[] OtherEntryPdf(Store s, DiaryResponseModel diary, EntryRec e, bool forSigning)
        {
            var lines = new List<(string, bool)> { (diary.Name, true), ($"Date: {e.Date:yyyy-MM-dd}", false), ($"Author: {s.User(e.AuthorId)?.Name}", false) };
            lines.AddRange(e.Data.Properties().Where(x => x.Value.Type is JTokenType.String or JTokenType.Integer or JTokenType.Float).Select(x => ($"{x.Name}: {x.Value}", false)));
            return BuildPdf($"Entry {e.Id}", lines, forSigning);
        }
    }
}
