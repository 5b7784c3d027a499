/*
 * Runs the home screen: it tracks whether the user is signed in, opens a local database for each
 * user, lists the eight most recent diaries and counts pending local changes. ViewAppeared is the
 * main entry point. It checks for a newer store version, refreshes the sign-in state and connects
 * the database for the current account. It then reloads the diary list, may open a project
 * requested at startup through StartAppState, and finally shows the local change count. The
 * commands start login, registration, project selection, diary opening and synchronization; the
 * project, diary and sync commands share the isBussy flag, so a tap is skipped while another of
 * them is marked busy. Opening a diary loads the project, the diary and its sections into the
 * shared JalvaTroState, applies billing rules, pushes local header and entry changes with conflict
 * dialogs, and then navigates to the daily log.
 */
using Acr.UserDialogs;
using GalroVan.Core.Classes;
using GalroVan.Core.Helpers;
using GalroVan.Core.Services;
using GalroVan.Core.Services.Implementations;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Core.Classes;
using JalvaTro.Core.DataProvider;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Core.Sync.SyncAdapters;
using JalvaTro.Core.Utils;
using JalvaTro.Core.ViewModels.Billing;
using JalvaTro.Core.ViewModels.Sync;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;
using JalvaTro.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.WebBrowser;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace JalvaTro.Core.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        private ConnectivityService Connectivity;
        private IDomainService domainService;
        private IProjectService projectService;
        private IDiaryService diaryService;
        private IUserService userService;
        private IDiarySyncService diarySyncService;
        private ISyncService syncService;
        private IDeltaUserDialogService deltaUserDialogService;
        private IScreenLockService screenLockService;
        private IDbContextAsync dbContextAsync;
        private IAppGallery AppStore;
        private IMvxWebBrowserTask WebBrowserTask;
        /// <summary>
        /// Startup request state. ResolveIntentRequest and ProjectId choose a project to open on
        /// ViewAppeared, and UserExistCalled records that the trial-state lookup for the current
        /// user returned a nonzero user id.
        /// </summary>
        private StartAppState StartAppState;
        private ISectionService sectionService;
        /// <summary>
        /// Holds the currently opened Project, Diary and Date. DiarySelectedCommand clears and
        /// refills it, and ViewAppeared sets Project for a startup request.
        /// </summary>
        private JalvaTroState JalvaTroState { get; set; }
        public IAuthenticationService AuthService { get; private set; }
        public IAuthCredential AuthCreditional { get; private set; }
        /// <summary>
        /// Number of pending local changes. ShowLocalChangesNotification sets it and SyncCommand
        /// zeroes it, and each change is announced with an explicit RaisePropertyChanged because
        /// the auto-property setter raises nothing.
        /// </summary>
        public int LocalChangesCount { get; set; }

        /// <summary>
        /// Replaced as a whole by GetLastDiaryDayList instead of being edited in place, with a
        /// property change raised for the new instance.
        /// </summary>
        public ObservableCollection<Diary> LastDiaryList { get; set; }

        /// <summary>
        /// Reset to false on each ViewAppeared and set to true by InitDbByUser only when it opens a
        /// new database.
        /// </summary>
        private bool dbInitialized = false;
        /// <summary>
        /// Guard shared by SelectProjectCommand, DiarySelectedCommand and SyncCommand. Each one
        /// ignores a call while it is true, sets it before its work and clears it in a finally
        /// block, so an exception cannot leave it set.
        /// </summary>
        private bool isBussy = false;

        /// <summary>
        /// Only stores the injected services and calls none of them, so database and sign-in work
        /// waits until ViewAppeared.
        /// </summary>
        public HomeViewModel(IMvxNavigationService navigationService,
                IMvxLogProvider logProvider, ConnectivityService connectivityService,
                IAuthenticationService authService, IAuthCredential authCreditional,
                IDomainService domainService, IProjectService projectService,
                IDiaryService diaryService, ISectionService sectionService,
                JalvaTroState jalvaTroState, IAppGallery appStore,
                IMvxWebBrowserTask webBrowserTask, DaySyncService daySyncService,
                StartAppState startAppState, IUserService userService,
                IDbContextAsync dbAsync, IDiarySyncService diarySyncService, IDeltaUserDialogService deltaUserDialogService, ISyncService syncService, IScreenLockService screenLockService)
            : base(navigationService, logProvider)
        {
            Connectivity = connectivityService;
            AuthService = authService;
            AuthCreditional = authCreditional;
            this.domainService = domainService;
            this.projectService = projectService;
            this.diaryService = diaryService;
            this.sectionService = sectionService;
            this.userService = userService;
            this.diarySyncService = diarySyncService;
            this.syncService = syncService;
            this.deltaUserDialogService = deltaUserDialogService;
            this.screenLockService = screenLockService;
            JalvaTroState = jalvaTroState;
            AppStore = appStore;
            WebBrowserTask = webBrowserTask;
            StartAppState = startAppState;
            dbContextAsync = dbAsync;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        /// <summary>
        /// Derived from IsAuthenticated and raises no notification of its own, so every change of
        /// IsAuthenticated is followed by raising both names.
        /// </summary>
        public bool NotAuthenticated => !IsAuthenticated;
        public bool IsAuthenticated { get; set; }

        /// <summary>
        /// Refreshes the sign-in state before the view shows, so bound login and signed-in controls
        /// switch before ViewAppeared runs; as async void it cannot be awaited by its caller.
        /// </summary>
        public async override void ViewAppearing()
        {
            IsAuthenticated = await AuthCreditional.IsAuthenticated();
            await RaisePropertyChanged("IsAuthenticated");
            await RaisePropertyChanged("NotAuthenticated");

            base.ViewAppearing();
        }

        /// <summary>
        /// Returns true when the device may open project data. Only when the company setting
        /// IsDRALETOCompany is on must the device have both a screen lock and encrypted storage;
        /// the first missing requirement is reported and false is returned.
        /// </summary>
        private async Task<bool> CheckAppDeviceRequires()
        {
            var res = false;
            if (!JalvaTroCompanySettings.IsDRALETOCompany)
            {
                res = true;
            }
            else
            {
                if (!screenLockService.IsScreenLockEnabled())
                {
                    await deltaUserDialogService.AlertAsync(GetResourceString("app_RequiredScreenLock"));
                }
                else
                {
                    if (!this.screenLockService.IsEncrypted())
                    {
                        await deltaUserDialogService.AlertAsync(GetResourceString("app_RequiredSecureStorage"));
                    }
                    else
                    {
                        res = true;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Connects, initializes and checks the tables in that order, and assigns UserName last. If
        /// any step throws, the stored UserName still differs from the new user, so InitDbByUser
        /// tries again on its next call.
        /// </summary>
        private async Task InitDatabase(string dbName, string userName)
        {
            dbContextAsync.ConnectToDatabase(dbName);
            await dbContextAsync.InitDatabaseAsync();
            await dbContextAsync.CheckTablesAsync();
            dbContextAsync.UserName = userName;
        }

        private async Task GetLastDiaryDayList()
        {
            // Loads at most the eight latest diaries. The list is also rebuilt when a diary fails
            // to open, because that path removes the diary from the recent list.
            var res = await diaryService.GetLastDiariesAsync(8);
            LastDiaryList = new ObservableCollection<Diary>(res);
            await RaisePropertyChanged("LastDiaryList");
        }

        /// <summary>
        /// Runs on every appearance, in a fixed order. The database must be connected by
        /// InitDbByUser before the diary list, the trial state and the local change count are read,
        /// and all of that happens only when the credential reports a signed-in user.
        /// </summary>
        public async override void ViewAppeared()
        {
            dbInitialized = false;

            base.ViewAppeared();

            await RaisePropertyChanged("LocalChangesCount");

            try
            {
                // A failed store check is swallowed, so the sign-in and database setup below still
                // run.
                bool newVersionAvailable = await AppStore.NewAppStoreVersionAvailable();

                if (newVersionAvailable)
                {
                    AppStore.UpdateCurreantAppGalleryVersion();
                }
            }
            catch (Exception exception)
            {
            }

            IsAuthenticated = await AuthCreditional.IsAuthenticated();
            await RaisePropertyChanged("IsAuthenticated");

            await RaisePropertyChanged("NotAuthenticated");

            if (IsAuthenticated)
            {
                // The database for the signed-in account is connected before anything is read from
                // it.
                await InitDbByUser();

                await GetLastDiaryDayList();

                // The trial lookup runs on each appearance until it returns a nonzero UserId. A
                // null result, a zero id or a ServerException leaves UserExistCalled false, so the
                // lookup is repeated next time.
                if (!this.StartAppState.UserExistCalled)
                {
                    try
                    {
                        var trialState = await userService.GetTrialProjectState();
                        if (trialState != null)
                        {
                            this.StartAppState.UserExistCalled = trialState.UserId != 0;
                        }
                    }
                    catch (ServerException)
                    {
                    }
                }
                // Nothing is loaded when the startup request names project 0 or the project
                // already held in JalvaTroState. For example, ProjectId 12 with project 12 already
                // selected skips the reload.
                if (this.StartAppState.ResolveIntentRequest &&
                   (this.StartAppState.ProjectId == 0 || (this.JalvaTroState?.Project != null && this.StartAppState.ProjectId == this.JalvaTroState.Project.Id)))
                {
                }
                else
                {
                    // Reached when a startup request names a project that is not yet selected. The
                    // project is fetched with its other-entry categories, announced as
                    // SelectedProject, and its diary list is opened.
                    if (this.StartAppState.ResolveIntentRequest)
                    {
                        try
                        {
                            DeltaUserDialogs.ShowLoading();

                            // The loaded project replaces JalvaTroState.Project before its
                            // other-entry categories are fetched onto it.
                            this.JalvaTroState.Project = await projectService.GetProjectAsync(this.StartAppState.ProjectId);

                            this.JalvaTroState.Project.OtherEntryCategories = await projectService.GetOtherEntriesCategoriesAsync(this.JalvaTroState.Project);

                            var deltaDataUpdatedMessageSelectedProject = new DeltaDataUpdatedMessage(this, "SelectedProject");
                            MvxMessenger.Publish(deltaDataUpdatedMessageSelectedProject);

                            await navigationService.Navigate<DiaryListViewModel, DiaryListParams>(new DiaryListParams(JalvaTroState.Project, true));
                        }
                        catch (NotFoundException e)
                        {
                        }
                        catch (Exception e)
                        {
                            // For any other failure the loading indicator is hidden before the
                            // alert, so the alert is not covered. A NotFoundException is dropped
                            // without a message.
                            DeltaUserDialogs.HideLoading();
                            await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(e, "");
                        }

                        // HideLoading runs whatever the outcome of the load.
                        DeltaUserDialogs.HideLoading();
                    }
                }

                // Runs after the optional startup navigation has been awaited, and only for a
                // signed-in user.
                await ShowLocalChangesNotification();
            }
        }

        /// <summary>
        /// Opens the database of the signed-in account only when none is open or the open one
        /// belongs to another user. Switching user also resets UserExistCalled, so ViewAppeared
        /// repeats the trial lookup for the new account.
        /// </summary>
        private async Task InitDbByUser()
        {
            var account = await AuthCreditional.GetAccount();
            var userName = account.Username;

            if (dbContextAsync.Database == null || dbContextAsync.UserName != userName)
            {
                this.StartAppState.UserExistCalled = false;
                // The file name joins the user name and GlobalSettings.DBNameString with an
                // underscore; for user name user1 it starts with user1_.
                await InitDatabase(userName + "_" + GlobalSettings.DBNameString, userName);
                dbInitialized = true;
            }
        }

        /// <summary>
        /// Does nothing when no database is connected. Otherwise it waits three seconds before
        /// counting, and a failed count is shown through the exception alert instead of being
        /// thrown to the caller.
        /// </summary>
        public async Task ShowLocalChangesNotification()
        {
            if (dbContextAsync.Connected)
            {
                try
                {
                    await Task.Delay(3000);
                    LocalChangesCount = await syncService.GetLocalChangesCount();
                    await RaisePropertyChanged("LocalChangesCount");
                }
                catch (Exception e)
                {
                    await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(e, "");
                }

            }
        }

        private IMvxAsyncCommand _LoginClick;

        public IMvxAsyncCommand LoginCommand
        {
            get
            {
                // Created on first access and cached with ??, so bindings always get the same
                // command instance; the other commands are cached the same way.
                _LoginClick = _LoginClick ?? new MvxAsyncCommand(async () =>
                {
                    // Login is offered only with a connection; offline the user gets the
                    // sync_CanNotInOffline alert instead.
                    if (Connectivity.IsConnected())
                    {
                        try
                        {
                            // IsAuthenticated is set to true before LoginAsync and raised after it
                            // returns. It is then re-read from the credential and raised again, so
                            // the final value reflects the account actually stored.
                            IsAuthenticated = true;
                            await AuthService.LoginAsync();
                            await RaisePropertyChanged("NotAuthenticated");
                            await RaisePropertyChanged("IsAuthenticated");

                            IsAuthenticated = await AuthCreditional.IsAuthenticated();
                            await RaisePropertyChanged("NotAuthenticated");
                            await RaisePropertyChanged("IsAuthenticated");

                            // ChangeUser is published only after a login call that did not throw;
                            // an UnauthorizedException is ignored without any message.
                            MvxMessenger.Publish(new DeltaDataUpdatedMessage(this, "ChangeUser"));
                        }
                        catch (UnauthorizedException e)
                        {
                        }
                        catch (Exception e)
                        {
                            // Any other login failure is shown through ExceptionAlertHelper at
                            // BaseException crash-log level.
                            await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(e, "");
                        }

                    }
                    else
                    {
                        await deltaUserDialogService.AlertAsync(GetResourceString("sync_CanNotInOffline"));
                    }

                });

                return _LoginClick;
            }
        }

        private IMvxAsyncCommand _RegisterClick;
        public IMvxAsyncCommand RegisterCommand
        {
            get
            {
                _RegisterClick = _RegisterClick ?? new MvxAsyncCommand(async () =>
                {
                    await NavigationService.Navigate<RegistrationViewModel>();
                });

                return _RegisterClick;
            }
        }

        private IMvxCommand _WebRegisterClick;
        public IMvxCommand WebRegisterCommand
        {
            get
            {
                _WebRegisterClick = _WebRegisterClick ?? new MvxCommand(() =>
                {
                    // Opens RegistrationUrl from JalvaTroCompanySettings in the web browser,
                    // unlike RegisterCommand, which opens the in-app registration screen.
                    WebBrowserTask.ShowWebPage(JalvaTroCompanySettings.RegistrationUrl);
                });

                return _WebRegisterClick;
            }
        }

        private IMvxAsyncCommand selectProjectClickAsync;
        public IMvxAsyncCommand SelectProjectCommand
        {
            get
            {
                selectProjectClickAsync = selectProjectClickAsync ?? new MvxAsyncCommand(async () =>
                {
                    if (!isBussy)
                    {
                        // Device requirements are checked before the busy flag is set, and a
                        // failed check only shows its alert.
                        if (await CheckAppDeviceRequires())
                        {
                            try
                            {
                                isBussy = true;

                                // The database is reconnected for the current account before the
                                // project list opens, so the list reads that account's database.
                                await InitDbByUser();

                                await NavigationService.Navigate<GalroVan.Core.ViewModels.ProjectsListViewModel>();
                            }
                            finally
                            {
                                isBussy = false;
                            }
                        }
                    }
                });

                return selectProjectClickAsync;
            }
        }

        private IMvxAsyncCommand<Data.Diary> diarySelectedCommandAsync;
        public IMvxAsyncCommand<Data.Diary> DiarySelectedCommand
        {
            get
            {
                // Opens a diary from the recent list. It checks device requirements and sign-in,
                // loads the project and diary with retry, applies billing rules and loads the
                // sections. It then pushes local changes and navigates to the daily log; the
                // finally block hides the loading indicator on every way out of the load.
                diarySelectedCommandAsync = diarySelectedCommandAsync ?? new MvxAsyncCommand<Data.Diary>(async diary =>
                {
                    if (!isBussy)
                    {
                        if (await CheckAppDeviceRequires())
                        {
                            try
                            {
                                isBussy = true;

                                // Sign-in is checked here by asking the credential instead of
                                // reading IsAuthenticated. Without a sign-in, the else branch
                                // offers a login and opens nothing.
                                if (await AuthCreditional.IsAuthenticated())
                                {
                                    DeltaUserDialogs.ShowLoading(GetResourceString("common_LoadingData"));

                                    try
                                    {
                                        // state records a NotFoundException so that its alert is
                                        // shown after the try block, outside the exception
                                        // handler.
                                        int state = 0;
                                        Exception stateEx = null;

                                        try
                                        {
                                            // DailyLogClose is published before the shared project
                                            // and diary are replaced.
                                            MvxMessenger.Publish(new DeltaDataUpdatedMessage(this, "DailyLogClose"));

                                            var retry = false;
                                            // Each pass reloads the project and diary from
                                            // scratch; the loop repeats only when the user
                                            // confirms a retry after a NotResponseException.
                                            do
                                            {
                                                retry = false;
                                                try
                                                {
                                                    //Projekt
                                                    JalvaTroState.Project = null;
                                                    // Both values are cleared first, so any failure
                                                    // below leaves at least one of them null; the check
                                                    // after the loop uses that to stop without opening
                                                    // the diary.
                                                    JalvaTroState.Diary = null;

                                                    JalvaTroState.Project = await projectService.GetProjectAsync(diary.ProjectId);
                                                    // A missing preview is tolerated: any error while
                                                    // loading the picture leaves PreviewData unset and
                                                    // the load goes on.
                                                    if (JalvaTroState.Project.HasPicture)
                                                    {
                                                        try
                                                        {
                                                            JalvaTroState.Project.PreviewData = await projectService.GetProjectPrewiewAsync(JalvaTroState.Project);
                                                        }
                                                        catch (Exception e)
                                                        {

                                                        }
                                                    }

                                                    //Diary
                                                    JalvaTroState.Diary = await diaryService.GetDiaryAsync(diary.ProjectId, diary.Id);
                                                    // The diary gets the freshly loaded project before
                                                    // its authorized persons are fetched.
                                                    JalvaTroState.Diary.Project = JalvaTroState.Project;
                                                    JalvaTroState.Diary.AuthorizedPersons = await diaryService.GetAuthorizedPeopleAsync(diary);

                                                    try
                                                    {
                                                        // Partner history is optional. Offline it is skipped
                                                        // without a message, and other errors are shown but
                                                        // do not stop the load.
                                                        JalvaTroState.Diary.PartnersHistoryList = await diaryService.GetPartnerHistoryAsync(diary);
                                                    }
                                                    catch (NotConnectedException)
                                                    {
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(e, "");
                                                    }


                                                    //Weater alers
                                                    try
                                                    {
                                                        // Weather alerts are shown only when the list is
                                                        // non-empty; any error here, including one from the
                                                        // alert dialog, is swallowed.
                                                        var alerts = await diaryService.GetWeatherAlerts(JalvaTroState.Diary.Project);
                                                        if (alerts != null && alerts.Count > 0)
                                                        {
                                                            await ShowAlertsMessage(alerts);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }

                                                }
                                                catch (NotResponseException e)
                                                {
                                                    // A NotResponseException repeats the whole project
                                                    // and diary load when the user asks to try again;
                                                    // otherwise the open ends without the diary.
                                                    retry = await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowConfirmAlertAsync(e);
                                                    // The rethrown NotResponseException leaves the loop
                                                    // and is caught and dropped by the handler after the
                                                    // outer try, so the diary does not open and no
                                                    // further message appears.
                                                    if (!retry) throw;
                                                }
                                                catch (UnauthorizedException e)
                                                {
                                                    try
                                                    {
                                                        // An unauthorized diary is removed from the recent
                                                        // list. The list is reloaded in the finally block
                                                        // even when the removal throws, and retry stays
                                                        // false.
                                                        await diaryService.DeleteLastAsync(diary);
                                                    }
                                                    finally
                                                    {
                                                        retry = false;
                                                        await GetLastDiaryDayList();
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    // Any other error also removes the diary from the
                                                    // recent list, reloads the list and logs the message
                                                    // together with its inner exception's message. If
                                                    // any of these steps throws, including when
                                                    // InnerException is null, only the outer message is
                                                    // logged.
                                                    try
                                                    {
                                                        await diaryService.DeleteLastAsync(diary);
                                                        await GetLastDiaryDayList();
                                                        Log.Error($"!!!!!! DiarySelectedCommand e/i {e.Message} / {e.InnerException.Message}");
                                                    }
                                                    catch
                                                    {
                                                        Log.Error($"!!!!!! DiarySelectedCommand e/i {e.Message} ");
                                                    }
                                                }
                                            }
                                            while (retry);

                                            //until not load data ...
                                            if (JalvaTroState.Project == null || JalvaTroState.Diary == null)
                                            {
                                                // A failed load leaves Project or Diary null, so the
                                                // command ends here; the finally blocks still hide
                                                // the indicator and clear the busy flag.
                                                return;
                                            }
                                            else
                                            {
                                                // A billing warning is shown as a plain alert only
                                                // on platforms other than iOS, and the load then
                                                // continues.
                                                if (BillingStatusHelper.CheckBillingWarning(JalvaTroState.Project.ProjectBillingMode, JalvaTroState.Project.ProjectBillingModeExpiration))
                                                {
                                                    if (Xamarin.Essentials.DeviceInfo.Platform != Xamarin.Essentials.DevicePlatform.iOS)
                                                    {
                                                        await DeltaUserDialogs.AlertAsync(BillingStatusHelper.ProjectBillingWarningMessgae(JalvaTroState.Project.ProjectBillingMode, JalvaTroState.Project.ProjectBillingModeExpiration));
                                                    }
                                                }
                                            }


                                            // When access is denied, the command always ends at
                                            // the return below. Only iOS users get the admin,
                                            // member-count or payment dialogs; other platforms
                                            // stop without a further dialog.
                                            if (BillingStatusHelper.ProjectAccesDenied(JalvaTroState.Project.ProjectBillingMode, JalvaTroState.Project.ProjectBillingModeExpiration))
                                            {
                                                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
                                                {
                                                    // The loading indicator is hidden first so the
                                                    // billing dialogs are not covered by it.
                                                    deltaUserDialogService.HideLoading();

                                                    // A user known not to be the domain admin is shown
                                                    // the domain owner's name and e-mail, and the
                                                    // command stops. A null admin flag falls through to
                                                    // the member check.
                                                    if (JalvaTroState.Project.IsDomainAdmin.HasValue)
                                                    {
                                                        if (!JalvaTroState.Project.IsDomainAdmin.Value)
                                                        {
                                                            await deltaUserDialogService.AlertAsync($"{GetResourceString("billing_NotDomainAdmin")}\n{JalvaTroState.Project.DomainOwnerName}\n{JalvaTroState.Project.DomainOwnerEmail}");
                                                            return;
                                                        }
                                                    }

                                                    // With more than one member the user sees
                                                    // billing_MoreUsers formatted with the count, for
                                                    // example 3, and the command stops.
                                                    if (JalvaTroState.Project.ProjectMembersCount > 1)
                                                    {
                                                        await deltaUserDialogService.AlertAsync(string.Format(GetResourceString("billing_MoreUsers"), JalvaTroState.Project.ProjectMembersCount));
                                                        return;
                                                    }

                                                    // If the domain billing is anything but Unexpired,
                                                    // only the billing information page opens; otherwise
                                                    // the user picks from an action sheet.
                                                    if (Data.BillingEnum.BillingModeExpiration.Unexpired != JalvaTroState.Project.DomainBillingModeExpiration)
                                                    {
                                                        await Browser.OpenAsync(JalvaTroCompanySettings.BillingInformationUrl);
                                                    }
                                                    else
                                                    {
                                                        // Acr.UserDialogs returns the text of the chosen
                                                        // button, so the result is compared with the same
                                                        // resource strings. The individual subscription is
                                                        // the destructive button and the information link an
                                                        // ordinary one, and Cancel matches neither branch.
                                                        string accountAction = await UserDialogs.Instance.ActionSheetAsync(GetResourceString("billing_MenuTitle"), GetResourceString("common_Cancel"),
                                                            GetResourceString("billing_PayIndividualSubscription"), null, GetResourceString("billing_PayInformation"));

                                                        if (accountAction == GetResourceString("billing_PayIndividualSubscription"))
                                                        {
                                                            // BillingViewModel receives the project and returns
                                                            // a Project, which is not used here.
                                                            await navigationService.Navigate<BillingViewModel, Project, Project>(JalvaTroState.Project);
                                                        }
                                                        else if (accountAction == GetResourceString("billing_PayInformation"))
                                                        {
                                                            await Browser.OpenAsync(JalvaTroCompanySettings.BillingInformationUrl);
                                                        }
                                                    }
                                                }

                                                return;
                                            }
                                            //Other entry categories
                                            JalvaTroState.Project.OtherEntryCategories = await projectService.GetOtherEntriesCategoriesAsync(diary.Project);


                                            //Sections
                                            DiarySections sections = null;
                                            // Sections are requested again after a
                                            // NotResponseException when the user asks to try
                                            // again; other exceptions leave this loop and reach
                                            // the outer handlers.
                                            do
                                            {
                                                retry = false;
                                                try
                                                {
                                                    sections = await sectionService.GetSectionsListAsync(JalvaTroState.Diary);
                                                }
                                                catch (NotResponseException e)
                                                {
                                                    retry = await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowConfirmAlertAsync(e);
                                                    if (!retry) throw;
                                                }
                                            } while (retry);

                                            // Sections are attached to the diary before the empty
                                            // check, so an empty list is still stored on it.
                                            JalvaTroState.Diary.Sections = sections;

                                            // A diary without sections is not opened. The
                                            // indicator is hidden before the alert, and nothing is
                                            // synced or navigated to.
                                            if (sections.Count == 0)
                                            {
                                                DeltaUserDialogs.HideLoading();
                                                await DeltaUserDialogs.AlertAsync(GetResourceString("diary_NoSections"));
                                                return;
                                            }

                                            foreach (var section in sections)
                                            {
                                                // Each section gets a back reference to the diary it
                                                // belongs to.
                                                section.Diary = JalvaTroState.Diary;
                                            }

                                            Stopwatch stopWatch = Stopwatch.StartNew();

                                            // Local header changes and then entry changes are
                                            // pushed before navigating. A DeltaSyncException
                                            // thrown there is not caught by the handlers below, so
                                            // the navigation does not happen.
                                            await SyncLocalData();

                                            stopWatch.Stop();

                                            // The working date is reset to the current UTC date
                                            // each time a diary opens.
                                            JalvaTroState.Date = DateTime.UtcNow.Date;

                                            // SelectedDiary is published with the section list as
                                            // its sender, not this view model.
                                            var deltaDataUpdatedMessageSelectedDiary = new DeltaDataUpdatedMessage(sections, "SelectedDiary");
                                            MvxMessenger.Publish(deltaDataUpdatedMessageSelectedDiary);

                                            await NavigationService.Navigate<DailyLogFragmentViewModel, List<Section>>(sections);
                                        }
                                        catch (NotFoundException nf)
                                        {
                                            // A NotFoundException raised anywhere in the load,
                                            // section or sync steps ends with the
                                            // sync_NotFoundException alert. A NotResponseException
                                            // that reaches the outer handler ends without any
                                            // message.
                                            state = 1;
                                            stateEx = nf;
                                        }
                                        catch (NotResponseException ne)
                                        {
                                        }

                                        switch (state)
                                        {
                                            case 1:
                                                await DeltaUserDialogs.AlertAsync(GetResourceString("sync_NotFoundException"));
                                                break;
                                            default:
                                                break;
                                        }

                                    }
                                    finally
                                    {
                                        DeltaUserDialogs.HideLoading();
                                    }
                                }
                                else
                                {
                                    // Without a sign-in the user is told so, and login starts at
                                    // once. A failed login is shown through the exception alert,
                                    // and no diary is opened in this branch.
                                    await DeltaUserDialogs.AlertAsync(GetResourceString("common_NotLoggedIn"),
                                        GetResourceString("common_LoginWindowTitle"));
                                    int stateLogin = 0;
                                    Exception stateEx = null;
                                    try
                                    {
                                        await AuthService.LoginAsync();
                                    }
                                    catch (Exception ee)
                                    {
                                        stateLogin = 1;
                                        stateEx = ee;
                                    }

                                    switch (stateLogin)
                                    {
                                        case 1:
                                            await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(stateEx, "");
                                            break;
                                        default:
                                            break;
                                    }

                                    // Both names are raised after the login attempt, whatever its
                                    // outcome.
                                    await RaisePropertyChanged("NotAuthenticated");
                                    await RaisePropertyChanged("IsAuthenticated");
                                }
                            }
                            finally
                            {
                                isBussy = false;
                            }
                        }
                    }
                });
                return diarySelectedCommandAsync;
            }
        }

        private IMvxAsyncCommand syncCommandAsync;
        public IMvxAsyncCommand SyncCommand
        {
            get
            {
                syncCommandAsync = syncCommandAsync ?? new MvxAsyncCommand(async () =>
                {
                    if (!isBussy)
                    {
                        // Nothing happens while no local changes are counted, so a tap before
                        // ShowLocalChangesNotification has finished counting is ignored.
                        if (LocalChangesCount > 0)
                        {
                            try
                            {
                                isBussy = true;

                                if (Connectivity.IsConnected())
                                {
                                    // The count is zeroed before navigating so the bound display
                                    // clears at once.
                                    LocalChangesCount = 0;
                                    await RaisePropertyChanged("LocalChangesCount");

                                    // Navigating with a result type waits until
                                    // SyncProjectsViewModel closes; its BoolWrapper result is
                                    // ignored, and the count is then recomputed.
                                    await navigationService.Navigate<GalroVan.Core.ViewModels.SyncProjectsViewModel, List<Project>, BoolWrapper>(null);

                                    await ShowLocalChangesNotification();
                                }
                                else
                                {
                                    await deltaUserDialogService.AlertAsync(GetResourceString("sync_CanNotInOffline"));
                                }
                            }
                            finally
                            {
                                isBussy = false;
                            }
                        }
                    }
                });

                return syncCommandAsync;
            }
        }


        /// <summary>
        /// HomeWebUrl fills placeholder {0} of the home_BasicText resource.
        /// </summary>
        public string HomeBasicText => string.Format(GetResourceString("home_BasicText"), JalvaTroCompanySettings.HomeWebUrl);

        public string HamburgerTitle => "Sem doma";

        /// <summary>
        /// Header changes are pushed before entry changes. An exception from either, such as the
        /// DeltaSyncException from the conflict screen, propagates to DiarySelectedCommand.
        /// </summary>
        private async Task SyncLocalData()
        {
            await SyncHeaderLocalData();
            await SyncEntriesLocalData();
        }

        private async Task SyncEntriesLocalData()
        {
            // The callback updates a progress dialog while the service pushes entry changes; the
            // dialog is hidden once the call returns, whether or not results came back.
            var syncResultInfos = await diarySyncService.SyncDiaryLocalChangesIfConnected(JalvaTroState.Diary, ShowDiarySyncServiceActionMessage);

            UserDialogs.Instance.Progress().Hide();
            if (syncResultInfos != null)
            {
                // Only results whose ErrorType is not None count as failures; when there are none,
                // the method ends here.
                if (syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                {
                    var solved = false;
                    // The question is asked again after each choice that does not set solved,
                    // which is the case after viewing local conflicts.
                    while (!solved)
                    {
                        var syncHelperQueryResult =
                            await SyncDialogHelper.ShowSynchronizationErrorConfirmation(syncResultInfos);
                        switch (syncHelperQueryResult)
                        {
                            case SyncHelperQueryResult.dropLocalConflictChanges:
                                // Dropping passes only the failed results to the service and then
                                // hides the progress dialog again.
                                await diarySyncService.DropLocalChangesIfConnected(syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).ToList(),
                        ShowDiarySyncServiceActionMessage);
                                UserDialogs.Instance.Progress().Hide();
                                solved = true;
                                break;
                            case SyncHelperQueryResult.solveConflicts:
                                // The conflict screen returns a SyncResult. Every entry still
                                // failing after it is logged and reported to App Center Crashes
                                // one by one, and then a DeltaSyncException stops the diary from
                                // opening.
                                var syncResult = await this.navigationService.Navigate<GalroVan.Core.ViewModels.SyncEntriesConflictsViewModel, List<RecordSyncResultInfo>,
                                    SyncResult>(syncResultInfos);
                                if (syncResult.EntrySyncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                                {
                                    foreach (var e in syncResult.EntrySyncResultInfos.Where(p => p.ErrorType != SyncErrorType.None))
                                    {
                                        try
                                        {
                                            Log.Error($"SyncEntryError");
                                            Log.Error(e.ToString());
                                            Microsoft.AppCenter.Crashes.Crashes.TrackError(new GalroVan.Core.Services.SyncServiceImplementations.DeltaSyncException(e.ToString()));
                                        }
                                        catch (Exception ee)
                                        {
                                            Log.Error(ee.Message);
                                        }
                                    }
                                    throw new GalroVan.Core.Services.SyncServiceImplementations.DeltaSyncException();
                                }
                                solved = true;
                                break;
                            case SyncHelperQueryResult.showLocalConflicts:
                                // Viewing local conflicts changes nothing, so the loop asks the
                                // question again when that view closes.
                                await this.navigationService.Navigate<ConflictEntriesViewModel, List<RecordSyncResultInfo>, List<RecordSyncResultInfo>>(
                                    syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).ToList());
                                break;
                        }
                    }
                }
            }
        }

        private async Task SyncHeaderLocalData()
        {
            // Pushes the header changes of the opened diary, reporting progress through the same
            // callback as the entry sync.
            var syncResultInfos = await diarySyncService.SyncDiaryLocalHeaderChangesIfConnected(JalvaTroState.Diary, ShowDiarySyncServiceActionMessage);

            UserDialogs.Instance.Progress().Hide();
            if (syncResultInfos != null)
            {
                if (syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                {
                    // Failures are handled per day: the yes/no question is asked when a result's
                    // Date differs from the previous one, and the answer is reused for the
                    // following results of that day. For dates D1, D1, D2 in that order the user
                    // answers twice; for D1, D2, D1, three times.
                    DateTime? solvedDay = new DateTime?();
                    bool discardSolvedDayData = true;
                    foreach (var se in syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).ToList())
                    {
                        // Null entries in the result list are skipped.
                        if (se != null)
                        {
                            if (solvedDay != se.Date)
                            {
                                solvedDay = se.Date;
                                discardSolvedDayData = await SyncDialogHelper.ShowSynchronizationErrorYesNoConfirmation(
                                    se, SyncQueryType.header);
                                // Keeping a day's local data first clears the non-working-day or
                                // user-lock flag behind a DayNonWorking or DayUserLock error; this
                                // happens once per change of day.
                                if (!discardSolvedDayData)
                                {
                                    if (se.ErrorType == SyncErrorType.DayNonWorking)
                                    {
                                        await diaryService.SetDiaryNonWorkingDay(JalvaTroState.Diary, se.Date, false);
                                    }
                                    else if (se.ErrorType == SyncErrorType.DayUserLock)
                                    {
                                        await diaryService.SetDiaryDayUserLock(JalvaTroState.Diary, se.Date, false);
                                    }
                                }
                            }

                            // Each failed result follows the answer for its day: discarding drops
                            // its local header changes, and keeping syncs its section header for
                            // that date again.
                            if (discardSolvedDayData)
                            {
                                await diarySyncService.DiscardSectionHeaderLocalChanges(se);
                            }
                            else
                            {
                                await diarySyncService.SyncSectionLocalHeader(se.Section, se.Date);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Progress callback for both sync passes. Header and entry actions show a black-masked
        /// progress dialog with messageObject.Value as the percentage, and any other action shows
        /// messageObject.Text as a toast.
        /// </summary>
        private void ShowDiarySyncServiceActionMessage(DailyLogSyncServiceAction dailyLogServiceAction, SyncServiceActionTextValueObject messageObject)
        {
            if (dailyLogServiceAction == DailyLogSyncServiceAction.SyncLocalHeaderChages)
            {
                UserDialogs.Instance.Progress(GetResourceString("dailyLog_SyncLocalHeaderChanges"),
                maskType: MaskType.Black).PercentComplete = messageObject.Value;
            }
            else if (dailyLogServiceAction == DailyLogSyncServiceAction.SyncLocalEntryChages)
            {
                UserDialogs.Instance.Progress(GetResourceString("dailyLog_SyncLocalChanges"),
                    maskType: MaskType.Black).PercentComplete = messageObject.Value;
            }
            else
            {
                DeltaUserDialogs.Toast(messageObject.Text);
            }
        }

        private async Task ShowAlertsMessage(List<WeatherAlert> alerts)
        {
            // Builds one text from all alerts, with a newline before every alert after the first.
            // Each alert gives title and description, then its issue and expiry times on the next
            // line; for alerts A and B the text is A's block, a newline, then B's block.
            string allAlert = "";
            foreach (var alert in alerts)
            {
                if (allAlert != "")
                {
                    allAlert += "\n";
                }
                allAlert += $"{alert.Title} : {alert.Description} \n {alert.IssuedAt} - {alert.Expires}";
            }

            // ConfirmAlertAsync returns true for the details button. Only the first alert's Uri is
            // opened, in the external browser.
            var showDetails = await DeltaUserDialogs.ConfirmAlertAsync(allAlert, GetResourceString("weather_Alert"),
                GetResourceString("common_Details"));
            if (showDetails)
            {
                await Browser.OpenAsync(alerts.First().Uri, BrowserLaunchMode.External);
            }

        }

    }
}
