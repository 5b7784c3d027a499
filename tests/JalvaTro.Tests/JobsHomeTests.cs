/*
 * Drives the home screen and the side menu through their view models against the fixture's test
 * server, and checks each command's effect on sign-in state, the per-user database, the shown
 * screens, the recorded dialogs and the recorded browser URL or started intents. Every test first
 * calls OnUiThread and then reaches a known screen through fixture helpers such as Home or
 * SignedInHome. Tests in the same xUnit collection share one AppFixture and run one at a time, so
 * each test that changes shared state restores it in finally, usually by signing in again. That
 * state includes connectivity, the confirm answer, the API address or the signed-in user.
 * SettledHome waits until Home's appearing work has finished, so that a sign-out that follows does
 * not race it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using JalvaTro.Core;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Core.Classes;
using JalvaTro.Core.DataProvider;
using JalvaTro.Core.Properties;
using JalvaTro.Core.ViewModels;
using JalvaTro.Core.ViewModels.Settings;
using MvvmCross;
using MvvmCross.Plugin.WebBrowser;
using Plugin.Connectivity;
using Xunit;

namespace JalvaTro.Tests
{
    /// <summary>Jobs of the home screen and the menu: sign in, register, sign out, home, settings, about, help, tickets.</summary>
    [Collection("app")]
    public class JobsHomeTests
    {
        readonly AppFixture app;

        public JobsHomeTests(AppFixture app) { this.app = app; }

        /// <summary>
        /// Signed in, with Home brought back by the menu and settled (its appearing opens the user's database and asks the
        /// trial state), so a sign-out that follows does not cut across it.
        /// </summary>
        internal static async Task<MenuViewModel> SettledHome(AppFixture app)
        {
            // Keeps the Home instance shown now, so the wait below can tell when the menu has
            // shown a fresh one.
            var before = await app.SignedInHome();
            await app.Shown<MenuViewModel>().ShowHomeCommand.ExecuteAsync();
            // Three conditions must all hold: a different Home instance, its recent-diary list
            // loaded (non-null, though it may be empty), and the trial-state flag set on
            // StartAppState.
            await AppFixture.WaitUntil(() => app.Shown<HomeViewModel>() is var home && home != before && home.LastDiaryList != null
                && Mvx.IoCProvider.Resolve<StartAppState>().UserExistCalled);
            // Reads the menu again from the presenter, so the caller gets whichever instance is on
            // screen after Home was reshown.
            return app.Shown<MenuViewModel>();
        }

        /// <summary>
        /// Takes the lock on the shared dialog log, then skips the first `since` entries so that
        /// only dialogs recorded after a snapshot count. With the default of zero, a dialog with
        /// the same message left over from an earlier test would also match.
        /// </summary>
        static bool Alerted(string message, int since = 0) { lock (UserDialogs.Shown) return UserDialogs.Shown.Skip(since).Any(d => d.Message == message); }

        [Fact]
        public async Task SignInOpensTheUsersDatabaseAndOfflineOnlyAlerts()
        {
            await app.OnUiThread();
            var home = await app.Home();
            // Signs in against the fixture server with the fixture's credentials.
            await home.LoginCommand.ExecuteAsync();
            Assert.True(home.IsAuthenticated);
            // Resolves the database context before Home settles, so the asserts below check the
            // same instance after it has switched to the signed-in user.
            var db = Mvx.IoCProvider.Resolve<IDbContextAsync>();
            // The menu's user name updates asynchronously after sign-in, so the test polls for it
            // instead of asserting at once.
            await AppFixture.WaitUntil(() => app.Shown<MenuViewModel>().UserName == "jan.novak");
            // On a device Home appears again when the sign-in screen closes; here the menu's Home command brings it back.
            var menu = await SettledHome(app);
            Assert.Equal("jan.novak", db.UserName);
            // The database file path carries the user name followed by an underscore, which keeps
            // each user's data in a separate file.
            Assert.Contains("jan.novak_", db.Database.DatabasePath);

            await menu.LogoutCommandAsync.ExecuteAsync();
            home = await app.Home();
            // With the device reported offline, sign-in has to refuse before it contacts the
            // server.
            CrossConnectivity.SetConnected(false);
            try
            {
                await home.LoginCommand.ExecuteAsync();
                Assert.True(Alerted(Resources.sync_CanNotInOffline));
                Assert.False(home.IsAuthenticated);
                // The refusal is checked both on the view model and in the credential store, so no
                // account may have been stored.
                Assert.False(await Mvx.IoCProvider.Resolve<IAuthCredential>().IsAuthenticated());
            }
            finally
            {
                CrossConnectivity.SetConnected(true);
                // Signs back in, so the next test starts from a signed-in Home.
                await app.SignedInHome();
            }
        }

        [Fact]
        public async Task RegisterShowsTheRegistrationPageAndOpensItInTheBrowser()
        {
            await app.OnUiThread();
            var home = await app.Home();
            await home.RegisterCommand.ExecuteAsync();
            await AppFixture.WaitUntil(() => app.Shown<RegistrationViewModel>() != null);

            home.WebRegisterCommand.Execute();
            // The resolved browser task is the MvxWebBrowserTask that records the last URL it was
            // asked to open.
            Assert.Equal(JalvaTroCompanySettings.RegistrationUrl, ((MvxWebBrowserTask)Mvx.IoCProvider.Resolve<IMvxWebBrowserTask>()).LastUrl);
            // Closes the registration page, so later tests do not find it still shown.
            app.Shown<RegistrationViewModel>().ButtonCancelClick.Execute();
        }

        [Fact]
        public async Task SignOutAfterConfirmationRemovesTheAccount()
        {
            await app.OnUiThread();
            var menu = await SettledHome(app);
            try
            {
                // ConfirmAnswer is at its default of true here, so the confirmation dialog is
                // answered yes.
                await menu.LogoutCommandAsync.ExecuteAsync();
                Assert.True(Alerted(Resources.sync_LogOutConfirmation));
                Assert.Null(await Mvx.IoCProvider.Resolve<IAuthCredential>().GetAccount());
                await AppFixture.WaitUntil(() => app.Shown<HomeViewModel>()?.NotAuthenticated == true);
                // Signing out also clears the database context's user name.
                Assert.Null(Mvx.IoCProvider.Resolve<IDbContextAsync>().UserName);
            }
            finally
            {
                // Signs in again, because this test leaves the app signed out.
                await app.SignedInHome();
            }
        }

        [Fact]
        public async Task SignOutNeedsAConfirmationAndASignedInUser()
        {
            await app.OnUiThread();
            await SettledHome(app);
            var credential = Mvx.IoCProvider.Resolve<IAuthCredential>();
            // Makes the fake confirmation dialog answer no, so the first sign-out must leave the
            // user signed in.
            UserDialogs.ConfirmAnswer = false;
            try
            {
                await app.Shown<MenuViewModel>().LogoutCommandAsync.ExecuteAsync();
                Assert.True(await credential.IsAuthenticated());

                UserDialogs.ConfirmAnswer = true;
                await app.Shown<MenuViewModel>().LogoutCommandAsync.ExecuteAsync();
                int since;
                // Snapshots the dialog count after the real sign-out, so the checks below see only
                // what the third call shows.
                lock (UserDialogs.Shown) since = UserDialogs.Shown.Count;
                // A sign-out with nobody signed in must alert "not logged in" and must not ask for
                // confirmation.
                await app.Shown<MenuViewModel>().LogoutCommandAsync.ExecuteAsync();
                Assert.True(Alerted(Resources.common_NotLoggedIn, since));
                Assert.False(Alerted(Resources.sync_LogOutConfirmation, since));
            }
            finally
            {
                // Puts the answer back to yes even when an assert above fails.
                UserDialogs.ConfirmAnswer = true;
                await app.SignedInHome();
            }
        }

        [Fact]
        public async Task HomeListsRecentDiariesCountsLocalChangesAndAsksTheTrialState()
        {
            await app.OnUiThread();
            // Opens diary 10 of project 1 once, so that it appears in Home's recent-diary list.
            await JobsProjectTests.OpenDiary(app, 1, 10);
            var state = Mvx.IoCProvider.Resolve<StartAppState>();
            // Resets the flag, so the wait below proves that this Home appearing asked for the
            // trial state again.
            state.UserExistCalled = false;
            var home = await app.Home();

            await AppFixture.WaitUntil(() => home.LastDiaryList?.Any(d => d.Id == 10) == true);
            Assert.Equal("Main building", home.LastDiaryList.First(d => d.Id == 10).Name);
            await AppFixture.WaitUntil(() => state.UserExistCalled);
            var counted = false;
            // The handler is attached only after the list has loaded, so the test passes only if
            // Home raises a LocalChangesCount change after this point.
            home.PropertyChanged += (s, e) => counted |= e.PropertyName == "LocalChangesCount";
            await AppFixture.WaitUntil(() => counted);
        }

        [Fact]
        public async Task ARecentDiaryOpensFromHomeAndAServerThatDoesNotAnswerIsAskedAbout()
        {
            await app.OnUiThread();
            await JobsProjectTests.OpenDiary(app, 1, 10);
            var home = await app.Home();
            await AppFixture.WaitUntil(() => home.LastDiaryList?.Any(d => d.Id == 10) == true);
            var diary = home.LastDiaryList.First(d => d.Id == 10);
            var state = Mvx.IoCProvider.Resolve<JalvaTroState>();
            // Binding to port 0 lets the OS pick a free loopback port; stopping the listener at
            // once leaves an address where nothing answers.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var silent = $"http://127.0.0.1:{((System.Net.IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            // The not-responding message starts with the resource text and may carry more after
            // it, hence StartsWith instead of equality.
            bool NotAnswering(ShownDialog d) => d.Message.StartsWith(Resources.sync_NotResponseException);
            // When the user answers yes to the not-responding question, the handler first points
            // the API address back at the working server, so the retry that follows can succeed.
            void Answered(ShownDialog d) { if (NotAnswering(d) && UserDialogs.ConfirmAnswer) Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("pref_api_server_url", app.Server.BaseAddress); }
            UserDialogs.DialogShown += Answered;
            try
            {
                // The server stops answering: the user is asked, and declining leaves the diary closed.
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("pref_api_server_url", silent);
                int since;
                lock (UserDialogs.Shown) since = UserDialogs.Shown.Count;
                UserDialogs.ConfirmAnswer = false;
                // The command is started without awaiting it, and the poll below waits for its
                // task to complete.
                var open = home.DiarySelectedCommand.ExecuteAsync(diary);
                await AppFixture.WaitUntil(() => open.IsCompleted);
                // Exactly one not-responding question must appear; declining it must not lead to a
                // second prompt.
                lock (UserDialogs.Shown) Assert.Single(UserDialogs.Shown.Skip(since), NotAnswering);
                Assert.Null(state.Diary);

                // Asked again, trying again once the server answers opens the diary.
                var before = app.Shown<DailyLogFragmentViewModel>();
                // From here the same question is answered yes; the Answered handler restores the
                // address before the retry runs.
                UserDialogs.ConfirmAnswer = true;
                await home.DiarySelectedCommand.ExecuteAsync(diary);
                await AppFixture.WaitUntil(() => app.Shown<DailyLogFragmentViewModel>() is var log && log != null && log != before);
                Assert.Equal(10, state.Diary.Id);
            }
            finally
            {
                // Unhooks the handler and restores the answer and the address, whether or not the
                // asserts passed.
                UserDialogs.DialogShown -= Answered;
                UserDialogs.ConfirmAnswer = true;
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("pref_api_server_url", app.Server.BaseAddress);
            }
        }

        [Fact]
        public async Task SettingsStoreTheApiAddressAndTheSyncOptionForTheNextRequest()
        {
            await app.OnUiThread();
            await app.SignedInHome();
            // Starts a second API server on a free port; its project 1 is renamed so that lists
            // fetched from it can be told apart.
            var other = ApiServer.ApiServerHost.Start(0);
            SettingsDatasyncViewModel datasync = null;
            try
            {
                lock (other.Store.Sync) other.Store.Projects.First(p => p.Id == 1).Name = "Riverside Apartments (other server)";
                app.Shown<MenuViewModel>().ShowSettingsCommand.Execute();
                await AppFixture.WaitUntil(() => app.Shown<SettingsHeadersViewModel>()?.Headers != null);
                var headers = app.Shown<SettingsHeadersViewModel>();
                // Header 1 leads to the data-sync settings screen, as the wait below expects.
                headers.HeadersClickCommand.Execute(headers.Headers.First(h => h.Id == 1));
                await AppFixture.WaitUntil(() => app.Shown<SettingsDatasyncViewModel>() != null);
                datasync = app.Shown<SettingsDatasyncViewModel>();
                // The screen starts with the fixture server's address.
                Assert.Equal(app.Server.BaseAddress, datasync.APIServerURL);

                // Typed and switched in the preference screen, as the user does; a new address clears the recent diaries and goes Home.
                var screen = (JalvaTro.Droid.Fragments.SettigsDatasyncFragment)app.Presenter.Shown.Last(v => v.ViewModel == datasync).View;
                ((AndroidX.Preference.SwitchPreference)screen.FindPreference(GalroVan.Core.Classes.GlobalSettings.ServerSyncPriorityPreference)).Checked = false;
                // Unchecking the preference switch must reach the view model's sync-priority
                // property at once.
                Assert.False(datasync.SyncServerPriority);
                var before = app.Shown<HomeViewModel>();
                ((AndroidX.Preference.EditTextPreference)screen.FindPreference("pref_api_server_url")).Text = other.BaseAddress;
                // Changing the address must show a new Home instance.
                await AppFixture.WaitUntil(() => app.Shown<HomeViewModel>() is HomeViewModel h && h != before);
                Assert.Equal(other.BaseAddress, datasync.APIServerURL);

                var home = app.Shown<HomeViewModel>();
                await home.SelectProjectCommand.ExecuteAsync();
                // Only the second server has a project with this name, so finding it proves that
                // the next request went to the new address.
                await AppFixture.WaitUntil(() => app.Shown<GalroVan.Core.ViewModels.ProjectsListViewModel>()?.FilteredProjects?.Any(p => p.Name == "Riverside Apartments (other server)") == true);
            }
            finally
            {
                if (datasync != null)
                {
                    // Restores the address and the sync option through the view model, which the
                    // screen above kept in step with its preferences.
                    datasync.APIServerURL = app.Server.BaseAddress;
                    datasync.SyncServerPriority = true;
                }
                // Stops the second server after the settings are restored, so nothing is left
                // pointing at it.
                await other.StopAsync();
                // Back, as the user leaves the settings screen.
                for (var i = 0; i < 5 && !(Instrumentation.Instance.CurrentActivity is JalvaTro.Droid.Activities.MainActivity); i++)
                    Instrumentation.Instance.CurrentActivity.OnBackPressed();
            }
        }

        [Fact]
        public async Task AboutIsShownAndHelpOpensInTheBrowser()
        {
            await app.OnUiThread();
            await app.SignedInHome();
            var credential = Mvx.IoCProvider.Resolve<IAuthCredential>();
            // Reads the stored access token, so the test can check that showing About leaves the
            // signed-in account's token unchanged.
            var token = (await credential.GetAccount()).Properties["access_token"];
            // The menu's About item, as the drawer taps it.
            await app.Shown<MenuViewModel>().ShowAboutCommand.ExecuteAsync();
            await AppFixture.WaitUntil(() => app.Shown<AboutViewModel>() != null);
            Assert.Equal(token, (await credential.GetAccount()).Properties["access_token"]);
            // Closes About through the navigation service, leaving the menu ready for the Help
            // command.
            await Mvx.IoCProvider.Resolve<MvvmCross.Navigation.IMvxNavigationService>().Close(app.Shown<AboutViewModel>());

            app.Shown<MenuViewModel>().ShowHelpCommand.Execute();
            // Help must hand its fixed documentation address to the browser task.
            Assert.Equal("https://docs.diary-help.example", ((MvxWebBrowserTask)Mvx.IoCProvider.Resolve<IMvxWebBrowserTask>()).LastUrl);
        }

        /// <summary>
        /// Keeps the last intent it received; Received stays null until a matching broadcast
        /// arrives.
        /// </summary>
        class Receiver : BroadcastReceiver
        {
            public Intent Received;
            public override void OnReceive(Context context, Intent intent) => Received = intent;
        }

        [Fact]
        public async Task TicketsHandTheProjectToTheCompanionApp()
        {
            await app.OnUiThread();
            await JobsProjectTests.OpenProject(app, 1);
            var receiver = new Receiver();
            // Listens for the action that the Tickets command broadcasts with the current project.
            Application.Context.RegisterReceiver(receiver, new IntentFilter("BUILDARY_TICKETS_SWITCH_PROJECT"));
            try
            {
                // Counts the intents already started, so only the one that Tickets starts is
                // checked.
                var started = Instrumentation.Instance.StartedIntents.Count;
                app.Shown<MenuViewModel>().OpenTicketsCommand.Execute();

                // Received is read right after Execute, so the broadcast has to be delivered
                // before Execute returns; project 1 is the one opened above.
                Assert.Equal(1, receiver.Received.GetIntExtra("ProjectId", 0));
                // Single fails unless Tickets starts exactly one activity; it must be a view
                // intent whose data names the companion app.
                var launch = Instrumentation.Instance.StartedIntents.Skip(started).Single();
                Assert.Equal(Intent.ActionView, launch.Action);
                Assert.Contains("com.elterel.galrovan", launch.Data.ToString());
            }
            finally
            {
                // Unregisters the receiver even when an assert fails, so later tests get no stray
                // receiver.
                Application.Context.UnregisterReceiver(receiver);
            }
        }
    }
}
