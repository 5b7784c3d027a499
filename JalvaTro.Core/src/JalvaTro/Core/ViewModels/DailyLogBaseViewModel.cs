/*
 * Keeps one section of a daily log page in step with the diary and date held in the shared
 * JalvaTroState. It pushes locally edited header and entries to the server and handles deleting,
 * multiselect and copy messages. RefreshDataRequestAsync is the central path. It runs when the
 * section becomes visible, when its Section changes, or when a DeltaDataUpdatedMessage asks for
 * it. It loads the Day and stores it on both JalvaTroState and the parent
 * DailyLogFragmentViewModel, runs header sync and then entry sync, and finally calls the
 * subclass's RefreshDataAsync. Subclasses supply data loading and deleting, and they override the
 * sync hooks, which here report nothing to sync. Nothing is refreshed until
 * DailyLogFragmentViewModel is assigned.
 */
using Acr.UserDialogs;
using JalvaTro.Core.Classes;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Services;
using JalvaTro.Core.Properties;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Core.Utils;
using JalvaTro.Core.ViewModels.Sync;
using JalvaTro.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using JalvaTro.Data.Classes;
using GalroVan.Data.Classes;
using GalroVan.Core.Helpers;
using System.Threading;
using GalroVan.Core.Classes;
using GalroVan.Core.OfflineDataProvider;
using MvvmCross.Core;
using GalroVan.Data;
using JalvaTro.Data;
using Plugin.Settings.Abstractions;
using JalvaTro.Data.Models.Day;
using JalvaTro.Data.Models.Sync;
using GalroVan.Core.Services.SyncServiceImplementations;
using GalroVan.Core.ViewModels;
using Microsoft.AppCenter.Crashes;

namespace JalvaTro.Core.ViewModels
{
    public abstract partial class DailyLogBaseViewModel : SectionBaseViewModel, IBaseViewModel
    {
        private bool _ShowIsRefreshing;
        /// <summary>
        /// Backing field for Section. The setter replaces it only when no section is held yet or
        /// when the new section has a different Id.
        /// </summary>
        private Section _section;

        #region Parent variables
        /// <summary>
        /// Parent fragment that owns the shared Day, the FAB flags, the toolbar items and the
        /// DiaryService. RefreshDataRequestAsync returns false while it is null, and the
        /// VisibleToUser setter writes its ActiveViewModel when the section becomes visible.
        /// </summary>
        public DailyLogFragmentViewModel DailyLogFragmentViewModel { get; set; }
        #endregion

        /// <summary>
        /// Read for two flags: NoOfflineEditingModeGlobal, which turns off the sync step of a
        /// refresh, and ServerSyncPriorityPreference, which decides whether a temporary day lock
        /// prompts the user.
        /// </summary>
        protected ISettings settings;
        /// <summary>
        /// Kept so that the "DailyLogClose" message can unsubscribe this instance. Holding the
        /// token in a field also keeps the subscription alive, because MvvmCross messenger
        /// subscriptions are dropped once their token is collected.
        /// </summary>
        protected readonly MvxSubscriptionToken _token;
        #region Daily Log Consructor

        public IDeltaUserDialogService DeltaUserDialogService;

        public JalvaTroState JalvaTroState { get; set; }

        /// <summary>
        /// Subscribes to the messenger while the object is being constructed, so messages can
        /// arrive before DailyLogFragmentViewModel is set. The null check in
        /// RefreshDataRequestAsync covers that window.
        /// </summary>
        public DailyLogBaseViewModel(
            IMvxNavigationService navigationService,
            IMvxLogProvider logProvider,
            IDeltaUserDialogService deltaUserDialogService,
            JalvaTroState jalvaTroState,
            ISettings settings)
            : base (navigationService, logProvider)
        {
            this.JalvaTroState = jalvaTroState;
            this.DeltaUserDialogService = deltaUserDialogService;

            this._token = MvxMessenger.Subscribe<DeltaDataUpdatedMessage>(OnMessageReceived);
            this.settings = settings;
        }

        #endregion

        public virtual async Task DailyLogBasePropertyChanged(string whichProperty = "")
        {
            await RaisePropertyChanged(whichProperty);
        }

        #region Helpers
        /// <summary>
        /// Removes the locally stored entries of the section for one date. It is called when the
        /// loaded Day reports no data for this section, and on the "DeleteLocalDayData" message.
        /// </summary>
        protected abstract Task DeleteLocalEntryDayData(Section section, DateTime date);

        public bool UpdatedAtVisible
        {
            get
            {
                // True when the section defines a field named UpdatedAt whose mode is anything
                // other than Hidden.
                return Section.Fields.Exists
                    (f => f.Name == "UpdatedAt" && f.Mode != SectionFieldMode.Hidden);
            }
        }
        #endregion

        public string IconName { get; set; }

        /// <summary>
        /// The getter returns false whatever was stored. Setting the property still updates the
        /// backing field and raises a change notification through SetProperty when the value
        /// differs.
        /// </summary>
        public bool ShowIsRefreshing
        {
            get
            {
                return false;
            }
            
            set
            {
                SetProperty(ref _ShowIsRefreshing, value);
            }
        }

        /// <summary>
        /// Guard for BaseActionCommand so that only one DoBaseActionCommandAsync runs at a time.
        /// </summary>
        protected bool Busy { get; set; }

        public bool ListViewEnabled
        {
            get { return _listViewEnabled; }
            set { SetProperty(ref _listViewEnabled, value); }
        }

