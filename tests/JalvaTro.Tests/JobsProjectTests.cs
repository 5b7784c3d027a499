/*
 * Drives the app's view models through the jobs around projects and diaries: listing and searching
 * projects, getting a trial project, opening a project's diaries, opening a diary's daily log,
 * moving between its days and working offline. The helpers chain in order: Projects goes from the
 * signed-in home to the project list, OpenProject builds on it to reach the diary list, OpenDiary
 * builds on that to reach the daily log, and Page switches the log's pager to one section. Each
 * step waits for a newly shown view model rather than the one shown before, because every test in
 * the "app" collection runs on the same fixture and earlier screens may still be recorded. Tests
 * that change the server's store do so under its Sync lock and put the old values back in finally
 * blocks, so later tests see the seed again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using GalroVan.Core.ViewModels;
using GalroVan.Data.Classes;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Properties;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using JalvaTro.Droid;
using JalvaTro.Droid.Fragments;
using MvvmCross;
using Xunit;

namespace JalvaTro.Tests
{
    /// <summary>Jobs from the project list to the daily log: projects, a project, a diary, browsing days, forced offline.</summary>
    [Collection("app")]
    public class JobsProjectTests
    {
        /// <summary>
        /// The fixture this test class receives; tests reach the shown view models, the presenter
        /// and the server's store through it.
        /// </summary>
        readonly AppFixture app;

        public JobsProjectTests(AppFixture app) { this.app = app; }

        /// <summary>
        /// True when any dialog recorded in UserDialogs.Shown has exactly this message. The list is
        /// scanned under a lock on itself, so the scan does not overlap another holder of that lock
        /// changing the list.
        /// </summary>
        static bool Alerted(string message) { lock (UserDialogs.Shown) return UserDialogs.Shown.Any(d => d.Message == message); }

        /// <summary>
        /// Polls until the presenter shows a view model of type T that is not the instance passed
        /// as before and, when ready is given, passes it, then returns that instance. With null as
        /// before, any shown instance is accepted, including one left open earlier.
        /// </summary>
        static async Task<T> Next<T>(AppFixture app, T before, Func<T, bool> ready = null) where T : class, MvvmCross.ViewModels.IMvxViewModel
        {
            await AppFixture.WaitUntil(() => app.Shown<T>() != null && app.Shown<T>() != before && (ready == null || ready(app.Shown<T>())));
            return app.Shown<T>();
        }

        internal static async Task<ProjectsListViewModel> Projects(AppFixture app)
        {
            // Taken before the command runs, so the wait below can tell the newly shown list from
            // one still recorded from an earlier test.
            var before = app.Shown<ProjectsListViewModel>();
            await (await app.SignedInHome()).SelectProjectCommand.ExecuteAsync();
            // The list counts as ready only once FilteredProjects has items; while it is null the
            // ?. comparison is false, so the wait keeps polling.
            return await Next(app, before, p => p.FilteredProjects?.Count > 0);
        }

        internal static async Task<DiaryListViewModel> OpenProject(AppFixture app, int projectId)
        {
            // Every call starts again from the home screen through Projects, so it does not depend
            // on which screen the previous test left open.
            var projects = await Projects(app);
            var before = app.Shown<DiaryListViewModel>();
            // First throws when no listed project has this id, which fails the test at once
            // instead of letting it wait.
            await projects.ProjectSelectedCommand.ExecuteAsync(projects.FilteredProjects.First(p => p.Id == projectId));
            // Returned only when the diary list has items, for the same null handling as the
            // project list.
            return await Next(app, before, d => d.FilteredDiaries?.Count > 0);
        }

        internal static async Task<DailyLogFragmentViewModel> OpenDiary(AppFixture app, int projectId, int diaryId)
        {
            var diaries = await OpenProject(app, projectId);
            var before = app.Shown<DailyLogFragmentViewModel>();
            // The menu object present before the click; the wait below compares against it to
            // notice the menu built for the new daily log.
            var menuBefore = Android.App.Instrumentation.Instance.CurrentActivity.OptionsMenu;
            // Execute runs the click synchronously, so the new daily log is found by polling in
            // Next, which here has no readiness check.
            diaries.DiaryClickCommand.Execute(diaries.FilteredDiaries.First(d => d.Id == diaryId));
            var log = await Next(app, before);
            // Its page switching works on the options menu, which is made again once the daily log is up.
            await AppFixture.WaitUntil(() => Android.App.Instrumentation.Instance.CurrentActivity.OptionsMenu is var menu && menu != menuBefore && menu.FindItem(Resource.Id.Copy_Details) != null);
            return log;
        }

        /// <summary>The daily log's section pages, as its view's pager holds them.</summary>
        static ViewPager Pager(AppFixture app, DailyLogFragmentViewModel log)
            => ((Fragment)app.Presenter.Shown.Last(s => s.ViewModel == log).View).View.FindViewById<ViewPager>(Resource.Id.viewpager);

        /// <summary>
        /// Finds the pager page whose fragment is bound to view model type T, selects it by setting
        /// CurrentItem and waits until the daily log's ActiveViewModel is of that type. When no
        /// fragment has type T, FindIndex gives -1 and that index is what gets set.
        /// </summary>
        static async Task<T> Page<T>(AppFixture app, DailyLogFragmentViewModel log) where T : DailyLogBaseViewModel
        {
            var pager = Pager(app, log);
            var adapter = (DeltaMvxFragmentPagerAdapter)pager.Adapter;
            pager.CurrentItem = adapter.Fragments.FindIndex(f => f.ViewModelType == typeof(T));
            await AppFixture.WaitUntil(() => log.ActiveViewModel is T);
            return (T)log.ActiveViewModel;
        }

        /// <summary>
        /// Each row gives a search text, a project name that must be listed and one that must not.
        /// The first row's "BRÍDGE" must still find Bridge Repair, so the match ignores both case
        /// and the accent; in the third row notFound is null, and DoesNotContain(null, names) holds
        /// as long as no project name is null.
        /// </summary>
        [Theory]
        [InlineData("BRÍDGE", "Bridge Repair", "Riverside Apartments")]
        [InlineData("use", "Old Warehouse", "Bridge Repair")]
        [InlineData("builders ltd", "Riverside Apartments", null)]
        public async Task SearchIgnoresCaseAndAccentsAndLooksAtNameShortNameAndDomain(string search, string found, string notFound)
        {
            await app.OnUiThread();
            var projects = await Projects(app);
            try
            {
                // Setting SearchString updates FilteredProjects at once: the asserts read it
                // straight after, without waiting.
                projects.SearchString = search;
                Assert.Contains(found, projects.FilteredProjects.Select(p => p.Name));
                Assert.DoesNotContain(notFound, projects.FilteredProjects.Select(p => p.Name));
            }
            finally
            {
                // Cleared in finally so later tests on the shared fixture get an unfiltered list
                // even when an assert fails.
                projects.SearchString = "";
            }
        }

        [Fact]
        public async Task AUserWithoutATrialProjectGetsOneCreatedAndListed()
        {
            await app.OnUiThread();
            var store = app.Server.Store;
            var eva = store.Users.First(u => u.Name == "eva.svobodova");
            try
            {
                // Signs out from a settled home first, so the next sign-in happens after the
                // store's user order has been changed below.
                await (await JobsHomeTests.SettledHome(app)).LogoutCommandAsync.ExecuteAsync();
                // The sign-in stand-in signs in the first seed user when no login_hint is given.
                lock (store.Sync) { store.Users.Remove(eva); store.Users.Insert(0, eva); eva.TrialProjectState = false; }
                // Counts projects named "Demo project" whose member list includes this user, read
                // under the store's lock.
                int demos() { lock (store.Sync) return store.Projects.Count(p => p.Name == "Demo project" && store.Members[p.Id].Contains(eva.Id)); }
                // Counted before signing in again so the assert can check that exactly one demo
                // project was added.
                var before = demos();

                // Projects signs in again and opens the list; the demo project may be listed only
                // after the list first has items, hence the extra wait.
                await Projects(app);
                await AppFixture.WaitUntil(() => app.Shown<ProjectsListViewModel>().FilteredProjects.Any(p => p.Name == "Demo project"));
                // The expected alert text is read from the app's own resources rather than written
                // out here.
                Assert.True(Alerted(Resources.ResourceManager.GetString("project_CreateDemoProjectMessage")));
                Assert.Equal(before + 1, demos());
                // The menu shows the moved user's name, so the sign-in really used that account.
                Assert.Equal("eva.svobodova", app.Shown<MenuViewModel>().UserName);
            }
            finally
            {
                // The first user back first: a request still under way when signing out signs in again on its 401.
                lock (store.Sync) { store.Users.Remove(eva); store.Users.Add(eva); }
                // Signs out and in again so the following tests run as the restored first user.
                await (await JobsHomeTests.SettledHome(app)).LogoutCommandAsync.ExecuteAsync();
                await app.SignedInHome();
            }
        }

        [Fact]
        public async Task OpeningAProjectListsItsDiaries()
        {
            await app.OnUiThread();
            var diaries = await OpenProject(app, 1);
            // Names are sorted before comparing, so the order in which the list shows diaries does
            // not matter.
            Assert.Equal(new[] { "Main building", "Underground garage" }, diaries.FilteredDiaries.Select(d => d.Name).OrderBy(n => n));
            // Opening a project also records it in the app-wide JalvaTroState resolved from the
            // IoC container.
            Assert.Equal(1, Mvx.IoCProvider.Resolve<JalvaTroState>().Project.Id);
        }

        [Fact]
        public async Task OpeningADiaryShowsTodayWithItsSectionsAsPagesAndOneWithoutSectionsStaysClosed()
        {
            await app.OnUiThread();
            var log = await OpenDiary(app, 1, 10);
            // A freshly opened diary starts on today's UTC date.
            Assert.Equal(DateTime.UtcNow.Date, log.SelectedDay);
            Assert.Equal(10, Mvx.IoCProvider.Resolve<JalvaTroState>().Diary.Id);
            // The pager adapter's fragments stand for the section pages, one per section type, in
            // the order checked next.
            var pages = ((DeltaMvxFragmentPagerAdapter)Pager(app, log).Adapter).Fragments;
            Assert.Equal(new[] { typeof(WeatherDailyLogViewModel), typeof(LabourDailyLogViewModel), typeof(PlantDailyLogViewModel),
                typeof(MaterialDailyLogViewModel), typeof(WorkDailyLogViewModel), typeof(OtherDailyLogViewModel) }, pages.Select(p => p.ViewModelType));
            // The tab titles are the sections' short names, in the same order as the pages.
            Assert.Equal(log.Sections.Select(s => s.ShortName), pages.Select(p => p.Title));

            var store = app.Server.Store;
            System.Collections.Generic.List<JalvaTro.Data.Models.Section.SectionResponseModel> removed;
            // Removes every section of diary 11 from the store, keeping copies so the finally
            // block can put them back.
            lock (store.Sync) { removed = store.Sections.Where(s => s.DiaryId == 11).ToList(); store.Sections.RemoveAll(s => s.DiaryId == 11); }
            try
            {
                var diaries = await OpenProject(app, 1);
                diaries.DiaryClickCommand.Execute(diaries.FilteredDiaries.First(d => d.Id == 11));
                // Opening a diary with no sections shows the diary_NoSections alert instead of a
                // daily log.
                await AppFixture.WaitUntil(() => Alerted(Resources.ResourceManager.GetString("diary_NoSections")));
                // A short pause gives a late navigation time to happen before checking that no
                // daily log is shown.
                await Task.Delay(500);
                Assert.Null(app.Shown<DailyLogFragmentViewModel>());
            }
            finally
            {
                // AddRange appends the sections at the end of the store's list, not at their old
                // positions.
                lock (store.Sync) store.Sections.AddRange(removed);
            }
        }

        [Fact]
        public async Task ADiaryStartingLaterOpensAfterAWarningWithNoEarlierDay()
        {
            await app.OnUiThread();
            var store = app.Server.Store;
            // Five days after today, so the diary starts in the future.
            var start = DateTime.UtcNow.Date.AddDays(5);
            DateTime was;
            // The old start day is kept so the finally block can restore it.
            lock (store.Sync) { var d = store.Diaries.First(x => x.Id == 11); was = d.DiaryStartDay; d.DiaryStartDay = start; }
            try
            {
                var log = await OpenDiary(app, 1, 11);
                // The expected text is the resource format filled with start.ToString(), which
                // uses the current culture.
                Assert.True(Alerted(string.Format(Resources.ResourceManager.GetString("diary_FutureSelectError"), start.ToString())));
                Assert.Equal(11, Mvx.IoCProvider.Resolve<JalvaTroState>().Diary.Id);
                // The log still opens on this diary after the warning, and its labour page loads.
                var labour = await Page<LabourDailyLogViewModel>(app, log);
                await AppFixture.WaitUntil(() => labour.Loaded);
                // Neither the previous nor the next day can be chosen on such a diary.
                Assert.False(log.DayMinusEnabled);
                Assert.False(log.DayPlusEnabled);
            }
            finally
            {
                lock (store.Sync) store.Diaries.First(x => x.Id == 11).DiaryStartDay = was;
            }
        }

        [Fact]
        public async Task BrowsingDaysShowsEachDaysDataAndALockedDayReadOnly()
        {
            await app.OnUiThread();
            var log = await OpenDiary(app, 1, 10);
            var labour = await Page<LabourDailyLogViewModel>(app, log);
            var today = DateTime.UtcNow.Date;
            await AppFixture.WaitUntil(() => labour.Loaded);
            // On today the next-day button is off, so no later day can be opened.
            Assert.False(log.DayPlusEnabled);

            // CalendarSelectDay opens a date picker; passing null as before accepts whichever
            // picker is shown.
            await log.CalendarSelectDay.ExecuteAsync();
            var picker = await Next<DatePickerViewModel>(app, null);
            picker.Date = today.AddDays(-10);
            picker.ButtonOKClick.Execute(null);
            // Waits until the selected day, the loaded page and the day record all agree on ten
            // days back, so the checks below read that day's data.
            await AppFixture.WaitUntil(() => log.SelectedDay == today.AddDays(-10) && labour.Loaded && log.Day?.Date == today.AddDays(-10));
            // Ten days back the labour page is read-only and the floating action button is hidden.
            Assert.True(labour.ReadOnly);
            Assert.False(log.FabVisibility);

            log.TodayClick.Execute(null);
            // TodayClick sets SelectedDay at once; only the page's data loads later.
            Assert.Equal(today, log.SelectedDay);
            await AppFixture.WaitUntil(() => labour.Loaded && log.Day?.Date == today);
            Assert.False(labour.ReadOnly);

            // Yesterday has labour entries, so the wait also requires HasEntries, not just Loaded.
            log.DayMinusClick.Execute(null);
            Assert.Equal(today.AddDays(-1), log.SelectedDay);
            await AppFixture.WaitUntil(() => labour.Loaded && labour.HasEntries);
            // Names are sorted so the list's order does not matter.
            Assert.Equal(new[] { "Karel Vesely", "Petr Dvorak" }, labour.LabourHeader.LabourEntries.Select(e => e.Name).OrderBy(n => n));
            Assert.False(labour.ReadOnly);

            // Back to today, which has no labour entries.
            log.DayPlusClick.Execute(null);
            Assert.Equal(today, log.SelectedDay);
            await AppFixture.WaitUntil(() => labour.Loaded);
            Assert.False(labour.HasEntries);
        }

        [Fact]
        public async Task ForcedOfflineReadsTheLocalStoreAndKeepsAWriteLocally()
        {
            await app.OnUiThread();
            var log = await OpenDiary(app, 1, 10);
            var labour = await Page<LabourDailyLogViewModel>(app, log);
            var labourService = Mvx.IoCProvider.Resolve<GalroVan.Core.Services.Interfaces.ILabourService>();
            var diaryService = Mvx.IoCProvider.Resolve<GalroVan.Core.Services.Interfaces.IDiaryService>();
            var today = DateTime.UtcNow.Date;
            // The daily log reads a section's day from the local store first; the background day sync stores the last days there,
            // one queued diary after another, each 20 s after its turn comes.
            async Task<bool> stored() { try { return (await labourService.GetHeaderAsync(labour.Section, today.AddDays(-1), RequiredDataSource.Local)).LabourEntries.Count > 0; } catch (Exception) { return false; } }
            // Polls every 500 ms until yesterday's labour entries can be read from the local
            // store; any exception while reading counts as not stored yet. 240 tries at 500 ms
            // give the sync about two minutes.
            for (var waited = 0; !await stored(); waited++)
            {
                Assert.True(waited < 240, "The day sync did not store the day.");
                await Task.Delay(500);
            }
            var menu = app.Shown<MenuViewModel>();
            var connectivity = Mvx.IoCProvider.Resolve<ConnectivityService>();
            var store = app.Server.Store;
            // Today's public note of diary 10 as the server's store holds it, or null when there
            // is no such day record.
            string serverNote() { lock (store.Sync) return store.Days.FirstOrDefault(d => d.DiaryId == 10 && d.Date == today)?.PublicNote; }
            try
            {
                // SwitchOfflineCommand flips forced offline; the finally block runs it again only
                // while ForceOffline is still on.
                menu.SwitchOfflineCommand.Execute();
                Assert.True(connectivity.ForceOffline);
                // Renames entry 1001 on the server only; the offline read below must still show
                // the old name from the local store.
                lock (store.Sync) store.Entries.First(e => e.Id == 1001).Data["name"] = "Changed on the server";

                log.DayMinusClick.Execute(null);
                await AppFixture.WaitUntil(() => labour.Loaded && labour.HasEntries);
                Assert.Contains("Petr Dvorak", labour.LabourHeader.LabourEntries.Select(e => e.Name));

                log.TodayClick.Execute(null);
                await AppFixture.WaitUntil(() => labour.Loaded);
                // The command's task is kept and awaited after OK, since it ends only once the
                // note editor has closed.
                var saving = log.DayNoteCommand.ExecuteAsync();
                var note = await Next<DailyLogDayNoteViewModel>(app, null);
                note.PublicNote = "Written offline";
                await note.ButtonOKClick.ExecuteAsync();
                await saving;
                // Reads the day back from the local store only.
                var local = await diaryService.GetDiaryDayAsync(Mvx.IoCProvider.Resolve<JalvaTroState>().Diary, today, RequiredDataSource.Local);
                Assert.Equal("Written offline", local.PublicNote);
                // MetaDataChanged marks the day as changed locally, while the server still has no
                // note for today.
                Assert.Equal(EditState.MetaDataChanged, local.EditState);
                Assert.Null(serverNote());
            }
            finally
            {
                // Puts the entry's seeded name back on the server.
                lock (store.Sync) store.Entries.First(e => e.Id == 1001).Data["name"] = "Petr Dvorak";
                if (connectivity.ForceOffline) menu.SwitchOfflineCommand.Execute();
            }
            // Back online the kept change goes to the server with the next refresh; the note is then cleared again.
            log.RefreshData.Execute(null);
            // Waits for the refresh to carry the offline note to the server.
            await AppFixture.WaitUntil(() => serverNote() == "Written offline");
            var clearing = log.DayNoteCommand.ExecuteAsync();
            var clear = await Next<DailyLogDayNoteViewModel>(app, null);
            // A null note clears it; being online, the server's note is already null when the
            // editor's command finishes.
            clear.PublicNote = null;
            await clear.ButtonOKClick.ExecuteAsync();
            await clearing;
            Assert.Null(serverNote());
        }
    }
}
