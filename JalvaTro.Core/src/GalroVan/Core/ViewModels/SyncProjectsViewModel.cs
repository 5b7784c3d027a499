/*
 * Uploads locally changed diary sections to the server one diary at a time, updating progress
 * properties for a sync screen and asking the user how to settle conflicts. Initialize gathers
 * changed sections from six section services and hands them to SynchronizeSections. For each
 * diary, SynchronizeSections syncs the section headers, settles header conflicts, then syncs the
 * entries and settles entry conflicts. The sync loop and the cancel, back and skip commands share
 * one CancellationTokenSource field. The skip command sets a flag before cancelling, so the loop
 * moves on to the next diary instead of stopping. If the server stops responding, the user can
 * retry the whole run from the start.
 */
using System;
using System.Threading;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.Helpers;
using Microsoft.AppCenter.Crashes;
using MvvmCross.ViewModels;
using Plugin.Settings.Abstractions;
using GalroVan.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Core.Services;
using JalvaTro.Core.ViewModels;
using JalvaTro.Core.ViewModels.Sync;

namespace GalroVan.Core.ViewModels
{
    /// <summary>
    /// Receives a project list when navigated to and returns a BoolWrapper when it closes; every
    /// close call in Initialize passes true.
    /// </summary>
    public class SyncProjectsViewModel : BaseViewModel<List<Project>, BoolWrapper>
    {
        protected IProjectService projectService;
        protected IDiaryOfflineService diaryOfflineService;
        /// <summary>
        /// Set by SkipProjectSync just before cancelling; the cancel handler in SynchronizeSections
        /// reads it to tell a skip of the current diary from a full stop, then resets it.
        /// </summary>
        protected bool skipActualProjectSync;

        protected IList<Project> projects;

        private readonly ISettings settings;

        protected IDeltaUserDialogService deltaUserDialogService;
        private readonly IDiarySyncService diarySyncService;
        private readonly IDiaryService diaryService;
        private readonly IWeatherService weatherService;
        private readonly ILabourService labourService;
        private readonly IPlantService plantService;
        private readonly IMaterialService materialService;
        private readonly IWorkService workService;
        private readonly IOtherService otherService;

        /// <summary>
        /// Shared between the running sync and the commands; SynchronizeSections replaces it after
        /// a skip, so the commands cancel whichever source the loop is currently checking.
        /// </summary>
        protected CancellationTokenSource cts;

        public SyncProjectsViewModel(
            IMvxNavigationService navigationService,
            IMvxLogProvider logProvider,
            IDeltaUserDialogService deltaUserDialogService,
            IProjectService projectService,
            IDiaryOfflineService diaryOfflineService,
            ISettings settings,
            IDiarySyncService diarySyncService,
            IDiaryService diaryService,
            IWeatherService weatherService,
            ILabourService labourService,
            IPlantService plantService,
            IMaterialService materialService,
            IWorkService workService,
            IOtherService otherService
        ) : base(navigationService, logProvider)
        {
            this.projectService = projectService;
            this.diaryOfflineService = diaryOfflineService;
            this.diaryService = diaryService;
            this.deltaUserDialogService = deltaUserDialogService;
            this.diarySyncService = diarySyncService;
            this.weatherService = weatherService;
            this.labourService = labourService;
            this.plantService = plantService;
            this.materialService = materialService;
            this.workService = workService;
            this.otherService = otherService;

            this.CancelSynchronizationCommand = new MvxAsyncCommand(this.CancelSynchronization);
            this.SkipProjectSyncCommand = new MvxCommand(this.SkipProjectSync);
            this.BackCommand = new MvxAsyncCommand(this.NavigateBack);

            this.settings = settings;
        }