        public override void ViewAppearing()
        {
            // The list is enabled again each time the view appears, before the base class handles
            // the event.
            ListViewEnabled = true;
            base.ViewAppearing();
        }

        /// <summary>
        /// Date whose data is currently loaded. RefreshDataRequestAsync and Loaded compare only its
        /// Date part with JalvaTroState.Date. Resetting it to MinValue makes the next non-forced
        /// refresh load again, as is done on a diary change, on InvalidateDayData and when a hidden
        /// section copies.
        /// </summary>
        protected DateTime _haveDataFor { get; set; } = DateTime.MinValue;
        protected string _FilterQuery;
        public string FilterQuery
        {
            get { return _FilterQuery; }
            set
            {
                SetProperty(ref _FilterQuery, value);
                // FilterChange runs on every assignment, even when SetProperty found the value
                // unchanged.
                FilterChange(value);
            }
        }

        public bool CanSearch { get; set; } = true;
        private bool _visibleToUser;
        private bool _listViewEnabled;

        private bool _MultiselectMode;
        public bool MultiselectMode
        {
            get { return _MultiselectMode; }
            set
            {
                // MultiselectModeChanged is called only on a real change. Setting the same value
                // twice therefore does not run it twice.
                if (_MultiselectMode != value)
                {
                    SetProperty(ref _MultiselectMode, value);
                    MultiselectModeChanged();
                }
            }
        }

        /// <summary>
        /// By default a filter change only tells the view that MappedEntryList must be re-read.
        /// Subclasses override this to apply the filter itself.
        /// </summary>
        protected virtual void FilterChange(string _filter)
        {
            RaisePropertyChanged("MappedEntryList");
        }

        public BaseEditableSyncModel SelectedItem { get; set; }

        public override Section Section
        {
            get { return _section; }
            set
            {
                // A section with the same Id as the current one is ignored, even when it is a
                // different object. A new section starts a refresh only if the view is visible,
                // and the returned task is not awaited.
                if (_section == null || _section.Id != value.Id)
                {
                    SetProperty(ref _section, value);
                    if(VisibleToUser)
                        RefreshDataRequestAsync();
                }
            }
        }

        public bool VisibleToUser
        {
            get
            {
                return _visibleToUser;
            }
            set
            {
                // The old and new values are compared before SetProperty stores the new one, so
                // that only a false-to-true change triggers the refresh below.
                var ChangedValue = (_visibleToUser != value);
                SetProperty(ref _visibleToUser, value);
                if (value && ChangedValue)
                {
                    // The section that has just become visible registers itself as the parent's
                    // active view model, then starts a refresh that is not awaited.
                    DailyLogFragmentViewModel.ActiveViewModel = this;
                    RefreshDataRequestAsync();
                }
                // MultiselectMode is re-announced on every assignment, whether or not the value
                // changed.
                RaisePropertyChanged("MultiselectMode");
                _log.Warn("VisibleToUser: " + value.ToString() + ", "+GetType().Name);
            }
        }

        protected DateTime SelectedDay
        {
            get
            {
                // The selected day is not stored here. It always reads the shared state's date, so
                // the sync methods follow date changes made elsewhere.
                return JalvaTroState.Date;
            }
        }

        private string _InfoText;
        public virtual string InfoText
        {
            get
            {
                return _InfoText;
            }

            set
            {
                SetProperty(ref _InfoText, value);
            }
        }

        /// <summary>
        /// Implemented by each section to load its entries. RefreshDataRequestAsync passes whether
        /// the Day reports any data for this section, and a true result makes it re-announce
        /// ReadOnly, HasEntries and UserLockVisibility.
        /// </summary>
        public abstract Task<bool> RefreshDataAsync(bool refreshSourceData = true);
        
