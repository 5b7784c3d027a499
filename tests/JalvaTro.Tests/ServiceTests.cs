/*
 * Checks how LabourService picks between the server and the user's local SQLite store for each
 * RequiredDataSource mode, and the labour daily log's multiselect delete. Each test signs in,
 * opens the user's database through Home's SelectProjectCommand, and looks up the labour section
 * through the diary and section services. Offline cases either cut simulated connectivity or set
 * the app's ForceOffline switch, and always undo it. Further tests follow an entry created offline
 * to its local negative id and its replacement once created on the server, and hammer the local
 * store with concurrent writes. Tests remove the entries they add, since the fixture is shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Core.OfflineDataProvider;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data.Classes;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.ViewModels;
using JalvaTro.Core.Utils;
using JalvaTro.Data;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Plugin.Connectivity;
using Xunit;

namespace JalvaTro.Tests
{
    /// <summary>
    /// The data-source choice of LabourService (as the app registers it) on the signed-in user's own SQLite file, and
    /// the multiselect delete of the labour daily log. Labour section 101 of diary 10 in project 1.
    /// </summary>
    [Collection("app")]
    public class ServiceTests
    {
        readonly AppFixture app;

        public ServiceTests(AppFixture app) { this.app = app; }

        /// <summary>
        /// Resolves from the IoC container on every call, so it always gets the current
        /// registration.
        /// </summary>
        static T Get<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

        /// <summary>
        /// Midnight of the current UTC date moved back: Day(0) is today and Day(1) yesterday.
        /// </summary>
        static DateTime Day(int daysAgo) => DateTime.UtcNow.Date.AddDays(-daysAgo);

        /// <summary>Signed in, with the user's database opened the way the app opens it (Home's SelectProjectCommand).</summary>
        async Task<Section> Labour()
        {
            // Selecting the project opens the user's database the way the app does; Home then
            // returns to the home screen before the services are used.
            await (await app.SignedInHome()).SelectProjectCommand.ExecuteAsync();
            await app.Home();
            // Diary and sections come from the server, so the returned section is current.
            var diary = await Get<IDiaryService>().GetDiaryAsync(1, 10, RequiredDataSource.Server);
            return (await Get<ISectionService>().GetSectionsListAsync(diary, RequiredDataSource.Server)).Single(s => s.Id == 101);
        }

        /// <summary>Runs the action with the device offline, or with the app's own force-offline switch on.</summary>
        static async Task Offline(Func<Task> action, bool forceOffline = false)
        {
            var connectivity = Get<ConnectivityService>();
            // The previous ForceOffline value is kept so it is restored as it was, not just
            // switched off.
            var forced = connectivity.ForceOffline;
            if (forceOffline) connectivity.ForceOffline = true;
            else CrossConnectivity.SetConnected(false);
            try { await action(); }
            finally
            {
                if (forceOffline) connectivity.ForceOffline = forced;
                else CrossConnectivity.SetConnected(true);
            }
        }

        /// <summary>
        /// Sorted ids make comparisons independent of the order the server or local store returns
        /// entries in.
        /// </summary>
        static int[] Ids(LabourHeader header) => header.LabourEntries.Select(e => e.Id).OrderBy(i => i).ToArray();

        [Fact]
        public async Task ServerDataIsRefusedOffline()
        {
            await app.OnUiThread();
            var section = await Labour();
            var labour = Get<ILabourService>();
            await Offline(async () =>
            {
                // Server mode refuses both reads and writes offline with NotConnectedException
                // instead of turning to the local store.
                await Assert.ThrowsAsync<NotConnectedException>(() => labour.GetHeaderAsync(section, Day(1), RequiredDataSource.Server));
                await Assert.ThrowsAsync<NotConnectedException>(() => labour.CreateEntryAsync(section, Day(1), new LabourEntry { Name = "Nobody" }, RequiredDataSource.Server));
            });
        }

        [Fact]
        public async Task LocalReadsOnlyTheLocalStoreAndLocalFirstFallsBackToTheServer()
        {
            await app.OnUiThread();
            var section = await Labour();
            var labour = Get<ILabourService>();
            // Clears the day locally, so only the server holds it.
            await labour.DeleteLocalDayDataAsync(section, Day(1));

            // Local mode looks nowhere else, so the empty local store gives
            // NotFoundOfflineException.
            await Assert.ThrowsAsync<NotFoundOfflineException>(() => labour.GetHeaderAsync(section, Day(1), RequiredDataSource.Local));
            // LocalFirst, finding nothing locally, takes the server's seeded header with entries
            // 1001 and 1002 and description "Shift A".
            var fromServer = await labour.GetHeaderAsync(section, Day(1), RequiredDataSource.LocalFirst);
            Assert.Equal(new[] { 1001, 1002 }, Ids(fromServer));
            Assert.Equal("Shift A", fromServer.Description);
        }

        /// <summary>
        /// Runs once with simulated disconnection and once with the app's ForceOffline switch.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ServerFirstReadsTheServerOnlineAndTheLocalStoreOffline(bool forceOffline)
        {
            await app.OnUiThread();
            var section = await Labour();
            var labour = Get<ILabourService>();
            await labour.DeleteLocalDayDataAsync(section, Day(1));
            // With no local copy, ServerFirst offline has nothing to read and throws
            // NotFoundOfflineException.
            await Offline(() => Assert.ThrowsAsync<NotFoundOfflineException>(() => labour.GetHeaderAsync(section, Day(1), RequiredDataSource.ServerFirst)), forceOffline);

            // The online read is what fills the local store: the same read offline afterwards
            // returns the same ids.
            Assert.Equal(new[] { 1001, 1002 }, Ids(await labour.GetHeaderAsync(section, Day(1), RequiredDataSource.ServerFirst)));

            await Offline(async () => Assert.Equal(new[] { 1001, 1002 }, Ids(await labour.GetHeaderAsync(section, Day(1), RequiredDataSource.ServerFirst))), forceOffline);
        }

        [Fact]
        public async Task AnEntryCreatedOfflineIsStoredAsNewUnderANegativeLocalId()
        {
            await app.OnUiThread();
            var section = await Labour();
            var labour = Get<ILabourService>();
            // The header is read first so the new entry can point to it through Header and
            // LabourHeaderId.
            var header = await labour.GetHeaderAsync(section, Day(1), RequiredDataSource.ServerFirst);
            LabourEntry created = null;
            try
            {
                await Offline(async () => created = await labour.CreateEntryAsync(section, Day(1),
                    new LabourEntry { Name = "Offline worker", Profession = "Welder", Hours = 5, Header = header, LabourHeaderId = header.Id }));

                // A negative id marks an entry that exists only locally.
                Assert.True(created.Id < 0);
                var stored = await labour.GetEntryAsync(created, section, Day(1), RequiredDataSource.Local);
                Assert.Equal((EditState.New, "Offline worker"), (stored.EditState, stored.Name));
                Assert.Contains(created.Id, await labour.GetLocalChangedEntriesId(section, Day(1)));
                // Nothing reaches the server while offline.
                Assert.DoesNotContain(app.Server.Store.Entries, e => (string)e.Data["name"] == "Offline worker");
            }
            finally
            {
                // Deleted locally only, since the entry never reached the server.
                if (created != null) await labour.DeleteEntryAsync(section, Day(1), created, RequiredDataSource.Local);
            }
        }

        [Fact]
        public async Task AnOfflineEntryCreatedOnTheServerLaterReplacesItsLocalCopy()
        {
            await app.OnUiThread();
            var section = await Labour();
            var labour = Get<ILabourService>();
            var header = await labour.GetHeaderAsync(section, Day(1), RequiredDataSource.ServerFirst);
            LabourEntry local = null, created = null;
            try
            {
                await Offline(async () => local = await labour.CreateEntryAsync(section, Day(1),
                    new LabourEntry { Name = "Late worker", Header = header, LabourHeaderId = header.Id }));
                // The local id is kept because creating on the server gives the entry a new one.
                var localId = local.Id;

                created = await labour.CreateEntryAsync(section, Day(1), local, RequiredDataSource.Server);

                Assert.True(created.Id > 0);
                Assert.Contains(app.Server.Store.Entries, e => e.Id == created.Id && (string)e.Data["name"] == "Late worker");
                Assert.Equal(EditState.Unchanged, (await labour.GetEntryAsync(created, section, Day(1), RequiredDataSource.Local)).EditState);
                // The entry under its old local id is gone; any exception counts, as its exact
                // type is not asserted.
                await Assert.ThrowsAnyAsync<Exception>(() => labour.GetEntryAsync(new LabourEntry { Id = localId }, section, Day(1), RequiredDataSource.Local));
                Assert.DoesNotContain(localId, await labour.GetLocalChangedEntriesId(section, Day(1)));
            }
            finally
            {
                // Deleted on the server once created there; otherwise the local copy is removed.
                if (created != null) await labour.DeleteEntryAsync(section, Day(1), created, RequiredDataSource.Server);
                else if (local != null) await labour.DeleteEntryAsync(section, Day(1), local, RequiredDataSource.Local);
            }
        }

        /// <summary>
        /// As the section pages refresh at once when a diary opens: the days and the other entries (with their marks) go
        /// to the store together, on the connection the app opened. It takes them one after another and stays writable.
        /// </summary>
        [Fact]
        public async Task OverlappingWritesLeaveTheLocalStoreWritable()
        {
            await app.OnUiThread();
            var section = await Labour();
            var other = (await Get<ISectionService>().GetSectionsListAsync(section.Diary, RequiredDataSource.Local)).Single(s => s.Id == 105);
            var header = await Get<IOtherService>().GetOtherHeaderAsync(other, Day(1), RequiredDataSource.Server);
            var days = Get<IDiaryOfflineService>();
            var others = Get<IOtherOfflineService>();
            // 400 thread-pool tasks: even indexes store a day among 30 dates (Day(i % 30), so each
            // date is written several times) and odd ones store the other section's header
            // entries, all on the same local store.
            await Task.WhenAll(Enumerable.Range(0, 400).Select(i => Task.Run(() => i % 2 == 0
                ? days.StoreDiaryDayAsync(new Day { DiaryId = section.Diary.Id, Date = Day(i % 30) })
                : others.StoreHeaderEntriesAsync(header))));

            // Day(40) lies outside the 0 to 29 range written above, so a single stored day
            // afterwards shows the store still accepts writes.
            await days.StoreDiaryDayAsync(new Day { DiaryId = section.Diary.Id, Date = Day(40) });
            Assert.Single(await days.GetDiaryDaysAsync(section.Diary, Day(40), Day(40)));
        }

        [Fact]
        public async Task TheSelectedEntriesOfTheLabourDailyLogAreDeleted()
        {
            await app.OnUiThread();
            var section = await Labour();
            var api = Get<ILabourApiService>();
            var state = Get<JalvaTroState>();
            var date = Day(4);
            var ids = new List<int>();
            foreach (var name in new[] { "First", "Second", "Kept" })
                ids.Add(await api.PostCreateEntryAsync(section, date, new LabourEntry { Name = name }));
            // An entry of another member (Eva), which the signed-in user may not delete.
            var store = app.Server.Store;
            var others = new ApiServer.EntryRec { DiaryId = 10, SectionId = 101, Date = date, AuthorId = 2, Data = new Newtonsoft.Json.Linq.JObject { ["name"] = "Eva's worker" } };
            // The id is taken with NextId under the Sync lock, so the added entry gets its own id
            // in the shared store.
            lock (store.Sync) { others.Id = store.NextId(); store.Entries.Add(others); }
            ids.Add(others.Id);
            // The state's project, diary and date are saved for the finally to put back.
            var (project, diary, day) = (state.Project, state.Diary, state.Date);
            try
            {
                // As DiaryListViewModel opens a diary: the state's diary and day, then the daily log with its sections.
                state.Project = await Get<IProjectService>().GetProjectAsync(1);
                state.Diary = section.Diary;
                state.Diary.Sections = await Get<ISectionService>().GetSectionsListAsync(section.Diary);
                foreach (var s in state.Diary.Sections) s.Diary = section.Diary;
                state.Date = date;
                await Get<IMvxNavigationService>().Navigate<DailyLogFragmentViewModel, List<Section>>(state.Diary.Sections);
                await AppFixture.WaitUntil(() => app.Shown<DailyLogFragmentViewModel>() != null);
                // As DeltaMvxFragmentPagerAdapter.GetItem builds the labour page.
                var log = (LabourDailyLogViewModel)Get<IMvxViewModelLoader>().LoadViewModel(new MvxViewModelRequest(typeof(LabourDailyLogViewModel), null, null), null, null);
                log.DailyLogFragmentViewModel = app.Shown<DailyLogFragmentViewModel>();
                log.Section = state.Diary.Sections.Single(s => s.Id == 101);
                // Refreshing must succeed and list all four entries, including the other member's.
                Assert.True(await log.RefreshDataRequestAsync(true));
                Assert.Equal(ids, log.MappedEntryList.Select(e => e.Id).OrderBy(i => i));

                log.MultiselectMode = true;
                // Selects every entry but "Kept" (ids[2]): First, Second and the other member's
                // entry, three in all.
                foreach (var item in log.MappedEntryList.Where(e => e.Id != ids[2]).ToList())
                    await log.ItemClickedCommand.ExecuteAsync(item);
                Assert.Equal(3, log.GetSelectedIdList().Count);
                // Only two of the three are deleted, since the other member's entry may not be
                // removed by the signed-in user.
                Assert.Equal(2, await log.DeleteSelected(log.GetSelectedIdList().ToList()));

                var left = new[] { ids[2], others.Id };
                Assert.Equal(left, log.MappedEntryList.Select(e => e.Id).OrderBy(i => i));
                // Entries not stored locally yet go to the server at once (LocalFirst's fallback); the others stay.
                lock (store.Sync) Assert.Equal(left, store.Entries.Where(e => ids.Contains(e.Id)).Select(e => e.Id).OrderBy(i => i));
            }
            finally
            {
                // As the app does before it opens another daily log: the pages stop listening.
                Get<IMvxMessenger>().Publish(new DeltaDataUpdatedMessage(this, "DailyLogClose"));
                state.Date = day;
                (state.Project, state.Diary) = (project, diary);
                // Clears every entry this test added from the server store, whether or not it was
                // deleted.
                lock (store.Sync) store.Entries.RemoveAll(e => ids.Contains(e.Id));
                await app.Home();
            }
        }
    }
}