        public override async Task Initialize()
        {
            try
            {
                // Created once before the retry loop, so a retry reuses the same source; it is
                // replaced only when a diary is skipped.
                cts = new CancellationTokenSource();

                bool tryAgain = false;
                // Repeats only when the user chooses to try again after a NotResponseException;
                // each retry collects the changed sections again and starts from the first diary.
                do
                {
                    tryAgain = false;
                    try
                    {
                        // Where preserves this order later, so within a diary the weather sections
                        // are visited first, then labour, plant, material, work and other.
                        var sectionsList = new List<Section>();
                        sectionsList.AddRange(await weatherService.GetLocalChangedSections());
                        sectionsList.AddRange(await labourService.GetLocalChangedSections());
                        sectionsList.AddRange(await plantService.GetLocalChangedSections());
                        sectionsList.AddRange(await materialService.GetLocalChangedSections());
                        sectionsList.AddRange(await workService.GetLocalChangedSections());
                        sectionsList.AddRange(await otherService.GetLocalChangedSections());

                        // SynchronizeSections alerts and returns normally on cancels and most
                        // failures, so usually only NotResponseException escapes it; errors raised
                        // while gathering sections reach the catches below directly.
                        await SynchronizeSections(sectionsList, cts);

                        // Reached after a completed run and after a cancelled or failed one
                        // handled inside SynchronizeSections alike.
                        await navigationService.Close(this, new BoolWrapper(true));

                    }
                    catch (NotResponseException e)
                    {
                        deltaUserDialogService.HideLoading();
                        // True when the user picks try again, which makes the do-while run again.
                        tryAgain = await deltaUserDialogService.ConfirmAsync(GetResourceString("sync_TaskCancelledException"), GetResourceString("sync_ServerError"), GetResourceString("common_TryAgain"));
                        if (!tryAgain)
                        {
                            // On decline, the view model is closed with true before the exception
                            // is rethrown to the caller.
                            await navigationService.Close(this, new BoolWrapper(true));
                            throw e;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // This branch neither closes the view model nor retries, since tryAgain is
                        // still false.
                        await deltaUserDialogService.ToastAsync(GetResourceString("sycn_SyncCanceled"));
                    }
                    catch (NotFoundException e)
                    {
                        deltaUserDialogService.HideLoading();
                        await new ExceptionAlertHelper(deltaUserDialogService, true).ShowAlertAsync(e);
                    }
                    catch (ServerException e)
                    {
                        deltaUserDialogService.HideLoading();
                        await new ExceptionAlertHelper(deltaUserDialogService, true).ShowAlertAsync(e);
                    }
                    catch (Exception e)
                    {
                        deltaUserDialogService.HideLoading();
                        // Unlike the NotFound and Server branches, this one passes a crash-log
                        // level and rethrows after the alert.
                        await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(e);
                        throw e;
                    }
                } while (tryAgain);
            }
            finally
            {
                // Hides any loading indicator on every exit path, including rethrows.
                deltaUserDialogService.HideLoading();
            }
        }


        private async Task SynchronizeSections(List<Section> sectionsList, CancellationTokenSource cts)
        {
            try
            {

                // Distinct diary ids in ascending order, e.g. sections for diaries 7, 3, 7 give
                // [3, 7].
                var diaryIdsList = sectionsList.OrderBy(o => o.DiaryId).Select(c => c.DiaryId).Distinct().ToList();
                int step = 0;
                DiariesPercentage = 0;
                foreach (var diaryId in diaryIdsList)
                {
                    ActualDiary = await diaryOfflineService.GetDiaryAsync(diaryId);

                    // Resets section and entry progress so the previous diary's values are not
                    // shown.
                    ClearPercentageData();

                    // Computed before step is incremented, so with 4 diaries the bar shows 0, 25,
                    // 50, 75 while each is worked on, and 100 is set after the loop.
                    DiariesPercentage = (step * 100) / diaryIdsList.Count();
                    step++;

                    List<RecordSyncResultInfo> syncResultInfos = new List<RecordSyncResultInfo>();
                    try
                    {

                        // sectionStep is not reset before the entries pass, so the same counter
                        // runs on across both passes over this diary's sections.
                        int sectionStep = 0;
                        foreach (var section in sectionsList.Where(p => p.DiaryId == diaryId))
                        {
                            ActualSectionName = section.Name;
                            SectionsPercentage = (sectionStep * 100) / sectionsList.Where(p => p.DiaryId == diaryId).Count();
                            sectionStep++;

                            // Every section of this diary gets the same Diary instance; the header
                            // day resolver compares this Diary together with the date to group
                            // records.
                            section.Diary = ActualDiary;
                            // The first pass sends only section headers; their results are kept so
                            // header conflicts are settled before any entries are sent.
                            syncResultInfos.AddRange( await diarySyncService.SyncSectionLocalHeader(section));

                            // Checked after each section, so a cancel or skip takes effect only
                            // once the current section's call returns.
                            cts.Token.ThrowIfCancellationRequested();
                        }

                        // Only Header results are passed here; the user must settle them before
                        // the entries pass starts.
                        await ResolveSyncHeadersConflicts(syncResultInfos.Where(p => p.SyncRecordType == SyncRecordType.Header).ToList());


                        foreach (var section in sectionsList.Where(p => p.DiaryId == diaryId))
                        {
                            ActualSectionName = section.Name;
                            SectionsPercentage = (sectionStep * 100) / sectionsList.Where(p => p.DiaryId == diaryId).Count();
                            sectionStep++;

                            section.Diary = ActualDiary;
                            // The second pass sends entries one section at a time, with
                            // ShowProjectSyncServiceActionMessage as the callback that updates
                            // entry progress.
                            syncResultInfos.AddRange( await diarySyncService.SyncSectionsLocalEntries(new List<Section>() { section }, ShowProjectSyncServiceActionMessage));

                            cts.Token.ThrowIfCancellationRequested();
                        }

                        // syncResultInfos now holds both passes' results; only the Entry ones go
                        // to the entry conflict resolver.
                        await ResolveSyncConflicts(syncResultInfos.Where(p => p.SyncRecordType == SyncRecordType.Entry).ToList());
                    }
                    catch (OperationCanceledException e)
                    {
                        // A skip clears the flag and makes a fresh source; the cancelled token
                        // would otherwise throw again at the next check and stop every later
                        // diary.
                        if (skipActualProjectSync)
                        {
                            skipActualProjectSync = false;
                            cts.Dispose();
                            // The parameter and the field are both replaced: the loop checks the
                            // parameter, while the commands cancel through the field.
                            cts = new CancellationTokenSource();
                            this.cts = cts;
                            continue;
                        }
                        else
                        {
                            // A plain cancel is rethrown to the outer catch, which ends the whole
                            // run.
                            throw e;
                        }
                    }
                }
                DiariesPercentage = 100;

                // Reached only after every diary was processed or skipped.
                await deltaUserDialogService.AlertAsync(GetResourceString("sync_Done"));
                return;
            }
            catch (Exception e) when (!(e is NotResponseException))
            {
                // The filter lets NotResponseException through so Initialize can offer a retry;
                // every other exception, including cancels and DeltaSyncException from the
                // conflict resolvers, ends the run here.
                if (!(e is OperationCanceledException))
                {
                    await new ExceptionAlertHelper(deltaUserDialogService, true).ShowAlertAsync(e);
                }

                await deltaUserDialogService.AlertAsync(GetResourceString("sync_SynchrinizationCanceled"));
                // The back command toasts and cancels the shared source; this method then returns
                // normally, so Initialize still closes the view model with true.
                await BackCommand.ExecuteAsync();
                return;
            }

        }

        /// <summary>
        /// Does nothing when the list is null or no record has an error type; otherwise it prompts
        /// until the user picks an answer that settles the conflicts.
        /// </summary>
        private async Task ResolveSyncConflicts(List<RecordSyncResultInfo> syncResultInfos)
        {

            if(syncResultInfos != null)
            {
                if(syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                {
                    bool solved = false;
                    while(!solved)
                    {
                        // Three answers are handled below; any other value leaves solved false and
                        // shows the prompt again.
                        SyncHelperQueryResult currentResult = await SyncDialogHelper.ShowSynchronizationErrorConfirmation(syncResultInfos);

                        switch(currentResult)
                        {
                            case SyncHelperQueryResult.dropLocalConflictChanges:
                                // Only the errored records are dropped; the progress dialog is
                                // hidden afterwards.
                                await diarySyncService.DropLocalChangesIfConnected(syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).ToList(), ShowProjectSyncServiceActionMessage);
                                UserDialogs.Instance.Progress().Hide();
                                solved = true;
                                break;

                            case SyncHelperQueryResult.solveConflicts:
                                // The conflict screen receives every entry result, errored or not,
                                // and returns a SyncResult.
                                SyncResult syncResult = await navigationService.Navigate<SyncEntriesConflictsViewModel, List<RecordSyncResultInfo>, SyncResult>(syncResultInfos);

                                // If any entry still has an error after the conflict screen, the
                                // details are logged and reported to App Center. A
                                // DeltaSyncException is then thrown up to SynchronizeSections,
                                // which alerts and ends the run.
                                if (syncResult.EntrySyncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                                {
                                    try
                                    {
                                        Log.Error("SyncEntryError");
                                        Log.Error(syncResult.ToString());
                                        Crashes.TrackError(new DeltaSyncException(syncResult.EntrySyncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).ToString()));
                                    }
                                    catch (Exception e)
                                    {
                                        // A failure while logging is swallowed so the
                                        // DeltaSyncException below is still thrown.
                                        Log.Error(e.Message);
                                    }
                                    throw new DeltaSyncException();
                                }

                                solved = true;
                                break;
                            case SyncHelperQueryResult.showLocalConflicts:
                                // Only shows the errored records; solved stays false, so the
                                // three-way prompt appears again afterwards.
                                await navigationService.Navigate<ConflictEntriesViewModel, List<RecordSyncResultInfo>, List<RecordSyncResultInfo>>(syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).ToList());
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both branches of the loop body set solved or throw, so the prompt is shown once.
        /// </summary>
        private async Task ResolveSyncHeadersConflicts(List<RecordSyncResultInfo> syncResultInfos)
        {

            if (syncResultInfos != null)
            {
                if (syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                {
                    bool solved = false;
                    while (!solved)
                    {

                        List<RecordSyncResultInfo> syncResult = new List<RecordSyncResultInfo>();

                        // A yes answer discards the local header changes of all errored records at
                        // once; a no moves on to a decision per diary day.
                        if( await SyncDialogHelper.ShowSynchronizationErrorYesNoConfirmation(syncResultInfos, SyncQueryType.header))
                        {
                            await diarySyncService.DropLocalChangesIfConnected(syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).ToList(), ShowProjectSyncServiceActionMessage);
                            UserDialogs.Instance.Progress().Hide();
                            solved = true;
                        }
                        else
                        {
                            if (syncResultInfos != null)
                            {
                                if (syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                                {
                                    // Returns the results of re-syncing the headers the user chose
                                    // to keep.
                                    syncResult.AddRange(await ResolveSyncHeadersDiaryDayConflicts(syncResultInfos));
                                }
                            }

                            // Any error left after re-syncing ends the run the same way as the
                            // entry conflict path, via DeltaSyncException.
                            if (syncResult.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                            {
                                try
                                {
                                    Log.Error("SyncEntryError");
                                    Log.Error(syncResult.ToString());
                                    Crashes.TrackError(new DeltaSyncException(syncResult.Where(p => p.ErrorType != SyncErrorType.None).ToString()));
                                }
                                catch (Exception e)
                                {
                                    Log.Error(e.Message);
                                }
                                throw new DeltaSyncException();
                            }

                            solved = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks once per diary and day whether to discard that day's local header changes. It then
        /// discards each record's changes, or clears the day's blocking flag and re-syncs the
        /// header for that date, and returns the re-sync results.
        /// </summary>
        private async Task<List<RecordSyncResultInfo>> ResolveSyncHeadersDiaryDayConflicts(List<RecordSyncResultInfo> syncResultInfos)
        {
            List<RecordSyncResultInfo> syncResult = new List<RecordSyncResultInfo>();

            DateTime? solvedDay = null;
            Diary solvedDiary = null;
            bool discardSolvedDayData = true;
            // Sorting by diary id and then date puts records of the same day next to each other,
            // so a change of day triggers one prompt per day; e.g. (diary 1, Mon), (diary 1, Mon),
            // (diary 1, Tue) gives two prompts.
            foreach (var syncResultInfo in syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).OrderBy(c => c.Section.Diary.Id).ThenBy(c => c.Date).ToList())
            {
                if(syncResultInfo != null)
                {
                    if(solvedDay != syncResultInfo.Date || solvedDiary != syncResultInfo.Section.Diary)
                    {
                        solvedDay = syncResultInfo.Date;
                        solvedDiary = syncResultInfo.Section.Diary;

                        discardSolvedDayData = await SyncDialogHelper.ShowSynchronizationErrorYesNoConfirmation(syncResultInfo, SyncQueryType.header);

                        // Keeping local data clears the day's non-working flag or user lock
                        // through diaryService; other error types change nothing here before the
                        // re-sync.
                        if (!discardSolvedDayData)
                        {
                            if (syncResultInfo.ErrorType == SyncErrorType.DayNonWorking)
                            {
                                await diaryService.SetDiaryNonWorkingDay(syncResultInfo.Section.Diary, syncResultInfo.Date, false);
                            }
                            else if (syncResultInfo.ErrorType == SyncErrorType.DayUserLock)
                            {
                                await diaryService.SetDiaryDayUserLock(syncResultInfo.Section.Diary, syncResultInfo.Date, false);
                            }
                        }
                    }

                    // The choice made for the first record of a day applies to every later record
                    // of that same day.
                    if(discardSolvedDayData)
                    {
                        await diarySyncService.DiscardSectionHeaderLocalChanges(syncResultInfo);
                    }
                    else
                    {
                        syncResult.AddRange(await diarySyncService.SyncSectionLocalHeader(syncResultInfo.Section, syncResultInfo.Date));
                    }
                }
            }
            return syncResult;
        }

        /// <summary>
        /// Called at the start of each diary so progress starts from zero.
        /// </summary>
        protected void ClearPercentageData()
        {
            this.EntriesPercentage = 0;
            this.SectionsPercentage = 0;
            this.ActualEntryName = "";
            this.ActualSectionName = "";
        }

        /// <summary>
        /// Stores the project list passed in through navigation.
        /// </summary>
        public override void Prepare(List<Project> parameter)
        {
            projects = parameter;
        }

        /// <summary>
        /// This and the following progress properties use SetProperty, which raises change
        /// notification for the bound view.
        /// </summary>
        public Diary ActualDiary
        {
            get { return actualDiary; }
            set { SetProperty(ref actualDiary, value); }
        }

        public string ActualEntryName
        {
            get { return actualEntryName; }
            set { SetProperty(ref actualEntryName, value); }
        }

        public string ActualSectionName
        {
            get { return actualSectionName; }
            set { SetProperty(ref actualSectionName, value); }
        }

        public int DiariesPercentage
        {
            get { return diariesPercentage; }
            set { SetProperty(ref diariesPercentage, value); }
        }

        public int EntriesPercentage
        {
            get { return entriesPercentage; }
            set { SetProperty(ref entriesPercentage, value); }
        }

        public int SectionsPercentage
        {
            get { return sectionsPercentage; }
            set { SetProperty(ref sectionsPercentage, value); }
        }

        public MvxNotifyTask LoadTicketsTask { get; private set; }

        public IMvxAsyncCommand RefreshTicketsCommand { get; private set; }

        public IMvxAsyncCommand CancelSynchronizationCommand { get; private set; }

        protected Diary actualDiary;
        protected string actualEntryName;
        protected string actualSectionName;
        protected int diariesPercentage;
        protected int entriesPercentage;
        protected int sectionsPercentage;

        /// <summary>
        /// Leaves skipActualProjectSync false, so SynchronizeSections treats the cancel as a full
        /// stop rather than a skip.
        /// </summary>
        private async Task CancelSynchronization()
        {
            await deltaUserDialogService.ToastAsync(GetResourceString("sync_CancelRequest"));

            cts.Cancel();
        }

        public IMvxCommand SkipProjectSyncCommand { get; private set; }

        private void SkipProjectSync()
        {
            // The flag must be set before Cancel so that the catch in SynchronizeSections sees a
            // skip when the token throws.
            this.skipActualProjectSync = true;
            cts.Cancel();
            deltaUserDialogService.Toast(GetResourceString("syncProjectViewModel_SkipPressed"));
        }
  
        public IMvxAsyncCommand BackCommand { get; private set; }

        /// <summary>
        /// Does the same as CancelSynchronization; SynchronizeSections also runs it after the run
        /// has ended.
        /// </summary>
        private async Task NavigateBack()
        {
            await deltaUserDialogService.ToastAsync(GetResourceString("sync_CancelRequest"));
            cts.Cancel();
        }
        /// <summary>
        /// Progress callback passed to the sync service; only the SyncLocalEntryChages action
        /// updates the entry percentage and name, and other actions are ignored.
        /// </summary>
        protected void ShowProjectSyncServiceActionMessage(DailyLogSyncServiceAction projectSyncServiceAction, object value)
        {
            int step = 0;
            string message = "";

            // A value of any other type leaves step 0 and an empty message, which resets the entry
            // progress.
            if(value is SyncServiceActionTextValueObject)
            {
                step = ((SyncServiceActionTextValueObject)value).Value;
                message = ((SyncServiceActionTextValueObject)value).Text;
            }

            switch (projectSyncServiceAction)
            {
                case DailyLogSyncServiceAction.SyncLocalEntryChages:
                    this.EntriesPercentage = step;
                    this.ActualEntryName = message;
                    break;
            }
        }
    }
}
