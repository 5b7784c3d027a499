/*
 * Tests the daily log's other-entries section from the app's side against the in-process server.
 * ArrangeThread puts two entries into the shared store on a fixed past day, the second referencing
 * the first. Forget removes them again, together with any notifications and the report stored for
 * the first. OtherEntriesPage opens the diary, steps the app's date back to that day and makes the
 * section's page current. The tests then drive the thread view, mail notifications, report
 * download and scan upload from that page and check the store, each calling Forget in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using ApiServer;
using JalvaTro.Core.Classes;
using JalvaTro.Core.ViewModels;
using MvvmCross;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xunit;

namespace JalvaTro.Tests
{
    [Collection("app")]
    public class JobsOtherEntryTests
    {
        /// <summary>
        /// The ids written into every seeded entry.
        /// </summary>
        const int Diary = 10, OtherSection = 105;
        /// <summary>
        /// Initialized once, when the type is first used, so every test and helper in the run works
        /// with the same day: 37 days before the current UTC date.
        /// </summary>
        internal static readonly DateTime Day = DateTime.UtcNow.Date.AddDays(-37);
        readonly AppFixture app;

        public JobsOtherEntryTests(AppFixture app) { this.app = app; }

        /// <summary>Two other entries of our own on our day, the second answering the first.</summary>
        (EntryRec First, EntryRec Answer) ArrangeThread() => ArrangeThread(app.Server.Store);

        /// <summary>
        /// Builds both entries under the store's lock with fresh ids. The answer's
        /// referencedOtherEntryId holds the first entry's Id, which is what links them as a thread.
        /// </summary>
        internal static (EntryRec First, EntryRec Answer) ArrangeThread(Store s)
        {
            lock (s.Sync)
            {
                // Every key of the entry's data object is given a value, many of them an explicit
                // null, and only the description and the referenced entry differ between the two
                // entries.
                EntryRec Entry(string description, int? answers) => new EntryRec
                {
                    Id = s.NextId(), DiaryId = Diary, SectionId = OtherSection, Date = Day, AuthorId = 1,
                    Data = new JObject
                    {
                        ["specification"] = "Jobs3", ["description"] = description, ["contractor"] = "BuildCo s.r.o.", ["categoryId"] = 2,
                        ["referencedOtherEntryId"] = answers, ["patternOtherEntryId"] = null, ["copiedEntryId"] = null, ["location"] = null,
                        ["drawingId"] = null, ["marks"] = new JArray(), ["structureNodeId"] = null,
                    },
                };
                // The first entry is built before the answer, because the answer needs the Id the
                // first one was just given.
                var first = Entry("Jobs3 question", null);
                var answer = Entry("Jobs3 answer", first.Id);
                s.Entries.Add(first);
                s.Entries.Add(answer);
                return (first, answer);
            }
        }

        void Forget((EntryRec First, EntryRec Answer) thread) => Forget(app.Server.Store, thread);

        /// <summary>
        /// Also removes any notification naming either entry and the first entry's report under
        /// "other-report/{Id}", the key the upload test reads.
        /// </summary>
        internal static void Forget(Store s, (EntryRec First, EntryRec Answer) thread)
        {
            lock (s.Sync)
            {
                s.Entries.Remove(thread.First);
                s.Entries.Remove(thread.Answer);
                s.Notifications.RemoveAll(n => n.OtherEntryId == thread.First.Id || n.OtherEntryId == thread.Answer.Id);
                s.Reports.Remove("other-report/" + thread.First.Id);
            }
        }

        /// <summary>The diary's other-entries page on our day, with our entries listed.</summary>
        async Task<OtherDailyLogViewModel> OtherEntriesPage((EntryRec First, EntryRec Answer) thread)
        {
            var log = await JobsDocumentTests.OpenDiary(app);
            // Each click moves the shared state's date back one day until it is no later than Day.
            // Starting from today that takes 37 clicks; starting earlier, none.
            while (Mvx.IoCProvider.Resolve<JalvaTroState>().Date > Day)
                log.DayMinusClick.Execute(null);
            var other = await JobsDocumentTests.SectionPage<OtherDailyLogViewModel>(app);
            // The page loads its entries after the date changes, so the wait ends only once the
            // answer is listed.
            await AppFixture.WaitUntil(() => other.MappedEntryList?.Any(e => e.Id == thread.Answer.Id) == true);
            return other;
        }

        /// <summary>
        /// The thread opened from the first entry must list exactly one related entry: the answer,
        /// marked as shown in thread view.
        /// </summary>
        [Fact]
        public async Task TheThreadOfAnOtherEntryListsTheEntriesRelatedToIt()
        {
            await app.OnUiThread();
            var thread = ArrangeThread();
            try
            {
                var other = await OtherEntriesPage(thread);
                var related = await JobsDocumentTests.Opened<OtherReleatedEntriesViewModel>(app,
                    () => other.ItemOtherEntryThreadCommand.ExecuteAsync(other.MappedEntryList.First(e => e.Id == thread.First.Id)));
                await AppFixture.WaitUntil(() => related.OtherMappedEntriesList != null);
                var item = Assert.Single(related.OtherMappedEntriesList);
                Assert.Equal(thread.Answer.Id, item.Id);
                Assert.True(item.IsThreadView);
                // Closes the related-entries screen before the entries are removed.
                await related.BackCommand.ExecuteAsync();
            }
            finally
            {
                Forget(thread);
            }
        }

        /// <summary>
        /// The first entry starts with no notifications. Ticking the first authorized person and
        /// sending must add one notification for that person, both in the store and on the
        /// recipients screen.
        /// </summary>
        [Fact]
        public async Task RecipientsAreListedSomeChosenAndTheNotificationSent()
        {
            await app.OnUiThread();
            var thread = ArrangeThread();
            try
            {
                var other = await OtherEntriesPage(thread);
                var recipients = await JobsDocumentTests.Opened<OtherMailRecepientViewModel>(app,
                    () => other.ItemOtherEntryMailRecepientCommandAsync.ExecuteAsync(other.MappedEntryList.First(e => e.Id == thread.First.Id)));
                await AppFixture.WaitUntil(() => recipients.OtherEntryNotifications != null);
                Assert.Empty(recipients.OtherEntryNotifications);

                var send = await JobsDocumentTests.Opened<OtherMailRecepientsSendViewModel>(app, () => recipients.SendMailNotificationsCommand.ExecuteAsync());
                // A null list makes the lifted comparison false, so the wait goes on until the
                // people have loaded.
                await AppFixture.WaitUntil(() => send.AuthorizedPeople?.Count > 0);
                var chosen = send.AuthorizedPeople.First();
                chosen.Checked = true;
                await send.SendMailNotificationsCommand.ExecuteAsync();

                // The recipients screen must show the new notification, its count going from zero
                // to one.
                await AppFixture.WaitUntil(() => recipients.OtherEntryNotifications?.Count == 1);
                var sent = Assert.Single(app.Server.Store.Notifications, n => n.OtherEntryId == thread.First.Id);
                Assert.Equal(chosen.Id, sent.AuthorizedPersonId);
                await recipients.BackCommand.ExecuteAsync();
            }
            finally
            {
                Forget(thread);
            }
        }

        /// <summary>
        /// Downloading the first entry's report must save a PDF and start one intent to view it.
        /// Uploading that file as the signed scan then locks the entry and stores the file's bytes,
        /// and a second upload of the same entry is refused.
        /// </summary>
        [Fact]
        public async Task TheEntrysReportIsGeneratedReadAndAnAuthorizedReportUploaded()
        {
            await app.OnUiThread();
            var thread = ArrangeThread();
            try
            {
                var other = await OtherEntriesPage(thread);
                var item = other.MappedEntryList.First(e => e.Id == thread.First.Id);
                // The intents already started, so Skip leaves only those the download starts.
                var started = Instrumentation.Instance.StartedIntents.Count;
                await other.ItemOtherEntryDownloadCommand.ExecuteAsync(item);

                var view = Assert.Single(Instrumentation.Instance.StartedIntents.Skip(started));
                Assert.Equal("application/pdf", view.Type);
                // The file the download wrote, named after the entry's Id; for an Id of 512 it
                // would be OtherRecord512.pdf.
                var report = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), $"OtherRecord{thread.First.Id}.pdf");
                // The first four bytes, read as ASCII, must be the PDF header "%PDF".
                Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(report), 0, 4));

                // The downloaded report itself is picked as the signed scan to upload.
                FilePicker.PickedFilePath = report;
                await other.ItemOtherEntryUloadSignedFileAuthorizedCommand.ExecuteAsync(item);
                Assert.True(thread.First.LockedByAuthorizedConvertedReport);
                // The store must hold bytes equal to the file, under the key that Forget removes.
                Assert.Equal(File.ReadAllBytes(report), app.Server.Store.Reports["other-report/" + thread.First.Id]);

                // a scan goes up once: the same entry is refused a second one
                Assert.True(item.Locked);
                // With the item locked, the upload must show the locked-entry message, and the
                // entry must still have only one signature.
                await other.ItemOtherEntryUloadSignedFileAuthorizedCommand.ExecuteAsync(item);
                lock (Acr.UserDialogs.UserDialogs.Shown)
                    Assert.Equal(GalroVan.Core.Classes.CoreResourceManager.GetResourceString("other_LockedEntryCantUploadScan"), Acr.UserDialogs.UserDialogs.Shown.Last().Message);
                Assert.Single(thread.First.Signatures);
            }
            finally
            {
                // Clears the picked path so later tests start with no file chosen.
                FilePicker.PickedFilePath = null;
                Forget(thread);
            }
        }
    
        /// <summary>
        /// Sending with nobody ticked must show the message "No recipients." and leave the store
        /// with no notification for the first entry.
        /// </summary>
        [Fact]
        public async Task ANotificationToNobodyIsRefusedWithTheServersMessageAndNothingIsSent()
        {
            await app.OnUiThread();
            var thread = ArrangeThread();
            try
            {
                var other = await OtherEntriesPage(thread);
                var recipients = await JobsDocumentTests.Opened<OtherMailRecepientViewModel>(app,
                    () => other.ItemOtherEntryMailRecepientCommandAsync.ExecuteAsync(other.MappedEntryList.First(e => e.Id == thread.First.Id)));
                var send = await JobsDocumentTests.Opened<OtherMailRecepientsSendViewModel>(app, () => recipients.SendMailNotificationsCommand.ExecuteAsync());
                await AppFixture.WaitUntil(() => send.AuthorizedPeople?.Count > 0);
                // The dialog count before sending, so only the new messages are searched.
                var dialogs = Acr.UserDialogs.UserDialogs.Shown.Count;
                await send.SendMailNotificationsCommand.ExecuteAsync();

                lock (Acr.UserDialogs.UserDialogs.Shown)
                    Assert.Contains(Acr.UserDialogs.UserDialogs.Shown.Skip(dialogs), d => d.Message == "No recipients.");
                Assert.DoesNotContain(app.Server.Store.Notifications, n => n.OtherEntryId == thread.First.Id);
                await recipients.BackCommand.ExecuteAsync();
            }
            finally
            {
                Forget(thread);
            }
        }
    }
}
