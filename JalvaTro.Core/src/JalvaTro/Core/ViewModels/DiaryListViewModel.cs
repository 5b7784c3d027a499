/*
 * Lists a project's diaries, filters them by a search string and opens the one the user picks.
 * Prepare stores the project from the navigation parameters. Initialize then loads the diaries
 * sorted by type and subproject number, copies them into a separate filtered collection and, when
 * the project has a latitude, loads weather alerts. Tapping a diary runs DiaryClickCommand, which
 * loads the diary's people, partner history and sections, syncs its local changes, stores it in
 * the shared JalvaTroState and navigates to the daily log with its sections. Sync errors are
 * settled with the user in a loop before that navigation happens.
 */
using Acr.UserDialogs;
using GalroVan.Core.Helpers;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.Services.SyncServiceImplementations;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Properties;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Core.Utils;
using JalvaTro.Core.ViewModels.Sync;
using JalvaTro.Data;
using JalvaTro.Data.Models;
using JalvaTro.Data.Models.Sync;
using JalvaTro.Core.Services;
using JalvaTro.Core.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace JalvaTro.Core.ViewModels
{
    public partial class DiaryListViewModel : BaseViewModel<DiaryListParams>
    {

        /// <summary>
        /// Set in Prepare and read by GetDiaryList, Initialize and the weather alert lookup, so
        /// Prepare must run before Initialize.
        /// </summary>
        private Project Project;
        private ISectionService sectionService;
        private IDiaryService diaryService;
        private IDiarySyncService diarySyncService;
        private IDeltaUserDialogService deltaUserDialogService;
        /// <summary>
        /// Set when a diary tap starts handling and cleared in that handler's finally, so taps that
        /// arrive while a diary is opening are ignored rather than queued.
        /// </summary>
        private bool busy;
        public bool NavigateFromProjectList;
        private StartAppState StartAppState;
        private JalvaTroState JalvaTroState { get; set; }

        public DiaryListParams DiaryListParams { get; set; }

       /// <summary>
       /// Cleared when a diary starts opening and set again in ViewAppeared, so the list is locked
       /// while navigating away and unlocked on return.
       /// </summary>
       private bool _diaryListEnabled;

        public bool DiaryListEnabled
        {
            get { return _diaryListEnabled; }
            set { SetProperty(ref _diaryListEnabled, value); }
        }

        public DiaryListViewModel(IMvxNavigationService navigationService, IDiaryService diaryService, ISectionService sectionService,
            JalvaTroState jalvaTroState, IMvxLogProvider logProvider, StartAppState startAppState, IDiarySyncService diarySyncService, IDeltaUserDialogService deltaUserDialogService) : base(navigationService, logProvider)
        {
            this.diaryService = diaryService;
            this.sectionService = sectionService;
            this.deltaUserDialogService = deltaUserDialogService;
            this.JalvaTroState = jalvaTroState;
            this.DiaryListEnabled = true;
            this.StartAppState = startAppState;
            this.diarySyncService = diarySyncService;


            this.RefreshDiariesCommand = new MvxCommand(() => RefreshDiaries());

            // Joins every alert into one message, with an extra line break before each entry after
            // the first. For example, two alerts give "T1 : D1 \n I1 - E1 \n" then "\nT2 : D2 \n
            // I2 - E2 \n".
            ShowweatherAlertCommand = new MvxAsyncCommand(async() =>
            {

                string message = "";
                foreach (WeatherAlert alert in this.Alerts)
                {
                    if(message != "")
                    {
                        message += "\n";
                    }
                    message += string.Format("{0} : {1} \n {2} - {3}", alert.Title, alert.Description, alert.IssuedAt, alert.Expires);
                }
                // Confirming opens only the first alert's Uri, even when several alerts are
                // listed.
                if(   await deltaUserDialogService.ConfirmAlertAsync(message, this.GetResourceString("weather_Alert"), this.GetResourceString("common_Details"))){
                    await Browser.OpenAsync(Alerts.First().Uri);
                }
               

            });
            // Gives bindings an empty collection until Initialize replaces it.
            FilteredDiaries = new MvxObservableCollection<Data.Diary>();

        }

        public override void Prepare(DiaryListParams parameter)
        {
            this.Project = parameter.Project;
            this.NavigateFromProjectList = parameter.NavigateFromProjectList;
        }

      
        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();
                // The matching HideLoading is in finally, so the indicator goes away whether
                // loading succeeds or fails.
                deltaUserDialogService.ShowLoading(Resources.ResourceManager.GetString("common_LoadingData"), MaskType.Gradient);
                var diaries = await GetDiaryList();
                this.Loaded = true;
                this.Diaries = diaries;
                // A separate copy, so the search filter can replace FilteredDiaries without
                // touching Diaries.
                this.FilteredDiaries = new MvxObservableCollection<Diary>(this.Diaries);
                // Alerts are fetched only for projects with a latitude. A failure here is shown as
                // a toast and does not undo the diaries already loaded.
                if (this.Project.Latitude!=null)
                {
                    try
                    {
                        var alerts = await this.diaryService.GetWeatherAlerts(this.Project);
                        if (alerts != null && alerts.Count > 0)
                        {
                            this.HasAlerts = true;
                            this.Alerts = alerts;
                            // HasAlerts is a plain auto property that raises nothing itself, so
                            // the change is raised here.
                            await this.RaisePropertyChanged(() => HasAlerts);
                        }

                    }
                    catch (Exception)
                    {
                        await deltaUserDialogService.ToastAsync(GetResourceString("weather_WeatherAlertsLoadError"));
                    }
                }

            }
            catch (ServerException serverException)
            {
                // A ServerException is shown and not rethrown, so the view stays open with
                // whatever was loaded before the failure.
                await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(serverException);
            }
            catch (Exception e)
            {
                await deltaUserDialogService.AlertAsync(e.Message);
                // This rethrows the inner exception, or the exception itself when it has none.
                if (e.InnerException != null)
                    throw e.InnerException;
                throw;
            }
            finally
            {
                deltaUserDialogService.HideLoading();
                // LoadDiariesTask and RefreshShow raise no notifications of their own, so bindings
                // are refreshed here after every attempt.
                await this.RaisePropertyChanged(() => this.LoadDiariesTask);
                await RaisePropertyChanged(() => this.RefreshShow);
            }

        }

        private string _searchString;

        public MvxObservableCollection<Diary> FilteredDiaries
        {
            get { return _filteredDiaries; }
            set { SetProperty(ref _filteredDiaries, value); }
        }

        public string SearchString
        {
            get
            {
                return _searchString;
            }
            set
            {
                // Writes the backing fields directly and raises both notifications at the end. A
                // null or empty value restores a full copy of Diaries.
                _searchString = value;

                if (string.IsNullOrEmpty(value))
                {
                    _filteredDiaries = new MvxObservableCollection<Diary>(Diaries);
                }
                else
                {
                    // A diary matches when the search text occurs in its name, subproject name,
                    // subproject short name, responsible company or diary type name. Both sides
                    // are uppercased and compared with IgnoreNonSpace, so accents are ignored:
                    // "mull" matches "Müller" because "MULL" is found in "MÜLLER". Null optional
                    // fields become "" and never match a non-empty search.
                    CompareInfo compareInfo = CultureInfo.InvariantCulture.CompareInfo;
                    _filteredDiaries = new MvxObservableCollection<Diary>(Diaries.Where(p => compareInfo.IndexOf(p.Name.ToUpper(), value.ToUpper(), CompareOptions.IgnoreNonSpace) > -1
                                                                                     || compareInfo.IndexOf((p.SubprojectName?.ToString() ?? "").ToUpper(), value.ToUpper(), CompareOptions.IgnoreNonSpace) > -1
                                                                                     || compareInfo.IndexOf((p.SubprojectShortName?.ToString() ?? "").ToUpper(), value.ToUpper(), CompareOptions.IgnoreNonSpace) > -1
                                                                                     || compareInfo.IndexOf((p.ResponsibleForDiaryCompanyName?.ToString() ?? "").ToUpper(), value.ToUpper(), CompareOptions.IgnoreNonSpace) > -1
                                                                                     || compareInfo.IndexOf((p.DiaryTypeName?.ToString() ?? "").ToUpper(), value.ToUpper(), CompareOptions.IgnoreNonSpace) > -1).ToList());
                }
                RaisePropertyChanged(() => SearchString);
                RaisePropertyChanged(() => FilteredDiaries);
            }
        }

        public override async void ViewAppeared()
        {
            // Applies only when the app was started by a request for a project id other than the
            // current one. In that case it first navigates home and then hides any loading
            // indicator still shown.
            if (this.StartAppState.ResolveIntentRequest && this.StartAppState.ProjectId != 0 && (this.StartAppState.ProjectId != JalvaTroState.Project.Id))
            {
                try
                {
                    await this.NavigationService.Navigate<HomeViewModel>();
                }
                catch (NotFoundException e)
                {
                    await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(e);
                }
                this.deltaUserDialogService.HideLoading();
            }

            // Unlocks the list that DiaryClickCommand locked before navigating to the daily log.
            this.DiaryListEnabled = true;
            base.ViewAppeared();

        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();


        }

        public MvxNotifyTask LoadDiariesTask { get; private set; }
        public bool RefreshShow { get; set; }
        public IMvxCommand RefreshDiariesCommand { get; private set; }


        /// <summary>
        /// Sorted by Type and then by SubprojectNumber. For example, two diaries of the same type
        /// with subproject numbers 3 and 1 are listed as 1, then 3.
        /// </summary>
        public async Task<MvxObservableCollection<Diary>> GetDiaryList()
        {
            return new MvxObservableCollection<Diary>((await this.diaryService.GetDiariesAsync(this.Project)).OrderBy(o => o.Type).ThenBy(p => p.SubprojectNumber).ToList());
        }

        /// <summary>
        /// Starts empty, so clearing the search before Initialize finishes copies an empty list.
        /// </summary>
        private MvxObservableCollection<Diary> _Diaries = new MvxObservableCollection<Diary>();
        private MvxObservableCollection<Diary> _filteredDiaries;

        public MvxObservableCollection<Diary> Diaries
        {
            get { return _Diaries; }
            set { SetProperty(ref _Diaries, value); }
        }

        public bool HasAlerts
        {
            get;set;
        }
        public List<WeatherAlert> Alerts { get; private set; }

        public IMvxAsyncCommand ShowweatherAlertCommand { get; private set; }

        private MvxCommand<Diary> _DiaryCommand;
        public IMvxCommand DiaryClickCommand
        {
            get
            {
                // Built once on first access and cached, so every binding gets the same command
                // instance.
                _DiaryCommand = _DiaryCommand ?? new MvxCommand<Diary>(async diary =>
                {
                    if (!this.busy)
                    {
                        try
                        {

                            this.busy = true;
                            // A start date after today only shows an alert. The steps below still
                            // run and open the diary.
                            if (diary.DiaryStartDay.Date > DateTime.Now.Date)
                            {
                                await this.deltaUserDialogService.AlertAsync(string.Format(Resources.ResourceManager.GetString("diary_FutureSelectError"), diary.DiaryStartDay.Date.ToString()));
                            }
                            this.deltaUserDialogService.ShowLoading(null, MaskType.Gradient);
                            // Closes any open daily log before the new diary loads. Disabling the
                            // list keeps it from taking another selection meanwhile.
                            this.MvxMessenger.Publish(new DeltaDataUpdatedMessage(this, "DailyLogClose"));
                            this.DiaryListEnabled = false;

                            await this.diaryService.InsertLastAsync(diary);

                            // A failure loading authorized people is shown but does not stop the
                            // diary from opening.
                            try
                            {
                                diary.AuthorizedPersons = await this.diaryService.GetAuthorizedPeopleAsync(diary);
                            }
                            catch (Exception exception)
                            {
                                await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(exception);
                            }

                            try
                            {
                                diary.PartnersHistoryList = await this.diaryService.GetPartnerHistoryAsync(diary);
                            }
                            catch (NotConnectedException)
                            {
                                // Do nothing, because if it is not connected, it is not related to the server.
                            }
                            catch (Exception exception2)
                            {
                                await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(exception2);
                            }


                            // Stays null when the section request times out and the user declines
                            // to retry. That falls into the no-sections branch below.
                            DiarySections sections = null;

                            bool retry;
                            // Sections are retried only for a NotResponseException and only while
                            // the user confirms. Any other exception is shown and skips
                            // navigation.
                            do
                            {
                                retry = false;
                                try
                                {
                                    sections = await this.sectionService.GetSectionsListAsync(diary);
                                }
                                catch (NotResponseException notResponseException)
                                {
                                    if (await new ExceptionAlertHelper(this.deltaUserDialogService, SendCrashLogLevel.BaseException).ShowConfirmAlertAsync(notResponseException))
                                    {
                                        retry = true;
                                    }
                                }
                            } while (retry);


                            // The diary is stored in JalvaTroState before the empty check, so even
                            // a diary without sections becomes the current one. SyncLocalData
                            // reads it from there.
                            diary.Sections = sections;
                            this.JalvaTroState.Diary = diary;
                            if (sections == null || sections.Count == 0)
                            {
                                await this.deltaUserDialogService.AlertAsync(Resources.ResourceManager.GetString("diary_NoSections"));
                                // Returning here still runs finally, which hides loading and
                                // clears busy. DiaryListEnabled stays false until the view appears
                                // again.
                                return;
                            }
                            // Gives each section a link back to its diary before the sections are
                            // handed to the daily log.
                            foreach (Section section in sections)
                            {
                                section.Diary = diary;
                            }
                            
                            await SyncLocalData();
                            // The day to show is today's UTC date. It is set only after the sync
                            // succeeds and before the sections are published and navigation
                            // starts.
                            this.JalvaTroState.Date = DateTime.UtcNow.Date;
                            DeltaDataUpdatedMessage message = new DeltaDataUpdatedMessage(sections, "SelectedDiary");
                            this.MvxMessenger.Publish(message);
                            await this.NavigationService.Navigate<DailyLogFragmentViewModel, List<Section>>(sections);
                        }
                        catch (Exception exception)
                        {
                            // A failed step leaves the diary unopened; the error is shown instead
                            // of escaping the command.
                            await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(exception);
                        }
                        finally
                        {
                            this.deltaUserDialogService.HideLoading();
                            this.busy = false;
                        }
                    }
                });

                return _DiaryCommand;
            }
        }

        /// <summary>
        /// A null result means there is nothing to report. When any entry has an error, the user is
        /// asked what to do until a choice settles it: drop the failing local changes, or resolve
        /// them on the conflicts screen. Viewing the local conflicts, or any other answer, leaves
        /// the loop running, so the question is asked again.
        /// </summary>
        private async Task SyncLocalData()
        {
            // Syncs only the selected diary, which was stored in JalvaTroState just before this
            // call. Progress updates go through ShowDiarySyncServiceActionMessage, so the progress
            // dialog it opens is hidden here whatever the outcome.
            List<RecordSyncResultInfo> syncResultInfos = await this.diarySyncService.SyncDiaryLocalChangesIfConnected(this.JalvaTroState.Diary, ShowDiarySyncServiceActionMessage);
            UserDialogs.Instance.Progress().Hide();
            if (syncResultInfos != null)
            {

                if (syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                {
                    bool solved = false;

                    while (!solved)
                    {
                        switch (await SyncDialogHelper.ShowSynchronizationErrorConfirmation(syncResultInfos))
                        {
                            case SyncHelperQueryResult.dropLocalConflictChanges:
                                // Only the entries with errors are dropped. Entries that synced
                                // are kept.
                                await this.diarySyncService.DropLocalChangesIfConnected(syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).ToList(), ShowDiarySyncServiceActionMessage);
                                UserDialogs.Instance.Progress().Hide();
                                solved = true;
                                break;
                            case SyncHelperQueryResult.solveConflicts:
                                // Waits for the conflicts screen to close and return its result
                                // before checking what is still unresolved.
                                var syncEntriesConflictsResult = await this.navigationService.Navigate<SyncEntriesConflictsViewModel, List<RecordSyncResultInfo>, SyncResult>(syncResultInfos);
                                // If any conflict is still unresolved after the conflicts screen,
                                // the exception stops the diary from opening. The command shows
                                // it, and its finally still hides loading and clears busy.
                                if (syncEntriesConflictsResult.EntrySyncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                                {
                                    throw new DeltaSyncException();
                                }

                                solved = true;
                                break;
                            case SyncHelperQueryResult.showLocalConflicts:
                                // Only shows the failing entries. The loop continues without
                                // setting solved, so the confirmation appears again afterwards.
                                await this.navigationService.Navigate<ConflictEntriesViewModel, List<RecordSyncResultInfo>, List<RecordSyncResultInfo>>(syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).ToList());
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callback given to the sync service. The local-changes action updates a single progress
        /// dialog with messageObject.Value as its percentage. Every other action shows
        /// messageObject.Text as a toast.
        /// </summary>
        private void ShowDiarySyncServiceActionMessage(DailyLogSyncServiceAction dailyLogServiceAction, SyncServiceActionTextValueObject messageObject)
        {
            switch (dailyLogServiceAction)
            {
                case DailyLogSyncServiceAction.SyncLocalEntryChages:
                    UserDialogs.Instance.Progress(GetResourceString("dailyLog_SyncLocalChanges"), null, null, true, MaskType.Black).PercentComplete=messageObject.Value;
                    break;
                default:
                    deltaUserDialogService.Toast(messageObject.Text);
                    break;
            }
        }
    }
}
