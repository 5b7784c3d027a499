using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalroVan.Core.Services;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data.Models;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Data;
using MvvmCross;
using Xunit;

namespace JalvaTro.Tests
{
    /// <summary>
    /// The app's own API services (resolved as the app registers them) and MyRestClient against the server stand-in:
    /// labour entries of the Labour section (101) of diary 10 in project 1, attachments, documents, the daily report.
    /// </summary>
    [Collection("app")]
    public class ApiServiceTests
    {
        readonly AppFixture app;

        public ApiServiceTests(AppFixture app) { this.app = app; }

        static T Get<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

        static DateTime Day(int daysAgo) => DateTime.UtcNow.Date.AddDays(-daysAgo);

        /// <summary>Signed in, with the user's database opened the way the app opens it (Home's SelectProjectCommand).</summary>
        async Task<Diary> MainBuilding()
        {
            await (await app.SignedInHome()).SelectProjectCommand.ExecuteAsync();
            await app.Home();
            return await Get<IDiaryService>().GetDiaryAsync(1, 10, RequiredDataSource.Server);
        }

        async Task<Section> Labour()
        {
            var diary = await MainBuilding();
            var section = (await Get<ISectionService>().GetSectionsListAsync(diary, RequiredDataSource.Server)).Single(s => s.Id == 101);
            Assert.Equal(10, section.Diary.Id);
            return section;
        }

        [Fact]
        public async Task ALabourEntryIsCreatedReadUpdatedAndDeletedAndThenNotFound()
        {
            await app.OnUiThread();
            var section = await Labour();
            var api = Get<ILabourApiService>();
            var date = Day(3);

            var id = await api.PostCreateEntryAsync(section, date, new LabourEntry { Name = "Tomas Cerny", Profession = "Carpenter", Contractor = "BuildCo s.r.o.", Quantity = 3, Hours = 7.5 });
            var read = await api.GetEntryAsync(new LabourEntry { Id = id }, section, date);
            Assert.Equal(("Tomas Cerny", "Carpenter", 3d, 7.5d), (read.Name, read.Profession, read.Quantity.Value, read.Hours.Value));
            Assert.Contains((await api.GetLaboursAsync(section, date)).LabourEntries, e => e.Id == id);

            read.Hours = 4;
            await api.PutUpdateEntryAsync(section, date, read);
            Assert.Equal(4d, (await api.GetEntryAsync(read, section, date)).Hours);

            await api.DeleteEntryAsync(section, date, read);
            await Assert.ThrowsAsync<NotFoundException>(() => api.GetEntryAsync(read, section, date));
        }

        [Fact]
        public async Task AnInvalidEntryIsRefusedWithTheServersCodeAndMessage()
        {
            await app.OnUiThread();
            var section = await Labour();
            var e = await Assert.ThrowsAsync<InvalidRequestException>(() =>
                Get<ILabourApiService>().PostCreateEntryAsync(section, Day(3), new LabourEntry { Name = "Tomas Cerny", Hours = 30 }));
            Assert.Equal(("VALIDATION-FAILED", "The entry is not valid."), (e.Error.Code, e.Error.Message));
            Assert.Contains(e.Error.Errors, x => x.Key == "Hours" && x.Value == "The hours must be between 0 and 24.");
        }

        [Fact]
        public async Task ATokenTheServerNoLongerAcceptsIsRenewedByOneSignInAndTheCallRetried()
        {
            await app.OnUiThread();
            var section = await Labour();
            var old = await Get<IAuthenticationService>().GetToken();
            var user = app.Server.Store.Users.Single(u => u.Token == old);
            app.Server.Store.RenewToken(user.Id);

            var header = await Get<ILabourApiService>().GetLaboursAsync(section, Day(1));

            Assert.Equal("Shift A", header.Description);
            Assert.Equal(user.Token, await Get<IAuthenticationService>().GetToken());
            Assert.NotEqual(old, user.Token);
        }

        [Fact]
        public async Task AnAttachmentUploadedToAnEntryIsReadBack()
        {
            await app.OnUiThread();
            var section = await Labour();
            var labour = Get<ILabourApiService>();
            var date = Day(3);
            var entry = new LabourEntry { Id = await labour.PostCreateEntryAsync(section, date, new LabourEntry { Name = "Attachment holder" }) };
            try
            {
                var data = Encoding.UTF8.GetBytes("delivery note 42");
                var files = Get<IEntryAttachmentApiService>();
                var id = await files.PostAttachmentAsync(new EntryAttachment { Section = section, EntryId = entry.Id, Name = "note.txt", Data = data });

                Assert.Equal(data, await files.GetAttachmentDataAsync(new EntryAttachment { Section = section, EntryId = entry.Id, Id = id }));

                // A file of a type the project forbids comes back through the upload path as the server's refusal.
                var refused = await Assert.ThrowsAsync<InvalidRequestException>(() =>
                    files.PostAttachmentAsync(new EntryAttachment { Section = section, EntryId = entry.Id, Name = "setup.exe", Data = data }));
                Assert.Equal(("FILE-TYPE-FORBIDDEN", "Files of type exe are not allowed in this project."), (refused.Error.Code, refused.Error.Message));
            }
            finally
            {
                await labour.DeleteEntryAsync(section, date, entry);
            }
        }

        [Fact]
        public async Task ADiaryDocumentIsCreatedWithAnAttachmentAndListed()
        {
            await app.OnUiThread();
            var diary = await MainBuilding();
            var api = Get<IDiaryDocumentApiService>();
            var document = new DiaryDocument { Diary = diary, Type = DocumentType.BasicDocument, DocumentForm = DocumentForm.Undefined, Subject = "Crane inspection " + Guid.NewGuid() };
            document.Id = await api.CreateDiaryDocument(document);
            try
            {
                var data = Encoding.UTF8.GetBytes("inspection protocol");
                var attachmentId = await api.PostAttachmentAsync(new DiaryDocumentAttachment { DiaryDocument = document, Name = "protocol.txt", Data = data });

                var listed = (await api.GetDiaryDocumentsAsync(diary, null, CancellationToken.None)).Items.Single(d => d.Id == document.Id);
                Assert.Equal(document.Subject, listed.Subject);
                var attachment = Assert.Single(listed.Attachments);
                Assert.Equal((attachmentId, "protocol.txt"), (attachment.Id, attachment.Name));
                Assert.Equal(data, await api.DownloadDiaryDocumentAsync(diary, attachment, CancellationToken.None));
            }
            finally
            {
                await api.DeleteDiaryDocument(document);
            }
        }

        [Fact]
        public async Task TheDailyReportIsGeneratedFetchedByTokenAndReadAsPdf()
        {
            await app.OnUiThread();
            var diary = await MainBuilding();
            using var report = await Get<IDiaryService>().DownloadDiaryDayAsync(diary, Day(1));
            var head = new byte[4];
            Assert.Equal(4, report.Read(head, 0, 4));
            Assert.Equal("%PDF", Encoding.ASCII.GetString(head));
        }
    }
}
