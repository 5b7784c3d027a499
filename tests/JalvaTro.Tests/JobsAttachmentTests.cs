using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using ApiServer;
using MvvmCross.Commands;
using Android.App;
using AndroidX.ViewPager.Widget;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using JalvaTro.Droid.Fragments;
using Xamarin.Essentials;
using Xunit;
using Xunit.Abstractions;

namespace JalvaTro.Tests
{
    [Collection("app")]
    public class JobsAttachmentTests
    {
        static readonly DateTime Day = DateTime.UtcNow.Date.AddDays(-20);
        readonly AppFixture app;
        readonly ITestOutputHelper output;

        public JobsAttachmentTests(AppFixture app, ITestOutputHelper output) { this.app = app; this.output = output; }

        [Fact]
        public async Task AFileIsAttachedToAWorkEntryShownAndDeleted()
        {
            var work = await JobSteps.Section<WorkDailyLogViewModel>(app, 11, Day, 4);
            var path = Path.Combine(Path.GetTempPath(), "j2b-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, "site photo notes");
            FilePicker.PickedFilePath = path;
            try
            {
                _ = work.BaseActionCommand.ExecuteAsync();
                await AppFixture.WaitUntil(() => app.Shown<WorkDetailViewModel>() != null);
                var detail = app.Shown<WorkDetailViewModel>();
                detail.WorkDetailDescription = "Formwork with attachment";
                await detail.PickFileAttachmentCommand.ExecuteAsync();
                Assert.Single(detail.AttachmentsPreview);
                await ((IMvxAsyncCommand)detail.ButtonOKClick).ExecuteAsync();
                await AppFixture.WaitUntil(() => app.Shown<WorkDetailViewModel>() == null);
                FileRec onServer;
                lock (app.Server.Store.Sync) onServer = app.Server.Store.EntryAttachments.Single(a => a.Name == Path.GetFileName(path));
                Assert.Equal("site photo notes", Encoding.UTF8.GetString(onServer.Data));

                // Shown: read again from the server, fetched with a download token and handed to the viewer.
                await work.ForceRefreshCommand.ExecuteAsync();
                var item = work.MappedEntryList.Single(x => x.Id == onServer.OwnerId);
                var attachment = item.Attachments.Single();
                Assert.True(attachment.Data == null || attachment.Data.Length == 0);
                var started = Instrumentation.Instance.StartedIntents.Count;
                Assert.True(await work.ShowAttachment(attachment));
                var intent = Instrumentation.Instance.StartedIntents.Skip(started).Single();
                Assert.Equal(Intent.ActionView, intent.Action);
                Assert.EndsWith(Path.GetFileName(path), intent.Data.ToString());
                Assert.Equal("site photo notes", File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), attachment.Name)));

                // Deleted: marked in the entry's detail screen, removed on the server when the entry is saved.
                _ = work.ItemClickedCommand.ExecuteAsync(item);
                await AppFixture.WaitUntil(() => app.Shown<WorkDetailViewModel>() != null);
                detail = app.Shown<WorkDetailViewModel>();
                await detail.AttachmentsPreviewsViewModel.DeleteAttachmentCommand.ExecuteAsync(detail.AttachmentsPreview.Single());
                await ((IMvxAsyncCommand)detail.ButtonOKClick).ExecuteAsync();
                await AppFixture.WaitUntil(() => app.Shown<WorkDetailViewModel>() == null);
                lock (app.Server.Store.Sync) Assert.DoesNotContain(app.Server.Store.EntryAttachments, a => a.OwnerId == onServer.OwnerId);
            }
            finally { FilePicker.PickedFilePath = null; }
        }
    }
}
