/*
 * Drives a work entry's attachments through the app's own screens against the server. A picked
 * file is attached, uploaded, opened through a view intent and deleted; blacklisted or oversized
 * picks need a confirm; and an attachment added on the server is refused offline and fetched once
 * online. Picked files come from FilePicker.PickedFilePath and confirm answers from
 * UserDialogs.ConfirmAnswer, both shared static state that each test puts back in a finally block.
 * Uploads and deletions are read from the server's store under its Sync lock. Dialogs and started
 * intents are counted before an action so that only the new ones are checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using AndroidX.ViewPager.Widget;
using ApiServer;
using GalroVan.Core.Classes;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using JalvaTro.Droid.Fragments;
using MvvmCross;
using MvvmCross.Commands;
using Xamarin.Essentials;
using Xunit;

namespace JalvaTro.Tests
{
    [Collection("app")]
    public class JobsAttachmentTests
    {
        /// <summary>
        /// Static, so all three tests work on the same day: twenty days before today's UTC date
        /// when the class is first used.
        /// </summary>
        static readonly DateTime Day = DateTime.UtcNow.Date.AddDays(-20);
        readonly AppFixture app;

        public JobsAttachmentTests(AppFixture app) { this.app = app; }

        [Fact]
        public async Task AFileIsAttachedToAWorkEntryShownAndDeleted()
        {
            await app.OnUiThread();
            var work = await SyncJobSteps.Section<WorkDailyLogViewModel>(app, 11, Day, 4);
            // A fresh Guid in the name keeps the file unique, so the server lookup by name finds
            // only this upload.
            var path = Path.Combine(Path.GetTempPath(), "j2b-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, "site photo notes");
            // FilePicker.PickAsync hands this path back as the user's pick; resetting it to null
            // in finally makes later picks answer as a cancel.
            FilePicker.PickedFilePath = path;
            try
            {
                // The command's task is discarded; the test polls for the detail screen instead of
                // awaiting it.
                _ = work.BaseActionCommand.ExecuteAsync();
                await AppFixture.WaitUntil(() => app.Shown<WorkDetailViewModel>() != null);
                var detail = app.Shown<WorkDetailViewModel>();
                detail.WorkDetailDescription = "Formwork with attachment";
                await detail.PickFileAttachmentCommand.ExecuteAsync();
                Assert.Single(detail.AttachmentsPreview);
                // ButtonOKClick is cast to IMvxAsyncCommand so that its save can be awaited.
                await ((IMvxAsyncCommand)detail.ButtonOKClick).ExecuteAsync();
                await AppFixture.WaitUntil(() => app.Shown<WorkDetailViewModel>() == null);
                FileRec onServer;
                lock (app.Server.Store.Sync) onServer = app.Server.Store.EntryAttachments.Single(a => a.Name == Path.GetFileName(path));
                Assert.Equal("site photo notes", Encoding.UTF8.GetString(onServer.Data));

                // Shown: the entry read again, its attachment handed to the document viewer.
                await work.ForceRefreshCommand.ExecuteAsync();
                var item = work.MappedEntryList.Single(x => x.Id == onServer.OwnerId);
                var attachment = item.Attachments.Single();
                // Intents are counted first so that Skip keeps only those ShowAttachment starts,
                // and Single demands exactly one of them.
                var started = Instrumentation.Instance.StartedIntents.Count;
                Assert.True(await work.ShowAttachment(attachment));
                var intent = Instrumentation.Instance.StartedIntents.Skip(started).Single();
                Assert.Equal(Intent.ActionView, intent.Action);
                Assert.EndsWith(Path.GetFileName(path), intent.Data.ToString());
                // Showing the attachment leaves its bytes in MyDocuments under the attachment's
                // name.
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

        /// <summary>
        /// For setup.exe the confirm answer is yes, yet nothing is attached and the black-list
        /// text, formatted with the file name, is shown. A 31 MiB file (32505856 bytes) is refused
        /// with the over-limit text formatted with 30 when the answer is no, and attached at its
        /// full size when the answer is yes.
        /// </summary>
        [Theory]
        [InlineData("setup.exe", 16, true, "attachment_BlackListFile")]
        [InlineData("survey.bin", 31 * 1024 * 1024, false, "attachment_OutOfLimitConfirmation")]
        [InlineData("survey.bin", 31 * 1024 * 1024, true, null)]
        public async Task APickedFileOfABlackListedTypeOrOverTheLimitIsAttachedOnlyIfConfirmed(string name, int size, bool confirm, string refusal)
        {
            await app.OnUiThread();
            var work = await SyncJobSteps.Section<WorkDailyLogViewModel>(app, 11, Day, 4);
            // Each pick gets its own Guid folder so the file keeps the exact name that the checks
            // and the message use.
            var path = Path.Combine(Path.GetTempPath(), "j2b-" + Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Only the length matters, so the file is all zero bytes.
            File.WriteAllBytes(path, new byte[size]);
            FilePicker.PickedFilePath = path;
            UserDialogs.ConfirmAnswer = confirm;
            // Dialogs already shown are counted so that Skip keeps only this pick's;
            // UserDialogs.Shown is read under a lock on itself.
            var shown = UserDialogs.Shown.Count;
            _ = work.BaseActionCommand.ExecuteAsync();
            await AppFixture.WaitUntil(() => app.Shown<WorkDetailViewModel>() != null);
            var detail = app.Shown<WorkDetailViewModel>();
            try
            {
                await detail.PickFileAttachmentCommand.ExecuteAsync();
                List<ShownDialog> dialogs;
                lock (UserDialogs.Shown) dialogs = UserDialogs.Shown.Skip(shown).ToList();
                if (refusal == null)
                    Assert.Equal(size, detail.AttachmentsPreview.Single().Size);
                else
                {
                    Assert.Empty(detail.AttachmentsPreview);
                    var text = CoreResourceManager.GetResourceString(refusal);
                    Assert.Contains(dialogs, d => d.Kind == "Confirm" && d.Message == string.Format(text, refusal == "attachment_BlackListFile" ? name : "30"));
                }
            }
            finally
            {
                UserDialogs.ConfirmAnswer = true;
                FilePicker.PickedFilePath = null;
                // Cancelling in finally closes the detail screen even when an assert fails, so the
                // next test starts from the daily log.
                await ((IMvxAsyncCommand)detail.ButtonCancelClick).ExecuteAsync();
                File.Delete(path);
            }
        }

        [Fact]
        public async Task AnAttachmentNotDownloadedIsNotShownOfflineAndIsFetchedOnceOnline()
        {
            await app.OnUiThread();
            var work = await SyncJobSteps.Section<WorkDailyLogViewModel>(app, 11, Day, 4);
            _ = work.BaseActionCommand.ExecuteAsync();
            await AppFixture.WaitUntil(() => app.Shown<WorkDetailViewModel>() != null);
            var detail = app.Shown<WorkDetailViewModel>();
            detail.WorkDetailDescription = "Entry with a photo from another device";
            await ((IMvxAsyncCommand)detail.ButtonOKClick).ExecuteAsync();
            await AppFixture.WaitUntil(() => app.Shown<WorkDetailViewModel>() == null);
            // The new entry's id is found by its description text, which appears in TextField1.
            var entryId = work.MappedEntryList.Single(x => x.TextField1 == "Entry with a photo from another device").Id;
            // The photo was uploaded from another device.
            lock (app.Server.Store.Sync)
                app.Server.Store.EntryAttachments.Add(new FileRec { Id = app.Server.Store.NextId(), OwnerId = entryId, SectionId = work.Section.Id, Name = "j2b-other-device.png", ContentType = "image/png", Data = ApiServerHost.Png });
            await work.ForceRefreshCommand.ExecuteAsync();
            var attachment = work.MappedEntryList.Single(x => x.Id == entryId).Attachments.Single();
            // ForceOffline makes the app act as offline; finally sets it back so that later tests
            // run online.
            var connectivity = Mvx.IoCProvider.Resolve<ConnectivityService>();
            var shown = UserDialogs.Shown.Count;
            var started = Instrumentation.Instance.StartedIntents.Count;
            connectivity.ForceOffline = true;
            try
            {
                // Offline, an attachment that was never downloaded is refused with the
                // unavailable-offline alert, and no intent is started.
                Assert.False(await work.ShowAttachment(attachment));
                lock (UserDialogs.Shown)
                    Assert.Contains(UserDialogs.Shown.Skip(shown), d => d.Kind == "Alert" && d.Message == CoreResourceManager.GetResourceString("attachment_IsUnaviableInOffline"));
                Assert.Equal(started, Instrumentation.Instance.StartedIntents.Count);

                // Back online it is fetched from the server with a download token and shown.
                connectivity.ForceOffline = false;
                Assert.True(await work.ShowAttachment(attachment));
                // Last is the intent this call started, since the offline attempt started none.
                Assert.EndsWith("j2b-other-device.png", Instrumentation.Instance.StartedIntents.Last().Data.ToString());
                Assert.Equal(ApiServerHost.Png, File.ReadAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "j2b-other-device.png")));

                // Later refreshes from the server keep the fetched file, so it is shown offline too.
                await work.ForceRefreshCommand.ExecuteAsync();
                await work.ForceRefreshCommand.ExecuteAsync();
                connectivity.ForceOffline = true;
                Assert.True(await work.ShowAttachment(work.MappedEntryList.Single(x => x.Id == entryId).Attachments.Single()));
            }
            finally { connectivity.ForceOffline = false; }
        }
    }
}