        /// <summary>
        /// Returns true when the refresh completed, and false when it was skipped for a missing
        /// parent or failed in a handled way. An unhandled exception is rethrown. With forceRefresh
        /// false it only reloads when needed. The retry, sync and error paths call it again
        /// recursively.
        /// </summary>
        public virtual async Task<bool> RefreshDataRequestAsync(bool forceRefresh = false, bool skipSync = false)
        {
            bool result = false;
            if (this.DailyLogFragmentViewModel == null)
            {
                return false;
            }
            // The reload runs when the section is visible, belongs to the current diary and has
            // data for another date, or whenever forceRefresh is true. For example, data loaded
            // for 10 March with the date now 11 March gives a reload. When no reload runs, the
            // method goes straight to the toolbar update below and returns false.
            if ((VisibleToUser && _section.DiaryId == JalvaTroState.Diary.Id && _haveDataFor.Date != JalvaTroState.Date.Date) || forceRefresh)
            {
                DeltaUserDialogs.ShowLoading(Resources.common_LoadingData, MaskType.Black);
                ShowIsRefreshing = true;
                try
                {
                    DailyLogFragmentViewModel.FabVisibility = false;
                    DailyLogFragmentViewModel.DescriptionFabVisibility = false;
                    // Any multiselect state is dropped before new data arrives, and the FABs stay
                    // hidden until the end of the refresh decides them again.
                    MultiselectMode = false;
                    // The Day is fetched again only when there is no shared Day, or when it is for
                    // another date or diary, or when the parent holds a different Day object, or
                    // when the refresh is forced. Otherwise the existing Day is reused and only
                    // sync and RefreshDataAsync run.
                    if ((JalvaTroState.Day == null || JalvaTroState.Date != JalvaTroState.Day.Date ||
                         JalvaTroState.Diary.Id != JalvaTroState.Day.DiaryId ||
                         DailyLogFragmentViewModel.Day != JalvaTroState.Day) || forceRefresh)
                    {
                        Day day = null;
                        Day localDay = null;
                        try
                        {
                            // The local copy is read first to learn whether it has unsaved edits.
                            // A day missing offline is treated as Unchanged, so the server path
                            // below is taken.
                            localDay = await DailyLogFragmentViewModel.DiaryService.GetDiaryDayAsync(JalvaTroState.Diary, JalvaTroState.Date, RequiredDataSource.Local);
                        }
                        catch (NotFoundOfflineException) { localDay = new Day() { EditState = EditState.Unchanged }; }

                        try
                        {
                            // A locally edited day is pushed through SyncLocalDay, which returns
                            // the resulting Day. An unchanged day is fetched ServerFirst.
                            if (localDay.EditState != EditState.Unchanged)
                            {
                                day = await DailyLogFragmentViewModel.DiaryService.SyncLocalDay(JalvaTroState.Diary, JalvaTroState.Date);
                            }
                            else
                            {
                                day = await DailyLogFragmentViewModel.DiaryService.GetDiaryDayAsync
                                    (JalvaTroState.Diary, JalvaTroState.Date, RequiredDataSource.ServerFirst, true, true);
                            }
                        }
                        catch (InvalidRequestException ex)
                        {
                            // After an invalid request, the user is alerted and the day is fetched
                            // once more from the server, with the fourth argument set to false
                            // this time.
                            await new ExceptionAlertHelper(DeltaUserDialogService, false).ShowAlertAsync(ex, GetResourceString("sync_TaskCancelledException"));
                            day = await DailyLogFragmentViewModel.DiaryService.GetDiaryDayAsync
                                (JalvaTroState.Diary, JalvaTroState.Date, RequiredDataSource.ServerFirst, false, true);
                        }
                        catch (System.Exception allex)
                        {
                            // Extra properties sent with the App Center error report, so that the
                            // failing section class, section name and date can be identified.
                            Dictionary<string, string> crashPros = new Dictionary<string, string>()
                            {
                                { "class", GetType().Name },
                                { "section", this._section.Name },
                                { "day", this.JalvaTroState.Date.ToShortDateString()}
                            };
                            // Any other failure is logged to App Center and shown as a toast. day
                            // stays null, so the date check below returns false.
                            Crashes.TrackError(allex, crashPros);
                            DeltaUserDialogService.Toast(GetResourceString("sync_ServerRewriteLocalChanges"));
                        }

                        // The answer is accepted only if it still matches the current date and
                        // diary. Otherwise false is returned without touching state, so a stale
                        // answer cannot replace the shared Day. The loading mask and refresh flag
                        // are cleared first.
                        if (day != null && JalvaTroState.Date == day.Date && JalvaTroState.Diary.Id == day.DiaryId)
                        {
                            JalvaTroState.Day = day;
                            DailyLogFragmentViewModel.Day = JalvaTroState.Day;
                        }
                        else
                        {
                            ShowIsRefreshing = false;
                            DeltaUserDialogs.HideLoading();
                            return false;
                        }

                        // Views bound to day-level flags must re-read them once a new Day is in
                        // place.
                        await RaisePropertyChanged("NonWorkingDayVisibility");
                        await RaisePropertyChanged("CopyAllVisibility");
                    }

                    // With no per-section list on the Day, the section is assumed to have data.
                    // Otherwise it needs an entry with its own Id and HasAnyData set. Example: the
                    // list holds {SectionId 5, HasAnyData false} and Section.Id is 5, so the value
                    // is false, local entries are deleted and RefreshDataAsync(false) is called.
                    bool sectionHasAnyData = JalvaTroState.Day.SectionsHasAnyData == null ||
                        (JalvaTroState.Day.SectionsHasAnyData.Exists(p => p.SectionId == Section.Id) &&
                        JalvaTroState.Day.SectionsHasAnyData.Find(p => p.SectionId == Section.Id).HasAnyData);

                    // Local changes are pushed first: the header, then the entries, but the
                    // entries only if the header sync did not change server data. When either sync
                    // changed data, the refresh restarts forced and with skipSync true. The second
                    // pass reloads without syncing again, which ends the recursion.
                    if (!skipSync && !settings.GetValueOrDefault(GlobalSettings.NoOfflineEditingModeGlobal, false))
                    {
                        var syncResult = await SyncLocalHeaderAsync();
                        if (!syncResult.ServerDataChanged)
                            syncResult = await SyncLocalDataAsync();
                        if (syncResult.ServerDataChanged)
                        {
                            return await RefreshDataRequestAsync(true, true);
                        }
                    }
                    // When the server reports no data for this section on this day, locally stored
                    // entries for it are removed before loading.
                    if (!sectionHasAnyData)
                        await DeleteLocalEntryDayData(Section, JalvaTroState.Date);
                    if (await RefreshDataAsync(sectionHasAnyData)) {
                        await DailyLogFragmentViewModel.RaisePropertyChanged("UserLockVisibility");
                        await RaisePropertyChanged("ReadOnly");
                        await RaisePropertyChanged("HasEntries");
                    }
                    result = true;
                }
                catch (Exception ex) when(ex is TaskCanceledException || ex is OperationCanceledException || ex is NotResponseException)
                {
                    result = false;
                    // Cancellation and no-response failures share one retry prompt, and only the
                    // message text differs. Answering Try Again repeats the refresh with the same
                    // forceRefresh and with sync enabled.
                    string message = (ex is NotResponseException) ? 
                        GetResourceString("sync_LoadingDataError") : 
                        GetResourceString("sync_TaskCancelledException");
                    var answer = await DeltaUserDialogs.ConfirmAsync(message, GetResourceString("sync_ServerError"), GetResourceString("common_TryAgain"));
                    if (answer)
                    {
                        return await RefreshDataRequestAsync(forceRefresh);
                    }
                    else
                    {
                        ClearData();
                        // If the user declines the retry, an empty day with Lock.Changing is
                        // stored. ReadOnly then returns true, because only None allows
                        // editing.
                        JalvaTroState.Day = new Day() { LockInfo = new LockInfo() { Lock = Lock.Changing }, Date = JalvaTroState.Date };
                        DailyLogFragmentViewModel.Day = JalvaTroState.Day;
                    }
                }
                catch (NotFoundOfflineException)
                {
                    await DeltaUserDialogs.AlertAsync(GetResourceString("dailyLog_Day_NoOfflineDayData"));
                    ClearData();
                    // When the day exists neither online nor offline, an empty Day for the current
                    // diary and date is stored, so that bindings have a Day to read.
                    JalvaTroState.Day = new Day() { HasAnyData = false, Date = JalvaTroState.Date, DiaryId = JalvaTroState.Diary.Id };
                    DailyLogFragmentViewModel.Day = JalvaTroState.Day;
                }
                catch (ServerException ex)
                {
                    // Server and sync errors are shown through ExceptionAlertHelper, and the
                    // method returns false.
                    await new ExceptionAlertHelper(DeltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(ex);
                    return false;
                }
                catch(DeltaSyncException ex)
                {
                    await new ExceptionAlertHelper(DeltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(ex);
                    return false;
                }
                catch (Exception ex)
                {
                    // Any other failure clears the refresh flag and the loading mask before the
                    // exception is thrown again.
                    ShowIsRefreshing = false;
                    DeltaUserDialogs.HideLoading();
                    throw ex;
                }
            }

            // The toolbar and FAB state are refreshed only when the section is visible, whether or
            // not a reload took place. The description FAB can only be shown by the
            // DailyLogBaseViewModelWithDescription subclass.
            if (VisibleToUser)
            {
                _log.Info("RefreshDataRequestAsync: RefreshToolBar");
                RefreshToolBar();

                _log.Info("RefreshDataRequestAsync: GetFabVisibility");
                DailyLogFragmentViewModel.FabVisibility = GetFabVisibility();
                DailyLogFragmentViewModel.DescriptionFabVisibility = (this is DailyLogBaseViewModelWithDescription && ((DailyLogBaseViewModelWithDescription)this).GetDescriptionVisibility());
                await DailyLogFragmentViewModel.RaisePropertyChanged("DescriptionFabVisibility");
                await DailyLogFragmentViewModel.RaisePropertyChanged("MenuItemsVisibility");
                ShowIsRefreshing = false;
                DeltaUserDialogs.HideLoading();
            }
            return result;
        }
        
        /// <summary>
        /// The FAB is shown only when the day is editable and no multiselect is in progress.
        /// </summary>
        public virtual bool GetFabVisibility() 
        {
            return !ReadOnly && !MultiselectMode;
        }

        /// <summary>
        /// Hook for subclasses to empty their entry lists. RefreshDataRequestAsync calls it before
        /// it stores an empty Day.
        /// </summary>
        protected virtual void ClearData()
        {
        }

        protected virtual bool GetCopyVisibility()
        {
            // Copy is offered only when the day and section can be edited.
            return !this.ReadOnly;
        }

        /// <summary>
        /// A section is editable only when the day's lock is None and the section allows creating
        /// data. If the Day, LockInfo or Section is missing, the exception is caught, the missing
        /// object is logged, and the property returns true.
        /// </summary>
        public virtual bool ReadOnly
        {
            get
            {
                bool result = true;
                try
                {
                    result = (JalvaTroState.Day.LockInfo.Lock != Lock.None || !Section.CanMakeData);
                }
                catch (Exception ex)
                {
                    _log.Error("ReadOnly Get exception: " + ex.Message + ", " + GetType().Name);
                    if (JalvaTroState == null)
                        _log.Error("JalvaTroState=null");
                    else if (JalvaTroState.Day == null)
                        _log.Error("JalvaTroState.Day=null");
                    else if (JalvaTroState.Day.LockInfo == null)
                        _log.Error("JalvaTroState.Day.LockInfo=null");
                    if (Section == null)
                        _log.Error("Section=null");
                }
                return result;
            }
        }

        private DailyLogSyncServiceAction lastDailyLogServiceAction;

        /// <summary>
        /// Progress callback handed to SyncLocalEntriesIfConnected. SyncLocalEntryChages shows a
        /// progress dialog whose percent comes from messageObject.Value.
        /// SyncLocalEntryChagesException shows messageObject.Text as a toast. Other actions are
        /// ignored.
        /// </summary>
        protected void ShowDailyLogSyncServiceActionMessage(DailyLogSyncServiceAction dailyLogServiceAction, SyncServiceActionTextValueObject messageObject)
        {
            void ShowProgress(string title, int percentComplete)
            {
                // When the action differs from lastDailyLogServiceAction, the current progress
                // dialog is hidden before the new one is shown.
                if (lastDailyLogServiceAction != dailyLogServiceAction)
                {
                    UserDialogs.Instance.Progress(null, null, null, true, null).Hide();
                }
                UserDialogs.Instance.Progress(title, null, null, true, MaskType.Clear).PercentComplete = percentComplete;
            }

            switch (dailyLogServiceAction)
            {
                case DailyLogSyncServiceAction.SyncLocalEntryChages:
                    ShowProgress(GetResourceString("dailyLog_SyncLocalChanges"), messageObject.Value);
                    break;
                case DailyLogSyncServiceAction.SyncLocalEntryChagesException:
                    DeltaUserDialogs.Toast(messageObject.Text);
                    break;
            }
        }

        /// <summary>
        /// Pushes the locally changed day header for the selected date. The result has
        /// ServerDataChanged set to true when the server state changed, which tells
        /// RefreshDataRequestAsync to reload. With no local header change, the loop ends at once
        /// and ServerDataChanged stays false.
        /// </summary>
        public virtual async Task<SyncResult> SyncLocalHeaderAsync()
        {
            SyncResult defaultSynchronizationResult = new SyncResult()
            {
                ServerDataChanged = false
            };

            try
            {
                bool tryAgain = false;
                do
                {

                    var isLocalHeaderChanged = await IsLocalHeaderChangedAsync(Section, SelectedDay.Date);
                    if (isLocalHeaderChanged)
                    {
                        List<RecordSyncResultInfo> syncResultInfos = await SyncLocalHeaderIfConnectedAsync(Section, SelectedDay.Date);

                        // A temporary day lock prompts the user only when the server-priority
                        // preference is on. A true answer ends the loop, and a false answer runs
                        // the sync again.
                        if (syncResultInfos.Where(p => p.ErrorType == SyncErrorType.DayTemporaryLock).Any() &&
                            settings.GetValueOrDefault(GlobalSettings.ServerSyncPriorityPreference, false))
                        {
                            bool confirmed = await DeltaUserDialogs.ConfirmAlertAsync(GetResourceString("sync_TemporaryLockConflictTryAgain"), null,
                                GetResourceString("sync_DropChangesOption"), GetResourceString("common_TryAgain"));
                            tryAgain = !confirmed;
                        }
                        else
                        {
                            tryAgain = false;

                            // The whole error path below looks only at the first result's error
                            // type.
                            if (syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                            {
                                // обработать ошибки
                                if (syncResultInfos.FirstOrDefault().ErrorType != SyncErrorType.DayNonWorking &&
                                    syncResultInfos.FirstOrDefault().ErrorType != SyncErrorType.DayUserLock)
                                {
                                    // Inside a do-while, continue jumps to the while test. Since
                                    // tryAgain was just set to false, the loop ends, and the
                                    // default result with ServerDataChanged false is returned.
                                    continue;
                                }

                                // A true answer to the error dialog also leaves through the while
                                // test and returns the default result. A false answer goes on to
                                // clear the conflicting flag.
                                if (await SyncDialogHelper.ShowSynchronizationErrorYesNoConfirmation(syncResultInfos, SyncQueryType.header))
                                {
                                    continue;
                                }

                                switch (syncResultInfos.FirstOrDefault().ErrorType)
                                {
                                    case SyncErrorType.DayNonWorking:
                                        // The local non-working flag or user lock is cleared, so
                                        // that the header can be synced again without the
                                        // conflict.
                                        await DailyLogFragmentViewModel.DiaryService.SetDiaryNonWorkingDay(JalvaTroState.Diary, JalvaTroState.Date, false);
                                        break;
                                    case SyncErrorType.DayUserLock:
                                        await DailyLogFragmentViewModel.DiaryService.SetDiaryDayUserLock(JalvaTroState.Diary, JalvaTroState.Date, false);
                                        break;
                                }

                                // перед тем как продолжить синхронизацию записей дня, синхронизируем заголовок дня с сервером.
                                var syncLocalHeaderResult = await SyncLocalHeaderAsync();
                                // If the repeated header sync still reports errors,
                                // DeltaSyncException is thrown. RefreshDataRequestAsync catches
                                // it, shows an alert and returns false.
                                if (syncLocalHeaderResult != null && syncLocalHeaderResult.EntrySyncResultInfos != null)
                                    if (syncLocalHeaderResult.EntrySyncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                                        throw new DeltaSyncException();
                                defaultSynchronizationResult = syncLocalHeaderResult;
                                defaultSynchronizationResult.ServerDataChanged = true; // если и произошла ошибка, то это значит, что данные всё равно серверные
                                return syncLocalHeaderResult;
                            }
                            else
                            {
                                // A header pushed without errors means the server data changed, so
                                // the caller reloads.
                                defaultSynchronizationResult.ServerDataChanged = true;
                            }
                        }
                    }
                } while (tryAgain);

            }
            catch (NotResponseSyncException)
            {
                // No-response and disconnection failures offer a retry that restarts the whole
                // header sync. If the user declines, the default result is returned.
                if (await DeltaUserDialogs.ConfirmAsync(GetResourceString("sync_NotResponseDurnningSync"),
                    GetResourceString("sync_ServerError"),
                    GetResourceString("common_TryAgain")))
                {
                    return await SyncLocalHeaderAsync();
                }
            }
            catch (NotConnectedSyncException)
            {
                if (await DeltaUserDialogs.ConfirmAsync(GetResourceString("sync_DisconnectedDurnningSync"),
                    GetResourceString("sync_ServerError"),
                    GetResourceString("common_TryAgain")))
                {
                    return await SyncLocalHeaderAsync();
                }
            }

            return defaultSynchronizationResult;
        }

        /// <summary>
        /// Pushes locally changed entries for the selected section and date, and follows the same
        /// retry, temporary-lock and error-dialog pattern as SyncLocalHeaderAsync. When no entries
        /// are changed locally, it returns ServerDataChanged false without contacting anything.
        /// </summary>
        public virtual async Task<SyncResult> SyncLocalDataAsync()
        {
            SyncResult defaultSynchronizationResult = new SyncResult()
            {
                ServerDataChanged = false
            };

            try
            {
                bool tryAgain = false;
                do
                {
                    var recordsToSynchronize = await GetLocalChangedEntriesId(Section, SelectedDay.Date);
                    if (recordsToSynchronize.Count > 0)
                    {
                        List<RecordSyncResultInfo> syncResultInfos = await SyncLocalEntriesIfConnected(Section, SelectedDay.Date, ShowDailyLogSyncServiceActionMessage);
                        // Any returned result counts as a server change, including results that
                        // carry errors. For example, three pushed entries give three results, and
                        // ServerDataChanged is true.
                        defaultSynchronizationResult.ServerDataChanged = syncResultInfos.Count > 0;

                        if (syncResultInfos.Where(p => p.ErrorType == SyncErrorType.DayTemporaryLock).Any() &&
                            settings.GetValueOrDefault(GlobalSettings.ServerSyncPriorityPreference, false))
                        {
                            bool confirmed = await DeltaUserDialogs.ConfirmAlertAsync(GetResourceString("sync_TemporaryLockConflictTryAgain"), null,
                                GetResourceString("sync_DropChangesOption"), GetResourceString("common_TryAgain"));
                            tryAgain = !confirmed;
                        }
                        else
                        {
                            tryAgain = false;

                            if (syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                            {
                                // обработать ошибки
                                if (!await SyncDialogHelper.ShowSynchronizationErrorYesNoConfirmation(syncResultInfos, SyncQueryType.entry))
                                {
                                    // Before navigating, the sync progress dialog and the loading
                                    // mask are hidden, so that they do not cover the conflict
                                    // screen.
                                    UserDialogs.Instance.Progress(null, null, null, true, null).Hide();
                                    DeltaUserDialogs.HideLoading();

                                    // запускаем в показ экран для отображения ошибок, внесённых пользователем в предыдущих данных.
                                    var result = await navigationService.Navigate<SyncEntriesConflictsViewModel, List<RecordSyncResultInfo>, SyncResult>(syncResultInfos);
                                    // The conflict screen's result is returned in place of the
                                    // default one. If it still carries errors, DeltaSyncException
                                    // is thrown.
                                    if (result.EntrySyncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                                        throw new DeltaSyncException();
                                    return result;
                                }
                            }
                        }
                    }
                } while (tryAgain);
            }
            catch (NotResponseSyncException)
            {
                // Retrying restarts the whole entry sync from the lookup of changed entries.
                if (await DeltaUserDialogs.ConfirmAsync(GetResourceString("sync_NotResponseDurnningSync"),
                    GetResourceString("sync_ServerError"),
                    GetResourceString("common_TryAgain")))
                {
                    return await SyncLocalDataAsync();
                }
            }
            catch (NotConnectedSyncException)
            {
                if (await DeltaUserDialogs.ConfirmAsync(GetResourceString("sync_DisconnectedDurnningSync"),
                    GetResourceString("sync_ServerError"),
                    GetResourceString("common_TryAgain")))
                {
                    return await SyncLocalDataAsync();
                }
            }

            return defaultSynchronizationResult;
        }

        /// <summary>
        /// The hooks below are overridden by sections that support offline editing. Their defaults
        /// report no changed entries, no changed header and no sync results, so the sync steps do
        /// nothing.
        /// </summary>
        protected virtual async Task<List<int>> GetLocalChangedEntriesId(Section section = null, DateTime? date = null)
        {
            return await Task.FromResult(new List<int>());
        }

        protected virtual async Task<bool> IsLocalHeaderChangedAsync(Section section, DateTime date)
        {
            return await Task.FromResult(false);
        }

        protected virtual async Task<List<RecordSyncResultInfo>> SyncLocalEntriesIfConnected(Section section, DateTime? date, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            return await Task.FromResult(new List<RecordSyncResultInfo>());
        }

        protected virtual async Task<List<RecordSyncResultInfo>> SyncLocalHeaderIfConnectedAsync(Section section, DateTime? date)
        {
            return await Task.FromResult(new List<RecordSyncResultInfo>());
        }

        #region Deleting

        /// <summary>
        /// Asks for confirmation, deletes through DoDeleteEntry and publishes "DataDeleted" on
        /// success. Offline and no-response failures are shown as alerts and return false. The
        /// loading mask is hidden in finally on every exit, including when the user cancels the
        /// dialog.
        /// </summary>
        public virtual async Task<bool> DeleteEntry(int id)
        {
            try
            {
                if (await DeltaUserDialogs.ConfirmAsync(Resources.common_DeleteEntryQuery))
                {
                    DeltaUserDialogs.ShowLoading(Resources.common_DeletingSelectedEntries);
                    bool success = await DoDeleteEntry(id);
                    if (success)
                    {
                        MvxMessenger.Publish(new DeltaDataUpdatedMessage(this, "DataDeleted"));
                        return true;
                    }
                    
                    return false;
                }
                return false;
            }
            catch (NotConnectedException)
            {
                await DeltaUserDialogs.AlertAsync(Resources.sync_CanNotDeleteInOffline);
                return false;
            }
            catch (NotResponseException)
            {
                await DeltaUserDialogs.AlertAsync(Resources.sync_NotResponseExceptionTryLater);
                return false;
            }
            finally
            {
                DeltaUserDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Implemented by each section to delete one entry by id. It returns whether the entry was
        /// deleted.
        /// </summary>
        public abstract Task<bool> DoDeleteEntry(int id);

        public virtual async Task<bool> TestUpdateServerEntry(int id = 0)
        {
            // Returns false by default.
            return await Task.FromResult(false);
        }

        /// <summary>
        /// Deletes several entries after one confirmation and returns how many succeeded, or 0 when
        /// the user declines.
        /// </summary>
        public virtual async Task<int> DeleteSelected(List<int> selectedIdList)
        {
            int count = 0;
            if (await DeltaUserDialogs.ConfirmAsync(Resources.common_DeleteSelectedEntriesQuery))
            {
                try
                {
                    DeltaUserDialogs.ShowLoading(Resources.common_DeletingSelectedEntries);
                    // The caller's list is sorted and reversed in place, so [4, 1, 7] becomes [7,
                    // 4, 1].
                    selectedIdList.Sort();
                    selectedIdList.Reverse(); // remove from last to first
                    foreach (var item in selectedIdList)
                    {
                        // An invalid request on one entry is shown, and the loop moves on to the
                        // next id. A connection or no-response failure stops the remaining
                        // deletions.
                        try
                        {
                            if (await DoDeleteEntry(item))
                                count++;
                        }
                        catch (InvalidRequestException ex)
                        {
                            await new ExceptionAlertHelper(DeltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(ex);
                        }
                    }
                    // Only one "DataDeleted" message is published for the whole batch, and none at
                    // all when nothing was deleted.
                    if (count > 0)
                        MvxMessenger.Publish(new DeltaDataUpdatedMessage(this, "DataDeleted"));
                }
                catch (NotConnectedException)
                {
                    await DeltaUserDialogs.AlertAsync(Resources.sync_CanNotDeleteInOffline);
                }
                catch (NotResponseException)
                {
                    await DeltaUserDialogs.AlertAsync(Resources.sync_NotResponseExceptionTryLater);
                }
                finally
                {
                    DeltaUserDialogs.HideLoading();
                }
            }
            return count;
        }

        #endregion

        #region MVX Stuff
        IMvxAsyncCommand _baseActionCommand;
        public IMvxAsyncCommand BaseActionCommand
        {
            get
            {
                // The command is created once on first access. While Busy is set, a second
                // invocation only shows a toast instead of running the action again, and finally
                // clears Busy even when the action throws.
                _baseActionCommand = _baseActionCommand ?? new MvxAsyncCommand(
                    async () =>
                    {
                        if (!Busy)
                        {
                            Busy = true;
                            try
                            {
                                await DoBaseActionCommandAsync();
                            }
                            finally
                            {
                                Busy = false;
                            }
                        }
                        else
                        {
                            await DeltaUserDialogService.ToastAsync(GetResourceString(""));
                        }
                    });
                return _baseActionCommand;
            }
        }

        protected IMvxAsyncCommand _FABClickCommand;
        protected IMvxAsyncCommand _ForceRefreshCommand;

        public IMvxAsyncCommand ForceRefreshCommand
        {
            get
            {
                // A forced refresh that also runs the sync step, for pull-to-refresh style
                // actions.
                _ForceRefreshCommand = _ForceRefreshCommand ?? new MvxAsyncCommand(
                    async () =>
                    {
                            await RefreshDataRequestAsync(true);
                    });
                return _ForceRefreshCommand;
            }
        }
        #endregion

        #region commands and their methods

        /// <summary>
        /// The default action only writes a log line on a thread-pool task. Subclasses override it
        /// with their real action.
        /// </summary>
        public virtual async Task DoBaseActionCommandAsync()
        {
            await Task.Run(() =>
            {
                _log.Warn(GetType().ToString() + " : " + "DoBaseActionCommandAsync, " + ToString());
            });
        }

        #region ToolBar
        public virtual void RefreshToolBar()
        {
            _log.Info("DailyLogBase RefreshToolBar, " + GetType().ToString());
            // Toolbar state belongs to the visible section only. Both custom menu items are
            // cleared, so a subclass that overrides this method can set its own items after
            // calling base.
            if (this.DailyLogFragmentViewModel != null && _visibleToUser)
            {
                _log.Info("DailyLogBase RefreshToolBar 2, " + GetType().ToString());
                DailyLogFragmentViewModel.ToolBarMenuItem1 = null;
                DailyLogFragmentViewModel.ToolBarMenuItem2 = null;

                _log.Info("DailyLogBase RefreshToolBar 3, " + GetType().ToString());
                DailyLogFragmentViewModel.CopyVisibility = GetCopyVisibility();
                _log.Info("DailyLogBase RefreshToolBar 4, " + GetType().ToString());
            }
        }
        #endregion

        #region Select items

        private IMvxCommand<DailyEntryViewItem> _itemLongClick;
        public IMvxCommand<DailyEntryViewItem> ItemLongClickedCommand
        {
            get
            {
                // Created once. A long press on an editable day turns on multiselect and toggles
                // the pressed item. Later long presses only toggle, because MultiselectMode is
                // already true.
                _itemLongClick = _itemLongClick ??
                    new MvxCommand<DailyEntryViewItem>(
                        (x =>
                        {
                            if (x != null)
                            {
                                if (!this.ReadOnly)
                                {
                                    this.MultiselectMode = true;
                                    x.Selected = !x.Selected;
                                }
                            }
                        }));
                return _itemLongClick;
            }
        }
        #endregion

        #endregion

        #region Messenger

        public override string ToString()
        {
            // The section name is used in the log line written by DoBaseActionCommandAsync.
            return this.Section.Name;
        }

        public override bool Loaded
        {
            get
            {
                // Data counts as loaded only for a section of the current diary whose loaded date
                // equals the selected date.
                if (_section.DiaryId == JalvaTroState.Diary.Id)
                    return _haveDataFor.Date == JalvaTroState.Date.Date;
                else
                    return false;
            }
        }

        protected virtual async void OnMessageReceived(DeltaDataUpdatedMessage obj)
        {
            // Dispatches on the message's WhichData. Every handled case except
            // SearchViewQuerySubmitted, DailyLogClose and InvalidateDayData ends in a refresh or a
            // local delete.
            switch (obj.WhichData)
            {
                case "SelectedDateChanged":
                    _log.Warn("DailyLogBaseViewModel.OnMessageReceived.SelectedDateChanged");
                    await RefreshDataRequestAsync();
                    break;
                case "SelectedDiary":
                    if (JalvaTroState.Diary == null) break;
                    // Forgetting the loaded date makes the non-forced refresh reload for the new
                    // diary.
                    _haveDataFor = DateTime.MinValue;
                    await RefreshDataRequestAsync();
                    break;
                case "SelectedDateCopy":
                    // Each section receives the copy message, and only the one whose Id is first
                    // in SelectedSectionIds performs the copy.
                    var pars = obj.MessageContent as DatePickerParams;
                    if (pars.SelectedSectionIds[0] != Section.Id) // подходит ли этот "обработчик" для нашего контрола
                        break;
                    try
                    {
                        // Entries are copied from the date picked in the dialog into the current
                        // date. The forced refresh after the try runs even when the copy failed,
                        // so the list shows what was actually stored.
                        await CopySectionDay(pars.SelectedSectionIds, pars.SelectedDate, JalvaTroState.Date, true);
                    }
                    catch (InvalidRequestException ex)
                    {
                        _log.Error($"{GetType().ToString()} : SelectedDateCopy : {ex.Message}");
                        await new ExceptionAlertHelper(DeltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(ex);
                    }
                    await RefreshDataRequestAsync(true);
                    break;
                case "SelectedDateCopyAll":
                    await RefreshDataRequestAsync(true); // чтобы на всех секциях обновлялись данные
                    break;
                case "RefreshDataForced":
                    _log.Warn("OnMessageReceived.RefreshData");
                    await RefreshDataRequestAsync(true);
                    break;
                case "RefreshVisibleDataForced":
                    _log.Warn("OnMessageReceived.RefreshData");
                    // Unlike RefreshDataForced, this case refreshes only the visible section.
                    if (!VisibleToUser)
                        break;
                    await RefreshDataRequestAsync(true);
                    break;
                case "DeleteLocalDayData":
                    _log.Warn(@"OnMessageReceived.DeleteLocalDayData");
                    // Local entries are removed for the current section and date without
                    // reloading.
                    await this.DeleteLocalEntryDayData(this.Section, this.SelectedDay);
                    break;
                case "InvalidateDayData":
                    _log.Warn(@"OnMessageReceived.InvalidateDayData");
                    // The data is only marked stale here. The reload happens on the next refresh
                    // request.
                    _haveDataFor = DateTime.MinValue;
                    break;
                case "SearchViewQuerySubmitted":
                    _log.Warn("SearchViewQuerySubmitted");
                    // The query goes through the FilterQuery setter, so FilterChange is applied as
                    // well.
                    FilterQuery = obj.MessageContent as string;
                    break;
                case "DailyLogClose":
                    // After this, this instance receives none of the messages above.
                    MvxMessenger.Unsubscribe<DeltaDataUpdatedMessage>(_token);
                    break;
                default:
                    break;
            }

        }
        #endregion

        #region Copying


        /// <summary>
        /// The base implementation copies nothing and returns 0. Subclasses override it to do the
        /// actual copy. When the section is visible, a loading mask is shown and hidden around the
        /// work. When it is hidden, its loaded date is reset, so that the copied data is loaded the
        /// next time it is shown.
        /// </summary>
        protected virtual async Task<int> CopySectionDay(List<int> sectionIds, DateTime dateFrom, DateTime dateTo, bool copyWithAttachments = true)
        {
            if (_visibleToUser)
            {
                DeltaUserDialogs.ShowLoading(Resources.dailyLog_CopyingEntries, MaskType.Black);
            }
            else
                _haveDataFor = DateTime.MinValue;
            try
            {

            }
            finally
            {
                if (_visibleToUser)
                {
                    DeltaUserDialogs.HideLoading();
                }
            }

            return await Task.FromResult(0);
        }
        #endregion
    }
}
