/*
 * Runs each day job through the daily log's own commands and editors, then checks both the
 * server's store and the view models. Every test moves onto the UI thread, opens a day through the
 * fixture, and reads the server's day record with ServerDay under the store's Sync lock. Offline
 * runs switch connectivity off with CrossConnectivity.SetConnected and back on in a finally block.
 * Lock, non-working and setting changes are undone there too, because all classes of the app
 * collection share one running app and its data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ApiServer;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using Plugin.Connectivity;
using Xunit;

namespace JalvaTro.Tests
{
    /// <summary>
    /// The day jobs of the daily log: section description, day notes, non-working day, user lock and
    /// copying sections, from the app's start against the server stand-in, on days of diary 10 the seed leaves empty.
    /// </summary>
    [Collection("app")]
    public class JobsDayTests
    {
        /// <summary>
        /// xUnit gives every class of the app collection this same fixture, so state left here is
        /// seen by later tests.
        /// </summary>
        readonly AppFixture app;

        public JobsDayTests(AppFixture app) { this.app = app; }

        [Fact]
        public async Task TheSectionDescriptionIsSavedOnTheServer()
        {
            await app.OnUiThread();
            var log = await app.OpenDay(-5);
            var labour = await app.Page<LabourDailyLogViewModel>(log);
            // Detail opens the editor through the given command and also gives a task that the
            // test awaits after OK, before it reads the server.
            var (editor, saved) = await app.Detail<DailyLogDescriptionViewModel>(() => labour.ShowDescriptionViewModelAsync.ExecuteAsync());
            editor.Description = "Shift B on the roof";
            await editor.ButtonOKClick.ExecuteAsync();
            await saved;
            // The saved text is checked both on the section's server header for that day and on
            // the page's view model.
            Assert.Equal("Shift B on the roof", app.ServerHeader(labour.Section.Id, log.SelectedDay).Description);
            Assert.Equal("Shift B on the roof", labour.Description);
        }

        [Fact]
        public async Task DayNotesAreSavedAndOfflineNotesMergedOnTheNextRefresh()
        {
            await app.OnUiThread();
            var log = await app.OpenDay(-5);
            var labour = await app.Page<LabourDailyLogViewModel>(log);
            await Notes(log, "Crane delivered", null);
            var day = ServerDay(log.SelectedDay);
            // Comparing the notes as a tuple checks both at once; the private note stays null.
            Assert.Equal(("Crane delivered", null), (day.PublicNote, day.PrivateNote));

            try
            {
                CrossConnectivity.SetConnected(false);
                await Notes(log, "Crane delivered, assembled by noon", null);
                // The server still holds the earlier note, so the offline edit was not sent.
                Assert.Equal("Crane delivered", ServerDay(log.SelectedDay).PublicNote);
            }
            finally
            {
                CrossConnectivity.SetConnected(true);
            }
            // Another user writes the private note on the server in the meantime.
            lock (app.Server.Store.Sync)
                ServerDay(log.SelectedDay).PrivateNote = "Ask about invoice";
            // The refresh sends the offline notes. The public note, unchanged on the server
            // meanwhile, is replaced by the offline text, while the private note written on the
            // server is kept, both on the server and in the log's Day.
            await labour.ForceRefreshCommand.ExecuteAsync();
            day = ServerDay(log.SelectedDay);
            Assert.Equal(("Crane delivered, assembled by noon", "Ask about invoice"), (day.PublicNote, day.PrivateNote));
            Assert.Equal(("Crane delivered, assembled by noon", "Ask about invoice"), (log.Day.PublicNote, log.Day.PrivateNote));
        }

        [Fact]
        public async Task TheDayIsSetNonWorkingAndBack()
        {
            await app.OnUiThread();
            var log = await app.OpenDay(-5);
            await app.Page<LabourDailyLogViewModel>(log);
            // The non-working switch must be offered for this day before it is used.
            Assert.True(log.NonWorkingDayVisibility);
            try
            {
                await log.NonWorkingDayCommand.ExecuteAsync();
                Assert.True(ServerDay(log.SelectedDay).NonWorkingDay);
                Assert.True(log.Day.NonWorkingDay);
            }
            finally
            {
                // The day is toggled back only while it is still set, so a failed assert leaves
                // the shared day as it was found and the checks below see the reverted state.
                if (log.Day.NonWorkingDay)
                    await log.NonWorkingDayCommand.ExecuteAsync();
            }
            Assert.False(ServerDay(log.SelectedDay).NonWorkingDay);
            Assert.False(log.Day.NonWorkingDay);
        }

        [Fact]
        public async Task TheUserLocksTheDaySoTheSectionsAreReadOnlyAndUnlocksIt()
        {
            await app.OnUiThread();
            var log = await app.OpenDay(-5);
            var labour = await app.Page<LabourDailyLogViewModel>(log);
            Assert.True(log.UserLockVisibility);
            Assert.False(labour.ReadOnly);
            try
            {
                await log.UserLockCommand.ExecuteAsync();
                // The server keeps the lock as an int; after unlocking, 0 means no lock.
                Assert.Equal((int)Lock.UserLock, ServerDay(log.SelectedDay).Lock);
                Assert.True(log.UserLock);
                Assert.True(labour.ReadOnly);
            }
            finally
            {
                if (log.UserLock)
                    await log.UserLockCommand.ExecuteAsync();
            }
            Assert.Equal(0, ServerDay(log.SelectedDay).Lock);
            Assert.False(labour.ReadOnly);
        }

        [Fact]
        public async Task EntriesOfAnotherDayAreCopiedToThisDayAndTheSameDayIsRefused()
        {
            await app.OnUiThread();
            // The source is five days after the opened day, and the opened day must start with no
            // labour entries on the server.
            var log = await app.OpenDay(-6);
            var labour = await app.Page<LabourDailyLogViewModel>(log);
            var source = log.SelectedDay.AddDays(5);
            Assert.Empty(app.ServerEntries(labour.Section.Id, log.SelectedDay));

            // Picking the opened day itself is refused with the same-day message, and no copy
            // screen opens.
            await Pick(log, log.SelectedDay);
            Assert.Contains(UserDialogs.Shown.ToList(), d => d.Message == JalvaTro.Core.Properties.Resources.ResourceManager.GetString("dailyLog_CanNotCopyFromTheSameDay"));
            Assert.Null(app.Shown<CopyDaySectionsViewModel>());

            // The picker's OK task is held and awaited only after the copy screen is confirmed, so
            // the test can drive that screen in the meantime.
            var copied = await Pick(log, source);
            await AppFixture.WaitUntil(() => app.Shown<CopyDaySectionsViewModel>() != null);
            var copy = app.Shown<CopyDaySectionsViewModel>();
            // The null-conditional waits out the time before the sections list exists.
            await AppFixture.WaitUntil(() => copy.SelectableSections?.Count > 0);
            // No Weather section is offered pre-selected.
            Assert.DoesNotContain(copy.SelectableSections, s => s.IsSelected && s.Section.Type == SectionType.Weather);
            await JobSteps.Ok(copy);
            await copied;

            // Entry names are compared sorted, so the copy must carry the same names but not
            // necessarily the same order.
            var names = app.ServerEntries(labour.Section.Id, source).Select(e => (string)e.Data["name"]).OrderBy(n => n);
            Assert.NotEmpty(names);
            Assert.Equal(names, app.ServerEntries(labour.Section.Id, log.SelectedDay).Select(e => (string)e.Data["name"]).OrderBy(n => n));
            // The labour page must come to show as many entries as were copied.
            await AppFixture.WaitUntil(() => labour.MappedEntryList?.Count == names.Count());
        }

        [Theory]
        [InlineData("non-working day")]
        [InlineData("user lock")]
        [InlineData("copy sections")]
        public async Task ServerOnlyDayChangesAreRefusedOffline(string change)
        {
            await app.OnUiThread();
            var log = await app.OpenDay(-5);
            var labour = await app.Page<LabourDailyLogViewModel>(log);
            var entries = app.ServerEntries(labour.Section.Id, log.SelectedDay).Count;
            var before = ServerDay(log.SelectedDay);
            // A day with no server record yet counts as working and unlocked.
            var (nonWorking, locked) = (before?.NonWorkingDay ?? false, before?.Lock ?? 0);
            var shown = UserDialogs.Shown.Count;
            try
            {
                CrossConnectivity.SetConnected(false);
                if (change == "copy sections")
                {
                    var copied = await Pick(log, log.SelectedDay.AddDays(4));
                    await AppFixture.WaitUntil(() => app.Shown<CopyDaySectionsViewModel>()?.SelectableSections?.Count > 0);
                    await JobSteps.Ok(app.Shown<CopyDaySectionsViewModel>());
                    await copied;
                }
                else
                    await (change == "user lock" ? log.UserLockCommand : log.NonWorkingDayCommand).ExecuteAsync();
            }
            finally
            {
                CrossConnectivity.SetConnected(true);
            }
            Assert.Contains(UserDialogs.Shown.Skip(shown).ToList(), d => d.Message == JalvaTro.Core.Properties.Resources.sync_CanNotInOffline);
            Assert.Equal((nonWorking, locked), (ServerDay(log.SelectedDay)?.NonWorkingDay ?? false, ServerDay(log.SelectedDay)?.Lock ?? 0));
            // The log maps the server's lock number back: 0 is expected as Lock.None, and any
            // other value here as UserLock.
            Assert.Equal((nonWorking, locked == 0 ? Lock.None : Lock.UserLock), (log.Day.NonWorkingDay, log.Day.LockInfo.Lock));
            Assert.Equal(entries, app.ServerEntries(labour.Section.Id, log.SelectedDay).Count);
        }

        [Fact]
        public async Task AnOfflineNoteIsJoinedToAServerNoteChangedMeanwhile()
        {
            await app.OnUiThread();
            var log = await app.OpenDay(-5);
            var labour = await app.Page<LabourDailyLogViewModel>(log);
            await Notes(log, "Crane delivered", null);
            try
            {
                CrossConnectivity.SetConnected(false);
                await Notes(log, "Crane delivered, assembled", null);
            }
            finally
            {
                CrossConnectivity.SetConnected(true);
            }
            // Another user changes the note on the server in the meantime.
            lock (app.Server.Store.Sync)
                ServerDay(log.SelectedDay).PublicNote = "Gate closed";
            await labour.ForceRefreshCommand.ExecuteAsync();
            // A server note changed while offline is joined with the offline text, server's text
            // first: "Gate closed", a newline, then "Crane delivered, assembled".
            Assert.Equal("Gate closed\nCrane delivered, assembled", ServerDay(log.SelectedDay).PublicNote);
            Assert.Equal("Gate closed\nCrane delivered, assembled", log.Day.PublicNote);
        }

        [Fact]
        public async Task WithNoOfflineEditingNeitherAnEntryNorNotesAreSavedOffline()
        {
            await app.OnUiThread();
            var log = await app.OpenDay(-5);
            var labour = await app.Page<LabourDailyLogViewModel>(log);
            var entries = app.ServerEntries(labour.Section.Id, log.SelectedDay).Count;
            var note = ServerDay(log.SelectedDay)?.PublicNote;
            var settings = Plugin.Settings.CrossSettings.Current;
            var shown = UserDialogs.Shown.Count;
            try
            {
                // With offline editing switched off globally, saving while offline must fail;
                // finally clears the setting again.
                settings.AddOrUpdateValue(GalroVan.Core.Classes.GlobalSettings.NoOfflineEditingModeGlobal, true);
                CrossConnectivity.SetConnected(false);
                var (detail, closed) = await app.Detail<LabourDetailViewModel>(() => labour.BaseActionCommand.ExecuteAsync());
                detail.LabourDetailName = "Offline worker";
                await JobSteps.Ok(detail);
                // After OK the detail screen stays open, so its closing task is still pending
                // until Cancel.
                Assert.False(closed.IsCompleted);
                await ((MvvmCross.Commands.IMvxAsyncCommand)detail.ButtonCancelClick).ExecuteAsync();
                await closed;

                var (notes, saved) = await app.Detail<DailyLogDayNoteViewModel>(() => log.DayNoteCommand.ExecuteAsync());
                notes.PublicNote = "Offline note";
                await notes.ButtonOKClick.ExecuteAsync();
                Assert.False(saved.IsCompleted);
                // This Cancel runs through the plain Execute, and the pending task is then
                // awaited.
                notes.ButtonCancelClick.Execute();
                await saved;
            }
            finally
            {
                CrossConnectivity.SetConnected(true);
                settings.AddOrUpdateValue(GalroVan.Core.Classes.GlobalSettings.NoOfflineEditingModeGlobal, false);
            }
            // There must be exactly two refusals: one for the labour entry and one for the notes.
            Assert.Equal(2, UserDialogs.Shown.Skip(shown).Count(d => d.Message == JalvaTro.Core.Properties.Resources.sync_CanNotSendDataInOffline));
            await labour.ForceRefreshCommand.ExecuteAsync();
            Assert.Equal(entries, app.ServerEntries(labour.Section.Id, log.SelectedDay).Count);
            Assert.Equal(note, ServerDay(log.SelectedDay)?.PublicNote);
            // A page with no entries list yet counts as empty.
            Assert.DoesNotContain(labour.MappedEntryList ?? new LabourMappedEntryList(), i => i.TextField1 == "Offline worker");
        }

        /// <summary>Opens the day-notes editor through the daily log's menu command and saves the notes with its OK button.</summary>
        async Task Notes(DailyLogFragmentViewModel log, string publicNote, string privateNote)
        {
            // The editor's save is awaited through its second task before the helper returns, so
            // callers can read the server at once.
            var (notes, saved) = await app.Detail<DailyLogDayNoteViewModel>(() => log.DayNoteCommand.ExecuteAsync());
            notes.PublicNote = publicNote;
            notes.PrivateNote = privateNote;
            await notes.ButtonOKClick.ExecuteAsync();
            await saved;
        }

        /// <summary>The copy-all menu item's date picker, with a day chosen and its OK button pressed; gives the OK's task.</summary>
        async Task<Task> Pick(DailyLogFragmentViewModel log, DateTime date)
        {
            // The picker's own second task is dropped; the caller awaits the OK task instead.
            var (picker, _) = await app.Detail<DatePickerViewModel>(() => log.CopyAllClick.ExecuteAsync());
            picker.Date = date;
            // The OK command's task is returned unawaited, since a copy screen may follow it.
            return ((MvvmCross.Commands.IMvxAsyncCommand)picker.ButtonOKClick).ExecuteAsync();
        }

        DayRec ServerDay(DateTime date)
        {
            // Only diary 10 is searched, and dates are compared by day; FirstOrDefault gives null
            // when the server has no record for that day.
            lock (app.Server.Store.Sync)
                return app.Server.Store.Days.FirstOrDefault(d => d.DiaryId == 10 && d.Date.Date == date.Date);
        }
    }
}
