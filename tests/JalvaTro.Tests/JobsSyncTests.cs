/*
 * Drives offline editing and syncing of diary 11 in project 1 against the fixture's in-memory API
 * server, then checks the server store and the labour service's local copy. A typical test opens a
 * day's labour section through SyncJobSteps.Section and saves entries online with SaveLabour. It
 * then cuts the connection through the menu's offline switch, ConnectivityService.ForceOffline or
 * CrossConnectivity.SetConnected, and edits offline. Some tests also change the server store
 * directly before Home's SyncCommand runs. They wait until the command stops running and
 * LocalChangesCount is zero. Each test uses days weeks back that no other test here uses, because
 * ServerEntry looks entries up by diary, day and name in a store that all tests share. Offline
 * flags, the server-priority setting and the fake dialog answers are restored in finally.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AndroidX.ViewPager.Widget;
using GalroVan.Core.Classes;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using JalvaTro.Droid.Fragments;
using MvvmCross;
using MvvmCross.Commands;
using Plugin.Connectivity;
using Plugin.Settings.Abstractions;
using Xunit;

namespace JalvaTro.Tests
{
    /// <summary>
    /// Shares the AppFixture, and so the app and the server store, with the other collection
    /// members, which run one at a time.
    /// </summary>
    [Collection("app")]
    public class JobsSyncTests
    {
        readonly AppFixture app;

        public JobsSyncTests(AppFixture app) { this.app = app; }

        [Fact]
        public async Task EntriesAddedAndEditedOfflineArePushedBySyncFromHome()
        {
            await app.OnUiThread();
            // The day lies 21 days back; each test in this file picks a different day.
            var day = DateTime.UtcNow.Date.AddDays(-21);
            // Section type 1 is the labour tab, as the generic argument says.
            var labour = await SyncJobSteps.Section<LabourDailyLogViewModel>(app, 11, day, 1);
            await SaveLabour(labour, null, "Mason");
            // The online save created a server record; its Id is later used to find the same entry
            // on the device.
            var mason = ServerEntry(day, "Mason");
            var menu = app.Shown<MenuViewModel>();
            var connectivity = Mvx.IoCProvider.Resolve<ConnectivityService>();
            menu.SwitchOfflineCommand.Execute();
            try
            {
                // The menu switch forces the app offline even though the device reports that it is
                // connected.
                Assert.False(connectivity.IsConnected());
                await SaveLabour(labour, null, "Carpenter");
                await SaveLabour(labour, labour.MappedEntryList.Single(x => x.Id == mason.Id), "Mason foreman");
                Assert.Null(ServerEntry(day, "Carpenter"));
                // Nothing reaches the server while offline: the new entry is missing and the
                // edited one still has its old name.
                Assert.Equal("Mason", (string)ServerEntry(day, "Mason")?.Data["name"]);

                var home = await app.Home();
                await AppFixture.WaitUntil(() => home.LocalChangesCount > 0);
                // The same menu command toggles back online.
                menu.SwitchOfflineCommand.Execute();
                Assert.True(connectivity.IsConnected());
                var shown = new System.Collections.Concurrent.ConcurrentQueue<object>();
                // Records every view model shown during the sync, to check afterwards that the
                // sync-projects screen appeared.
                EventHandler<MvvmCross.Platforms.Android.Presenters.MvxShownView> onShown = (_, v) => shown.Enqueue(v.ViewModel);
                app.Presenter.ViewShown += onShown;
                // The command is not awaited; the polls below watch the server store and the
                // command's state instead.
                _ = home.SyncCommand.ExecuteAsync();
                await AppFixture.WaitUntil(() => ServerEntry(day, "Carpenter") != null && ServerEntry(day, "Mason foreman") != null);
                await AppFixture.WaitUntil(() => !home.SyncCommand.IsRunning && home.LocalChangesCount == 0);
                app.Presenter.ViewShown -= onShown;
                Assert.Contains(shown, v => v is SyncProjectsViewModel);
                // The offline edit must update the existing server record, keeping its id, not
                // create a new one.
                Assert.Equal(mason.Id, ServerEntry(day, "Mason foreman").Id);
                // Exactly two entries: the edited one and the new Carpenter entry, so the sync
                // created no duplicate.
                lock (app.Server.Store.Sync) Assert.Equal(2, app.Server.Store.Entries.Count(e => e.DiaryId == 11 && e.Date == day && e.SectionId == 111));
            }
            finally
            {
                connectivity.ForceOffline = false;
                CrossConnectivity.SetConnected(true);
            }
        }

        [Fact]
        public async Task ADescriptionWrittenOfflineIsSyncedToAServerHeaderThatHasNone()
        {
            await app.OnUiThread();
            var day = DateTime.UtcNow.Date.AddDays(-23);
            var labour = await SyncJobSteps.Section<LabourDailyLogViewModel>(app, 11, day, 1);
            await SaveLabour(labour, null, "Mason");
            // The server's header for this day starts with no description.
            Assert.Null(app.ServerHeader(labour.Section.Id, day).Description);
            var menu = app.Shown<MenuViewModel>();
            var connectivity = Mvx.IoCProvider.Resolve<ConnectivityService>();
            menu.SwitchOfflineCommand.Execute();
            try
            {
                // Detail returns the opened editor and a task that completes once the editor has
                // saved and closed.
                var (editor, saved) = await app.Detail<DailyLogDescriptionViewModel>(() => labour.ShowDescriptionViewModelAsync.ExecuteAsync());
                editor.Description = "Walls of the north wing";
                await editor.ButtonOKClick.ExecuteAsync();
                // Waits for the save to finish before Home counts the local changes.
                await saved;
                var home = await app.Home();
                await AppFixture.WaitUntil(() => home.LocalChangesCount > 0);
                menu.SwitchOfflineCommand.Execute();
                _ = home.SyncCommand.ExecuteAsync();
                await AppFixture.WaitUntil(() => !home.SyncCommand.IsRunning && home.LocalChangesCount == 0);
                // The description written offline must arrive in the header that had none.
                Assert.Equal("Walls of the north wing", app.ServerHeader(labour.Section.Id, day).Description);
            }
            finally
            {
                connectivity.ForceOffline = false;
            }
        }

        [Fact]
        public async Task AConflictShowsBothVersionsKeepingLocalSendsItDroppingTakesTheServers()
        {
            await app.OnUiThread();
            var day = DateTime.UtcNow.Date.AddDays(-22);
            var labour = await SyncJobSteps.Section<LabourDailyLogViewModel>(app, 11, day, 1);
            await SaveLabour(labour, null, "Welder");
            await SaveLabour(labour, null, "Painter");
            var welder = ServerEntry(day, "Welder");
            var painter = ServerEntry(day, "Painter");
            var menu = app.Shown<MenuViewModel>();
            var connectivity = Mvx.IoCProvider.Resolve<ConnectivityService>();
            var settings = Mvx.IoCProvider.Resolve<ISettings>();
            // Reads the current sync-priority setting, defaulting to true, so finally can restore
            // it; false makes the sync ask about each conflict.
            var priority = settings.GetValueOrDefault(GlobalSettings.ServerSyncPriorityPreference, true);
            settings.AddOrUpdateValue(GlobalSettings.ServerSyncPriorityPreference, false);
            menu.SwitchOfflineCommand.Execute();
            try
            {
                await SaveLabour(labour, labour.MappedEntryList.Single(x => x.Id == welder.Id), "Welder local");
                await SaveLabour(labour, labour.MappedEntryList.Single(x => x.Id == painter.Id), "Painter local");
                // Meanwhile another author changes both entries on the server.
                lock (app.Server.Store.Sync)
                    foreach (var (e, name) in new[] { (welder, "Welder server"), (painter, "Painter server") })
                    {
                        e.Data["name"] = name;
                        e.UpdatedAt = e.UpdatedAt.AddMinutes(1);
                    }

                var home = await app.Home();
                await AppFixture.WaitUntil(() => home.LocalChangesCount > 0);
                menu.SwitchOfflineCommand.Execute();
                _ = home.SyncCommand.ExecuteAsync();
                // Two conflicts are expected, one per entry, and their order is not assumed.
                for (var shownConflicts = 0; shownConflicts < 2; shownConflicts++)
                {
                    // Waits until a compare screen lists both versions.
                    await AppFixture.WaitUntil(() => app.Shown<LabourSyncCompareEntryViewModel>()?.MappedEntryList?.Count == 2);
                    var compare = app.Shown<LabourSyncCompareEntryViewModel>();
                    // The compare screen lists the server version first and the local version
                    // second.
                    var (server, local) = (compare.MappedEntryList[0], compare.MappedEntryList[1]);
                    // Pairs the versions: for example, "Welder local" with "local" replaced gives
                    // "Welder server", which must be the server text.
                    Assert.Equal(local.TextField1.Replace("local", "server"), server.TextField1);
                    Assert.EndsWith("local", local.TextField1);
                    // The welder's local version is kept, the painter's dropped.
                    await compare.ItemClickedCommand.ExecuteAsync(local.TextField1.StartsWith("Welder") ? local : server);
                    // Waits until this compare screen is replaced, before looking for the next
                    // one.
                    await AppFixture.WaitUntil(() => app.Shown<LabourSyncCompareEntryViewModel>() != compare);
                }
                await AppFixture.WaitUntil(() => !home.SyncCommand.IsRunning && home.LocalChangesCount == 0);
                // Keeping local sent the welder's name to the server; dropping the painter's
                // change left the server's name in place.
                Assert.Equal("Welder local", (string)welder.Data["name"]);
                Assert.Equal("Painter server", (string)painter.Data["name"]);
                var labourService = Mvx.IoCProvider.Resolve<ILabourService>();
                var section = labour.Section;
                // The dropped change is also replaced on the device by the server's version.
                Assert.Equal("Painter server", (await labourService.GetEntryAsync(new LabourEntry(painter.Id), section, day, RequiredDataSource.Local)).Name);
            }
            finally
            {
                connectivity.ForceOffline = false;
                CrossConnectivity.SetConnected(true);
                settings.AddOrUpdateValue(GlobalSettings.ServerSyncPriorityPreference, priority);
            }
        }

        /// <summary>
        /// Traced cases: with the device connected and not forced offline, the app is online.
        /// Forcing it offline makes it offline, unless exceptForceOffline ignores the force. A
        /// disconnected device is offline even when the force is ignored.
        /// </summary>
        [Theory]
        [InlineData(true, false, false, true)]
        [InlineData(true, true, false, false)]
        [InlineData(true, true, true, true)]
        [InlineData(false, false, true, false)]
        public void TheAppIsOnlineWhenTheDeviceIsConnectedAndNotForcedOffline(bool device, bool forceOffline, bool exceptForceOffline, bool online)
        {
            var connectivity = Mvx.IoCProvider.Resolve<ConnectivityService>();
            try
            {
                // Sets the device state first and the app flag second; the two are independent
                // inputs to IsConnected.
                CrossConnectivity.SetConnected(device);
                connectivity.ForceOffline = forceOffline;
                Assert.Equal(online, connectivity.IsConnected(exceptForceOffline));
            }
            finally
            {
                connectivity.ForceOffline = false;
                CrossConnectivity.SetConnected(true);
            }
        }

        [Fact]
        public async Task SyncFromHomeWhileTheDeviceIsOfflineIsRefusedAndKeepsTheChanges()
        {
            await app.OnUiThread();
            var day = DateTime.UtcNow.Date.AddDays(-24);
            var labour = await SyncJobSteps.Section<LabourDailyLogViewModel>(app, 11, day, 1);
            // Here the device itself is reported disconnected, unlike tests that only force the
            // app offline.
            CrossConnectivity.SetConnected(false);
            try
            {
                await SaveLabour(labour, null, "Glazier");
                var home = await app.Home();
                await AppFixture.WaitUntil(() => home.LocalChangesCount > 0);
                // Snapshots the dialog count, so only the alert from this sync attempt is checked.
                var shown = UserDialogs.Shown.Count;
                // Awaited here, because a refused sync ends at once after alerting.
                await home.SyncCommand.ExecuteAsync();
                lock (UserDialogs.Shown)
                    Assert.Contains(UserDialogs.Shown.Skip(shown), d => d.Kind == "Alert" && d.Message == CoreResourceManager.GetResourceString("sync_CanNotInOffline"));
                // The refused sync must keep the pending changes and send nothing.
                Assert.True(home.LocalChangesCount > 0);
                Assert.Null(ServerEntry(day, "Glazier"));

                CrossConnectivity.SetConnected(true);
                // After reconnecting, the same command pushes the kept change.
                _ = home.SyncCommand.ExecuteAsync();
                await AppFixture.WaitUntil(() => ServerEntry(day, "Glazier") != null && !home.SyncCommand.IsRunning && home.LocalChangesCount == 0);
            }
            finally { CrossConnectivity.SetConnected(true); }
        }

        [Fact]
        public async Task WithServerPriorityAConflictingLocalChangeIsDroppedWithoutAsking()
        {
            await app.OnUiThread();
            var day = DateTime.UtcNow.Date.AddDays(-25);
            var labour = await SyncJobSteps.Section<LabourDailyLogViewModel>(app, 11, day, 1);
            await SaveLabour(labour, null, "Plumber");
            var plumber = ServerEntry(day, "Plumber");
            var connectivity = Mvx.IoCProvider.Resolve<ConnectivityService>();
            var settings = Mvx.IoCProvider.Resolve<ISettings>();
            var priority = settings.GetValueOrDefault(GlobalSettings.ServerSyncPriorityPreference, true);
            // Server priority is set to true, so a conflict is decided without asking the user.
            settings.AddOrUpdateValue(GlobalSettings.ServerSyncPriorityPreference, true);
            // Forces the app offline directly, without going through the menu switch.
            connectivity.ForceOffline = true;
            try
            {
                await SaveLabour(labour, labour.MappedEntryList.Single(x => x.Id == plumber.Id), "Plumber local");
                // The server copy is renamed and made one minute newer under the store lock.
                lock (app.Server.Store.Sync)
                {
                    plumber.Data["name"] = "Plumber server";
                    plumber.UpdatedAt = plumber.UpdatedAt.AddMinutes(1);
                }
                var home = await app.Home();
                await AppFixture.WaitUntil(() => home.LocalChangesCount > 0);
                connectivity.ForceOffline = false;
                var compares = 0;
                // Counts compare screens; with server priority none may appear.
                EventHandler<MvvmCross.Platforms.Android.Presenters.MvxShownView> onShown = (_, v) => { if (v.ViewModel is LabourSyncCompareEntryViewModel) compares++; };
                app.Presenter.ViewShown += onShown;
                var shown = UserDialogs.Shown.Count;
                _ = home.SyncCommand.ExecuteAsync();
                await AppFixture.WaitUntil(() => !home.SyncCommand.IsRunning && home.LocalChangesCount == 0);
                app.Presenter.ViewShown -= onShown;
                Assert.Equal(0, compares);
                lock (UserDialogs.Shown)
                    Assert.Contains(UserDialogs.Shown.Skip(shown), d => d.Kind == "Toast" && d.Message == CoreResourceManager.GetResourceString("sync_ServerRewriteLocalChanges"));
                Assert.Equal("Plumber server", (string)plumber.Data["name"]);
                // The local copy is overwritten with the server's name too.
                Assert.Equal("Plumber server", (await Mvx.IoCProvider.Resolve<ILabourService>().GetEntryAsync(new LabourEntry(plumber.Id), labour.Section, day, RequiredDataSource.Local)).Name);
            }
            finally
            {
                connectivity.ForceOffline = false;
                settings.AddOrUpdateValue(GlobalSettings.ServerSyncPriorityPreference, priority);
            }
        }

        /// <summary>
        /// 29 days back keeps the local version; 30 days back drops it. The two cases use different
        /// days, so their entries do not collide.
        /// </summary>
        [Theory]
        [InlineData(-29, true)]
        [InlineData(-30, false)]
        public async Task AnEntryChangedLocallyAndDeletedOnTheServerIsSentAgainOrDropped(int daysBack, bool keepLocal)
        {
            await app.OnUiThread();
            var day = DateTime.UtcNow.Date.AddDays(daysBack);
            var labour = await SyncJobSteps.Section<LabourDailyLogViewModel>(app, 11, day, 1);
            await SaveLabour(labour, null, "Electrician");
            var electrician = ServerEntry(day, "Electrician");
            var connectivity = Mvx.IoCProvider.Resolve<ConnectivityService>();
            var settings = Mvx.IoCProvider.Resolve<ISettings>();
            var priority = settings.GetValueOrDefault(GlobalSettings.ServerSyncPriorityPreference, true);
            settings.AddOrUpdateValue(GlobalSettings.ServerSyncPriorityPreference, false);
            connectivity.ForceOffline = true;
            try
            {
                await SaveLabour(labour, labour.MappedEntryList.Single(x => x.Id == electrician.Id), "Electrician local");
                // Deleting the record on the server while the device holds a local edit creates
                // the conflict.
                lock (app.Server.Store.Sync) app.Server.Store.Entries.Remove(electrician);
                var home = await app.Home();
                await AppFixture.WaitUntil(() => home.LocalChangesCount > 0);
                connectivity.ForceOffline = false;
                _ = home.SyncCommand.ExecuteAsync();
                await AppFixture.WaitUntil(() => app.Shown<LabourSyncCompareEntryViewModel>()?.MappedEntryList?.Count == 2);
                var compare = app.Shown<LabourSyncCompareEntryViewModel>();
                var (server, local) = (compare.MappedEntryList[0], compare.MappedEntryList[1]);
                // The server side of the compare screen shows the deleted-on-server text in place
                // of an entry name.
                Assert.Equal(CoreResourceManager.GetResourceString("sync_EntryIsDeletedOnServer"), server.TextField1);
                Assert.Equal("Electrician local", local.TextField1);
                if (keepLocal)
                {
                    // The first try to send it fails (the connection drops); the user stays to solve the conflict, and
                    // the local copy is kept.
                    connectivity.ForceOffline = true;
                    // A confirmation shown during that failed attempt is answered no, which keeps
                    // the user on the compare screen.
                    UserDialogs.ConfirmAnswer = false;
                    await compare.ItemClickedCommand.ExecuteAsync(local);
                    UserDialogs.ConfirmAnswer = true;
                    connectivity.ForceOffline = false;
                    // After the failed attempt, the local edit is still on the device.
                    Assert.Equal("Electrician local", (await Mvx.IoCProvider.Resolve<ILabourService>().GetEntryAsync(new LabourEntry(electrician.Id), labour.Section, day, RequiredDataSource.Local)).Name);
                }
                // The compare screen is still shown, so this second choice is made on the same
                // screen.
                await compare.ItemClickedCommand.ExecuteAsync(keepLocal ? local : server);
                await AppFixture.WaitUntil(() => !home.SyncCommand.IsRunning && home.LocalChangesCount == 0);
                // Only keeping local puts the entry back on the server.
                Assert.Equal(keepLocal, ServerEntry(day, "Electrician local") != null);
            }
            finally
            {
                UserDialogs.ConfirmAnswer = true;
                connectivity.ForceOffline = false;
                settings.AddOrUpdateValue(GlobalSettings.ServerSyncPriorityPreference, priority);
            }
        }

        /// <summary>
        /// For the 28-days-back case the entry still exists on the server; for the 31-days-back
        /// case it is removed there before the sync.
        /// </summary>
        [Theory]
        [InlineData(-28, false)]
        [InlineData(-31, true)]
        public async Task AnEntryDeletedOfflineIsDeletedOnTheServerBySync(int daysBack, bool goneOnServer)
        {
            await app.OnUiThread();
            var day = DateTime.UtcNow.Date.AddDays(daysBack);
            var labour = await SyncJobSteps.Section<LabourDailyLogViewModel>(app, 11, day, 1);
            await SaveLabour(labour, null, "Scaffolder");
            var scaffolder = ServerEntry(day, "Scaffolder");
            var connectivity = Mvx.IoCProvider.Resolve<ConnectivityService>();
            connectivity.ForceOffline = true;
            try
            {
                // A long click selects the entry for deletion.
                labour.ItemLongClickedCommand.Execute(labour.MappedEntryList.Single(x => x.Id == scaffolder.Id));
                // DeleteSelected returns how many entries it deleted; exactly one was selected.
                Assert.Equal(1, await labour.DeleteSelected(labour.GetSelectedIdList().ToList()));
                Assert.DoesNotContain(labour.MappedEntryList, x => x.Id == scaffolder.Id);
                // Deleting offline leaves the server record in place until the sync runs.
                Assert.NotNull(ServerEntry(day, "Scaffolder"));
                if (goneOnServer)
                    lock (app.Server.Store.Sync) app.Server.Store.Entries.Remove(scaffolder);

                var home = await app.Home();
                await AppFixture.WaitUntil(() => home.LocalChangesCount > 0);
                connectivity.ForceOffline = false;
                _ = home.SyncCommand.ExecuteAsync();
                if (!goneOnServer)
                    await AppFixture.WaitUntil(() => ServerEntry(day, "Scaffolder") == null && !home.SyncCommand.IsRunning && home.LocalChangesCount == 0);
                else
                {
                    // The sync sends the entry again; the copy kept on the device is the server's new one.
                    await AppFixture.WaitUntil(() => ServerEntry(day, "Scaffolder") != null && !home.SyncCommand.IsRunning && home.LocalChangesCount == 0);
                    var sent = ServerEntry(day, "Scaffolder");
                    // The entry sent again got a new server id.
                    Assert.NotEqual(scaffolder.Id, sent.Id);
                    // The device's copy now carries that new id and the same name.
                    Assert.Equal("Scaffolder", (await Mvx.IoCProvider.Resolve<ILabourService>().GetEntryAsync(new LabourEntry(sent.Id), labour.Section, day, RequiredDataSource.Local)).Name);
                }
            }
            finally { connectivity.ForceOffline = false; }
        }

        [Fact]
        public async Task ChangesOnTwoDaysLockedOnTheServerAreEachAskedForAndDropped()
        {
            await app.OnUiThread();
            var (first, second) = (DateTime.UtcNow.Date.AddDays(-32), DateTime.UtcNow.Date.AddDays(-33));
            // Opens the labour section on the later of the two days first; the first day is
            // selected on the same log afterwards.
            await SyncJobSteps.Section<LabourDailyLogViewModel>(app, 11, second, 1);
            var log = app.Shown<DailyLogFragmentViewModel>();
            // Switches to the plant page and back to labour before changing the day.
            await app.Page<PlantDailyLogViewModel>(log);
            await app.Page<LabourDailyLogViewModel>(log);
            await Day(log, first);
            var connectivity = Mvx.IoCProvider.Resolve<ConnectivityService>();
            var settings = Mvx.IoCProvider.Resolve<ISettings>();
            var priority = settings.GetValueOrDefault(GlobalSettings.ServerSyncPriorityPreference, true);
            settings.AddOrUpdateValue(GlobalSettings.ServerSyncPriorityPreference, false);
            // The drop-changes label is the answer the handler below gives to most action sheets.
            var drop = CoreResourceManager.GetResourceString("sync_DropChangesOption");
            // After "resolve conflicts", the first locked day's question is dismissed once, then each day's changes
            // are dropped.
            var answers = new System.Collections.Generic.Queue<string>(new[] { "", drop });
            // On each action sheet shown, sets the answer from the queue: an empty string once,
            // then the drop label, and drop for every sheet after the queue is empty. Together
            // with the solve-conflicts answer set before the sync, this gives the sequence that
            // the comment above describes.
            Action<ShownDialog> answer = d => { if (d.Kind == "ActionSheet") UserDialogs.ActionSheetAnswer = answers.Count > 0 ? answers.Dequeue() : drop; };
            connectivity.ForceOffline = true;
            try
            {
                // Roofer is saved on the first day.
                await SaveLabour((LabourDailyLogViewModel)log.ActiveViewModel, null, "Roofer");
                await Day(log, second);
                // Tiler is saved on the second day, in the same labour section.
                await SaveLabour((LabourDailyLogViewModel)log.ActiveViewModel, null, "Tiler");
                var plant = await app.Page<PlantDailyLogViewModel>(log);
                // A plant entry, Hoist, is also added on the second day, so that day has changes
                // in two sections.
                var (detail, closed) = await app.Detail<PlantDetailViewModel>(() => plant.BaseActionCommand.ExecuteAsync());
                detail.PlantDetailName = "Hoist";
                await JobSteps.Ok(detail);
                await closed;
                lock (app.Server.Store.Sync)
                    foreach (var day in new[] { first, second })
                        app.Server.Store.Day(11, day, true).Lock = (int)Lock.PernamentLock;

                var home = await app.Home();
                await AppFixture.WaitUntil(() => home.LocalChangesCount > 0);
                connectivity.ForceOffline = false;
                var shown = UserDialogs.Shown.Count;
                // The first sheet shown by the sync is answered with the resolve-conflicts option.
                UserDialogs.ActionSheetAnswer = CoreResourceManager.GetResourceString("sync_SolveConflictsOption");
                UserDialogs.DialogShown += answer;
                _ = home.SyncCommand.ExecuteAsync();
                await AppFixture.WaitUntil(() => !home.SyncCommand.IsRunning && home.LocalChangesCount == 0);
                // Each section's day is asked for once, and the dismissed question once more.
                string Query(DateTime day) => string.Format(CoreResourceManager.GetResourceString("sync_ShowTemporaryLockWaitQuery"), day.ToShortDateString());
                lock (UserDialogs.Shown)
                {
                    var sheets = UserDialogs.Shown.Skip(shown).Where(d => d.Kind == "ActionSheet").ToList();
                    Assert.Contains(sheets, d => d.Title == Query(first));
                    // Three section-days carry changes (labour on both days, plant on the second),
                    // plus the dismissed question asked once more: 3 + 1 = 4.
                    Assert.Equal(4, sheets.Count(d => d.Title == Query(first) || d.Title == Query(second)));
                }
                // Dropped changes never reach the server: Roofer is absent and the plant section
                // has no entries on the second day.
                Assert.Null(ServerEntry(first, "Roofer"));
                Assert.Empty(app.ServerEntries(plant.Section.Id, second));
            }
            finally
            {
                UserDialogs.DialogShown -= answer;
                UserDialogs.ActionSheetAnswer = null;
                connectivity.ForceOffline = false;
                settings.AddOrUpdateValue(GlobalSettings.ServerSyncPriorityPreference, priority);
            }
        }

        [Fact]
        public async Task ADiaryWhoseSyncConflictIsLeftUnresolvedStaysClosedUntilItSyncs()
        {
            await app.OnUiThread();
            var day = DateTime.UtcNow.Date.AddDays(-34);
            var labour = await SyncJobSteps.Section<LabourDailyLogViewModel>(app, 11, day, 1);
            var connectivity = Mvx.IoCProvider.Resolve<ConnectivityService>();
            var settings = Mvx.IoCProvider.Resolve<ISettings>();
            var priority = settings.GetValueOrDefault(GlobalSettings.ServerSyncPriorityPreference, true);
            settings.AddOrUpdateValue(GlobalSettings.ServerSyncPriorityPreference, false);
            connectivity.ForceOffline = true;
            try
            {
                await SaveLabour(labour, null, "Stonemason");
                // Meanwhile the day is made non-working and locked on the server, so the entry can't be saved there.
                lock (app.Server.Store.Sync)
                {
                    // The server day is made non-working and permanently locked, so the offline
                    // entry can't be saved there.
                    var serverDay = app.Server.Store.Day(11, day, true);
                    serverDay.NonWorkingDay = true;
                    serverDay.Lock = (int)Lock.PernamentLock;
                }
                connectivity.ForceOffline = false;
                // Back online, opening the diary runs a sync first.
                var diaries = await SyncJobSteps.Diaries(app);
                var log0 = app.Shown<DailyLogFragmentViewModel>();
                // A fresh exception's message serves as the expected prefix of the
                // unresolved-conflict alert.
                var unresolved = new GalroVan.Core.Services.SyncServiceImplementations.DeltaSyncException().Message;
                diaries.DiaryClickCommand.Execute(diaries.FilteredDiaries.First(d => d.Id == 11));
                // Waits until the last dialog is that alert and loading has ended. On a timeout it
                // throws with the last 12 dialogs and the loading flag, to show what appeared
                // instead.
                try { await AppFixture.WaitUntil(() => UserDialogs.Shown.LastOrDefault() is ShownDialog d && d.Kind == "Alert" && d.Message.StartsWith(unresolved) && !UserDialogs.IsLoading); } catch { throw new Exception(string.Join("\n", UserDialogs.Shown.TakeLast(12)) + UserDialogs.IsLoading); }
                // The same log instance is still shown, so the diary stayed closed.
                Assert.Same(log0, app.Shown<DailyLogFragmentViewModel>());
                Assert.Null(ServerEntry(day, "Stonemason"));

                lock (app.Server.Store.Sync)
                    app.Server.Store.Day(11, day, false).Lock = 0;
                diaries.DiaryClickCommand.Execute(diaries.FilteredDiaries.First(d => d.Id == 11));
                // A new log instance shows that the diary opened this time.
                await AppFixture.WaitUntil(() => app.Shown<DailyLogFragmentViewModel>() is DailyLogFragmentViewModel l && l != log0);
                Assert.NotNull(ServerEntry(day, "Stonemason"));
            }
            finally
            {
                connectivity.ForceOffline = false;
                settings.AddOrUpdateValue(GlobalSettings.ServerSyncPriorityPreference, priority);
            }
        }

        /// <summary>Picks the day in the daily log and waits until the shown section page has loaded it.</summary>
        static async Task Day(DailyLogFragmentViewModel log, DateTime day)
        {
            log.SelectedDay = day;
            // Setting the day does not load it at once; the page also has to be the active one,
            // showing this date, with loading over.
            await AppFixture.WaitUntil(() => log.ActiveViewModel is DailyLogBaseViewModel t && log.Day?.Date == day && t.Loaded && !UserDialogs.IsLoading);
        }

        ApiServer.EntryRec ServerEntry(DateTime day, string name)
        {
            lock (app.Server.Store.Sync)
                return app.Server.Store.Entries.SingleOrDefault(e => e.DiaryId == 11 && e.Date == day && (string)e.Data["name"] == name);
        }

        /// <summary>A new labour entry (item null) or an edit of the item, saved through the detail screen's OK.</summary>
        async Task SaveLabour(LabourDailyLogViewModel labour, LabourEntryViewItem item, string name)
        {
            // Keeps the detail instance shown now, so the wait below can tell when a fresh detail
            // screen opens.
            var before = app.Shown<LabourDetailViewModel>();
            // The command that opens the detail is not awaited; the wait below tracks the detail
            // screen instead.
            _ = item == null ? labour.BaseActionCommand.ExecuteAsync() : labour.ItemClickedCommand.ExecuteAsync(item);
            await AppFixture.WaitUntil(() => app.Shown<LabourDetailViewModel>() is LabourDetailViewModel d && d != before);
            var detail = app.Shown<LabourDetailViewModel>();
            detail.LabourDetailName = name;
            // ButtonOKClick is exposed with a wider type; the cast lets the save be awaited.
            await ((IMvxAsyncCommand)detail.ButtonOKClick).ExecuteAsync();
            // The save is complete once the detail screen is no longer the one shown.
            await AppFixture.WaitUntil(() => app.Shown<LabourDetailViewModel>() != detail);
        }
    }

    /// <summary>Steps from the app's start shared by the job tests.</summary>
    static class SyncJobSteps
    {
        /// <summary>Signs in and opens project 1's diary list.</summary>
        public static async Task<DiaryListViewModel> Diaries(AppFixture app)
        {
            var home = await app.SignedInHome();
            await home.SelectProjectCommand.ExecuteAsync();
            await AppFixture.WaitUntil(() => app.Shown<ProjectsListViewModel>()?.FilteredProjects?.Count > 0);
            var projects = app.Shown<ProjectsListViewModel>();
            // Keeps the diary list shown now, so the wait below can tell the list loaded for
            // project 1 from an earlier one.
            var diaries0 = app.Shown<DiaryListViewModel>();
            await projects.ProjectSelectedCommand.ExecuteAsync(projects.FilteredProjects.First(p => p.Id == 1));
            // Waits for a new list that already holds at least one diary.
            await AppFixture.WaitUntil(() => app.Shown<DiaryListViewModel>() != diaries0 && app.Shown<DiaryListViewModel>()?.FilteredDiaries?.Count > 0);
            return app.Shown<DiaryListViewModel>();
        }

        /// <summary>Signs in, opens project 1 and the diary, goes to the day and selects the section's tab.</summary>
        public static async Task<T> Section<T>(AppFixture app, int diaryId, DateTime day, int sectionType) where T : DailyLogBaseViewModel
        {
            var diaries = await Diaries(app);
            var log0 = app.Shown<DailyLogFragmentViewModel>();
            diaries.DiaryClickCommand.Execute(diaries.FilteredDiaries.First(d => d.Id == diaryId));
            // Waits for a new daily log instance, since an earlier test may have left one shown.
            await AppFixture.WaitUntil(() => app.Shown<DailyLogFragmentViewModel>() is DailyLogFragmentViewModel l && l != log0);
            var log = app.Shown<DailyLogFragmentViewModel>();
            // The day is set before a tab is chosen; the wait below checks that the page loaded
            // this day.
            log.SelectedDay = day;
            var view = (DailyLogFragmentView)app.Presenter.Shown.Last(s => s.ViewModel == log).View;
            // Waits until the fragment is resumed, so that its view exists before the pager is
            // looked up in it.
            await AppFixture.WaitUntil(() => view.IsResumed);
            var pager = view.View.FindViewById<ViewPager>(JalvaTro.Droid.Resource.Id.viewpager);
            // Moves the pager to the tab whose section type matches, the way a swipe would.
            pager.CurrentItem = log.Sections.FindIndex(s => (int)s.Type == sectionType);
            // The page is up when it has loaded that day's data.
            await AppFixture.WaitUntil(() => log.ActiveViewModel is T t && log.Day?.Date == day && t.Loaded && !UserDialogs.IsLoading);
            // The active page is already of type T, checked by the wait above.
            return (T)log.ActiveViewModel;
        }
    }
}
