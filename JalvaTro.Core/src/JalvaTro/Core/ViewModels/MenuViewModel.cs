/*
 * Backs the side navigation menu. It shows header text and a preview image taken from the shared
 * JalvaTroState selection, plus the signed-in user's name and picture, and offers commands that
 * navigate, log out or toggle forced offline mode. The constructor stores the injected services,
 * builds the stored commands and subscribes to DeltaDataUpdatedMessage. OnDataUpdated then raises
 * change notifications when the selected project, diary or user changes. Initialize fills the user
 * fields first, and logout or a ChangeUser message overwrites them later. The forced offline flag
 * lives in ConnectivityService; SwitchOffline flips it and announces the change.
 */
using GalroVan.Core.Helpers;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Core.Classes;
using JalvaTro.Core.DataProvider;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Helpers.PlatformInterfaces;
using JalvaTro.Core.Properties;
using JalvaTro.Core.Utils;
using JalvaTro.Core.Services;
using Microsoft.AppCenter.Analytics;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Json;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.WebBrowser;
using MvvmCross.ViewModels;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// Side menu view model: shows the selected project and diary, the signed-in user, and commands
    /// for navigation, logout and forced offline mode.
    /// </summary>
    public class MenuViewModel : BaseViewModel
    {
        /// <summary>
        /// Held in a field because an MvvmCross messenger subscription lasts only while its token
        /// is referenced; without it, OnDataUpdated could stop receiving messages once the token is
        /// collected.
        /// </summary>
        private readonly MvxSubscriptionToken _token;

        private ILog LogService;
        private IDbContextAsync DbContextAsync;
        private IAuthCredential AuthCredential;
        private ISectionService sectionService;
        private IDeltaUserDialogService deltaUserDialogService;
        private ConnectivityService connectivityService;
        private ISettings settings;
        /// <summary>
        /// Backing fields for UserPreview and UserName, which have no setters. Every writer must
        /// raise the matching notifications itself, as LogoutExecutedAsync and OnDataUpdated do.
        /// </summary>
        private byte[] userPreview;
        private string userName;
        /// <summary>
        /// The header getters below read Project and Diary from this object on every call. A change
        /// made elsewhere reaches bound views only through the SelectedProject and SelectedDiary
        /// messages handled in OnDataUpdated.
        /// </summary>
        public JalvaTroState JalvaTroState { get; private set; }

        public IAuthenticationService authService { get; private set; }
        private bool FirstRun = true;
        /// <summary>
        /// appLoader and webBrowserTask are not stored in fields; only the command lambdas built
        /// here capture them.
        /// </summary>
        public MenuViewModel(IMvxNavigationService navigationService, JalvaTroState jalvaTroState
            , ILog log, IMvxLogProvider logProvider, IDbContextAsync dbContextAsync, IAuthCredential authCredential
            , IAppLoader appLoader, IMvxWebBrowserTask webBrowserTask, IAuthenticationService authService, ISectionService sectionService
            , IDeltaUserDialogService deltaUserDialogService, ConnectivityService connectivityService, ISettings settings) : base(navigationService, logProvider)
        {
            JalvaTroState = jalvaTroState;
            LogService = log;
            DbContextAsync = dbContextAsync;
            AuthCredential = authCredential;
            this.authService = authService;
            this.sectionService = sectionService;
            this.deltaUserDialogService = deltaUserDialogService;
            this.connectivityService = connectivityService;
            this.settings = settings;

            // The project id is read when the command runs, not at construction; 0 is passed when
            // no project is selected.
            OpenTicketsCommand = new MvxCommand(() => appLoader.OpenTickets(jalvaTroState.Project == null ? 0 : jalvaTroState.Project.Id));
            DiaryDocumetsCommand = new MvxAsyncCommand(ShowDiaryDocumetsAsync);

            ShowHelpCommand = new MvxCommand(() => webBrowserTask.ShowWebPage("https://docs.diary-help.example"));
            SwitchOfflineCommand = new MvxCommand(SwitchOffline);
            ShowAboutCommand = new MvxAsyncCommand(ShowAboutExecuted);

            // Subscribe delivers messages on the publisher's thread, so OnDataUpdated runs on
            // whatever thread published the message.
            _token = MvxMessenger.Subscribe<DeltaDataUpdatedMessage>(OnDataUpdated);
        }

        /// <summary>
        /// Profile image and user name are loaded before base initialisation; a missing account
        /// leaves the name null.
        /// </summary>
        public override async Task Initialize()
        {
            // A null profile image leaves UserPreviewVisible false. The account lookup runs only
            // after the image has been fetched.
            userPreview = await AuthCredential.GetProfileImage();
            var account = await AuthCredential.GetAccount();
            userName = account?.Username;

            // The user fields are filled before base initialisation, but no change notification is
            // raised for them here.
            await base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
        }

        public IMvxCommand ShowHelpCommand { get; private set; }

        /// <summary>
        /// Each read of this property builds a new command instance; the same holds for the other
        /// expression-built command properties below.
        /// </summary>
        public IMvxAsyncCommand ShowHomeCommand
        {
            get
            {
                return new MvxAsyncCommand(ShowHomeExecuted);
            }
        }
        private async Task ShowHomeExecuted()
        {
            await NavigationService.Navigate<HomeViewModel>();
            // Notifies the view that a menu entry was chosen, using a name that has no matching
            // property.
            await RaisePropertyChanged("MenuItemSelected");
        }


        public IMvxAsyncCommand SignatureManagerCommand
        {
            get
            {
                return new MvxAsyncCommand(ShowSignatureManager);
            }
        }
        private async Task ShowSignatureManager()
        {
            await NavigationService.Navigate<SignatureManagerViewModel>();
        }

        public IMvxCommand ShowSettingsCommand
        {
            get
            {
                return new MvxCommand(ShowSettingsExecuted);
            }
        }
        private void ShowSettingsExecuted()
        {
            // The navigation task is not awaited, so this synchronous command returns before the
            // settings screen opens.
            _log.Warn("ShowSettingsExecuted");
            NavigationService.Navigate<Settings.SettingsHeadersViewModel>();
        }

        public IMvxAsyncCommand ShowAboutCommand { get; private set; }

        public IMvxCommand OpenTicketsCommand { get; private set; }
        public IMvxAsyncCommand DiaryDocumetsCommand { get; private set; }

        private async Task ShowDiaryDocumetsAsync()
        {
            // Passes the current diary as it stands, which can be null if none is selected.
            await NavigationService.Navigate<DiaryDocumentsListViewModel, Data.Diary>(JalvaTroState.Diary);
        }

        private async Task ShowAboutExecuted()
        {
            await NavigationService.Navigate<AboutViewModel>();
        }

        public IMvxCommand ShowBillingCommand
        {
            get
            {
                return new MvxCommand(ShowBillingExecuted);
            }
        }
        private void ShowBillingExecuted()
        {
        }

        public IMvxAsyncCommand LogoutCommandAsync
        {
            get
            {
                return new MvxAsyncCommand(LogoutExecutedAsync);
            }
        }

        /// <summary>
        /// MvxAsyncCommand takes it as a plain Task, so the bool result is discarded when it runs
        /// from the command. True means the logout completed and the app returned home.
        /// </summary>
        private async Task<bool> LogoutExecutedAsync()
        {
            // Logging out while not authenticated only shows an alert and returns false.
            if (!await AuthCredential.IsAuthenticated())
            {
                await DeltaUserDialogs.AlertAsync(GetResourceString("common_NotLoggedIn"));

                return false;
            }

            // Declining the confirmation changes nothing and returns false.
            if (await DeltaUserDialogs.ConfirmAsync(GetResourceString("sync_LogOutConfirmation")))
            {
                // Credentials are deleted before the database is disconnected and the selection
                // cleared, so the order leaves no stored login behind the cleared state.
                Mvx.IoCProvider.Resolve<IAuthCredential>().Delete();
                await DbContextAsync.Disconnect();
                JalvaTroState.Diary = null;
                JalvaTroState.Project = null;
                // The name becomes an empty string rather than null, and the null preview makes
                // UserPreviewVisible report false.
                userName = "";
                userPreview = null;

                // The backing fields have no setters with notification, so each dependent property
                // must be raised by hand.
                await RaisePropertyChanged(() => UserName);
                await RaisePropertyChanged(() => UserPreview);
                await RaisePropertyChanged(() => UserPreviewVisible);

                // Navigation to Home happens only after the state is cleared and the bindings are
                // refreshed.
                await NavigationService.Navigate<HomeViewModel>();

                return true;
            }

            return false;
        }

        public IMvxCommand ShowDailyLogCommand
        {
            get
            {
                return new MvxAsyncCommand(ShowDailyLogExecutedAsync);
            }
        }

        /// <summary>
        /// Checks run in order: no project sends the user to the project list, no diary sends them
        /// to that project's diary list, and only with both set are the sections loaded.
        /// </summary>
        private async Task ShowDailyLogExecutedAsync()
        {
            if (JalvaTroState.Project == null)
            {
                // The alert is awaited, so the user dismisses it before the project list opens.
                await DeltaUserDialogs.AlertAsync(Properties.Resources.ResourceManager.GetString("project_NotSelected"));
                await NavigationService.Navigate<ProjectsListViewModel>();
            }
            else if (JalvaTroState.Diary == null)
            {
                await DeltaUserDialogs.AlertAsync(Properties.Resources.ResourceManager.GetString("diary_NotSelected"));
                // DiaryListParams carries the current project, so the list shows that project's
                // diaries.
                await NavigationService.Navigate<DiaryListViewModel, DiaryListParams>(new DiaryListParams(JalvaTroState.Project));
            }
            else
            {
                List<Data.Section> Sections = null;

                // Repeats the load while the user confirms a retry after a server no-response
                // error; declining leaves Sections null and the method returns without navigating.
                bool retry;
                do
                {
                    retry = false;

                    try
                    {
                        // Only NotResponseException is caught here; any other exception from the
                        // load leaves the command unhandled.
                        Sections = await sectionService.GetSectionsListAsync(JalvaTroState.Diary);
                    }
                    catch (ApiService.NotResponseException ex)
                    {
                        // True from ShowConfirmAlertAsync means the user asked to retry, which
                        // sends the loop round again.
                        if (await new ExceptionAlertHelper(
                            deltaUserDialogService,
                            SendCrashLogLevel.BaseException)
                            .ShowConfirmAlertAsync(ex))
                        {
                            retry = true;
                        }
                    }
                }
                while (retry);

                // Null here means the user declined a retry after a failed load.
                if (Sections == null)
                {
                    return;
                }

                // An empty list still navigates to the daily log after the alert; sections are
                // only linked back to the diary when there are any.
                if (Sections.Count == 0)
                {
                    await DeltaUserDialogs.AlertAsync(Properties.Resources.ResourceManager.GetString("diary_NoSections"));
                }
                else
                {
                    foreach (var section in Sections)
                    {
                        // Each section gets a reference to the current diary before the list is
                        // handed to the daily log screen.
                        section.Diary = JalvaTroState.Diary;
                    }
                }

                // The same list object is passed as the navigation parameter. It can be empty, in
                // which case the no-sections alert has already been shown.
                await NavigationService.Navigate<DailyLogFragmentViewModel, List<Data.Section>>(Sections);
            }
        }

        public IMvxAsyncCommand ShowIdentificationCommand
        {
            get
            {
                return new MvxAsyncCommand(ShowIdentificationCommandExecutedAsync);
            }
        }

        private async Task ShowIdentificationCommandExecutedAsync()
        {
            await NavigationService.Navigate<IdentificationFragmentViewModel>();
        }

        public IMvxCommand ShowProjectCommand
        {
            get
            {
                return new MvxCommand(ShowProjectExecuted);
            }
        }
        private void ShowProjectExecuted()
        {

        }

        public IMvxCommand ShowProjectListCommand
        {
            get
            {
                return new MvxCommand(ShowProjectListExecuted);
            }
        }
        private void ShowProjectListExecuted()
        {
            // The navigation task is not awaited.
            NavigationService.Navigate<ProjectsListViewModel>();
        }


        public IMvxCommand SwitchOfflineCommand { get; private set; }
        private void SwitchOffline()
        {
            // Toggles the flag, then publishes "ConnectivityChanged" so MainViewModel re-reads
            // connectivity with the new forced state.
            connectivityService.ForceOffline = !connectivityService.ForceOffline;
            // The event value is the new state, "True" or "False" from bool.ToString, recorded
            // after the flip.
            Analytics.TrackEvent("SwitchOffline", new Dictionary<string, string> { { "value", connectivityService.ForceOffline.ToString() } });
            // The key is matched by string in subscribers. OnDataUpdated receives this message as
            // well, but its switch ignores the key.
            DeltaDataUpdatedMessage updated = new DeltaDataUpdatedMessage(this, "ConnectivityChanged");
            MvxMessenger.Publish(updated);

            // ForceOffline and ForceOfflineText are computed from the service, so both must be
            // raised after the toggle for the menu item to update.
            RaisePropertyChanged(() => ForceOffline);
            RaisePropertyChanged(() => ForceOfflineText);

        }

        /// <summary>
        /// Asks the navigation service to close this view model.
        /// </summary>
        public async Task Close() =>
            await NavigationService.Close(this);

        /// <summary>
        /// Dispatches on the WhichData string. Only SelectedProject, SelectedDiary and ChangeUser
        /// do anything, and any other key is ignored.
        /// </summary>
        public void OnDataUpdated(DeltaDataUpdatedMessage obj)
        {
            var whichData = obj.WhichData;

            switch (whichData)
            {
                // A new project can change the title, subtitle, diary line and preview, so all
                // header properties are raised together.
                case "SelectedProject":
                    RaisePropertyChanged(() => JalvaTroState);
                    RaisePropertyChanged(() => HamburgerTitle);
                    RaisePropertyChanged(() => HamburgerSubTitle);
                    RaisePropertyChanged(() => HamburgerDiaryTitle);
                    RaisePropertyChanged(() => HamburgerPreview);
                    break;
                case "SelectedDiary":
                    RaisePropertyChanged(() => JalvaTroState);
                    RaisePropertyChanged(() => HamburgerTitle);
                    RaisePropertyChanged(() => HamburgerSubTitle);
                    RaisePropertyChanged(() => HamburgerDiaryTitle);
                    RaisePropertyChanged(() => HamburgerPreview);
                    // The raw name is raised in addition to the header properties; no property of
                    // that name exists on this class.
                    RaisePropertyChanged("SelectedDiary");
                    break;

                case "ChangeUser":
                    // Async calls are blocked on with .Result inside the message handler; the
                    // handler waits until each call finishes.
                    bool isAuthenticated = Task.Run(async () => await AuthCredential.IsAuthenticated()).Result;

                    if (isAuthenticated)
                    {
                        // The name comes from authService's user info, while Initialize reads it
                        // from the stored account through AuthCredential.
                        var userInfo = Task.Run(async () => await authService.GetUserInfo()).Result;

                        // userInfo is dereferenced without a null check.
                        userName = userInfo.UserName;
                        userPreview = Task.Run(async () => await AuthCredential.GetProfileImage()).Result;

                        RaisePropertyChanged(() => UserName);
                        RaisePropertyChanged(() => UserPreview);
                        RaisePropertyChanged(() => UserPreviewVisible);
                    }
                    else
                    {
                        // On the signed-out branch the fields are cleared and bound views are
                        // notified of the change.
                        userName = "";
                        userPreview = null;

                        RaisePropertyChanged(() => UserName);
                        RaisePropertyChanged(() => UserPreview);
                        RaisePropertyChanged(() => UserPreviewVisible);
                    }
                    break;

                default:
                    break;
            }
        }

        public string ForceOfflineText
        {
            get
            {
                // The text names the action the toggle will perform: the "On" string while offline
                // mode is off, and "Off" while it is on.
                return !ForceOffline ? GetResourceString("navdrawer_menu_ForceOfflineOn") : GetResourceString("navdrawer_menu_ForceOfflineOff");
            }
        }

        /// <summary>
        /// Read-only view of the service flag. SwitchOffline is the only place here that changes
        /// it, and it raises the notification.
        /// </summary>
        public bool ForceOffline
        {
            get
            {
                return connectivityService.ForceOffline;
            }
        }

        public bool ForceOfflineVisibility
        {
            get
            {
                // The offline toggle is hidden when offline editing is disabled globally.
                return !settings.GetValueOrDefault(GalroVan.Core.Classes.GlobalSettings.NoOfflineEditingModeGlobal, false);
            }
        }

        public string HamburgerTitle
        {
            get
            {
                if (JalvaTroState.Project != null)
                {
                    // The title is the project's short name and the subtitle its full name, both
                    // read from the same selected project.
                    return JalvaTroState.Project.ShortName;
                }
                else
                {
                    // Without a project the title falls back to a generic resource string and the
                    // subtitle to an empty string.
                    return GetResourceString("sytalia_Diary");
                }
            }
        }

        public string HamburgerSubTitle
        {
            get
            {
                if (JalvaTroState.Project != null)
                {
                    return JalvaTroState.Project.Name;
                }
                else
                {
                    // An empty string rather than null keeps bound text fields blank when no
                    // project is selected.
                    return "";
                }
            }
        }

        public string HamburgerDiaryTitle
        {
            get
            {
                // Returns the selected diary's name, or an empty string when no diary is selected.
                if (JalvaTroState.Diary != null)
                {
                    return JalvaTroState.Diary.Name;
                }

                return "";
            }
        }

        public byte[] HamburgerPreview
        {
            get
            {
                // Null is returned both when no project is selected and when the project has no
                // preview image.
                if (JalvaTroState.Project != null && JalvaTroState.Project.PreviewData != null)
                {
                    return JalvaTroState.Project.PreviewData;
                }

                return null;
            }
        }

        public byte[] UserPreview
        {
            get
            {
                return userPreview;
            }
        }

        /// <summary>
        /// Derived from the backing field, so it changes only when userPreview changes and has to
        /// be raised alongside UserPreview.
        /// </summary>
        public bool UserPreviewVisible
        {
            get
            {
                return UserPreview != null;
            }
        }

        /// <summary>
        /// Null until Initialize has run, or when no account was found; empty after logout or a
        /// signed-out ChangeUser message.
        /// </summary>
        public string UserName
        {
            get
            {
                return userName;
            }
        }
    }
}
