/*
 * Settles the conflicts left by an earlier sync run. It takes a list of per-entry sync results,
 * asks the user how to resolve each conflicting day or entry, applies each answer through the
 * diary service and five section data services, and closes with a SyncResult. Prepare stores the
 * list, and ViewAppeared starts SynchronizeConflicts once on a background task; that loop visits
 * each item that still carries an error. Day-level errors (non-working day, permanent lock,
 * temporary lock, user lock) are handled through dialogs that copy, push or drop the local entries
 * of that date, changing ErrorType on every list item they touch. An item that is, or has just
 * become, a server change or deletion then opens a compare screen for its section, and the
 * screen's result is copied back. The same list objects, changed in place, go back to the caller
 * with a flag that says whether server data was written.
 */
using Acr.UserDialogs;
using GalroVan.Core.Helpers;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data.Classes;
using JalvaTro.Core;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;
using JalvaTro.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace GalroVan.Core.ViewModels
{
    /// <summary>
    /// Takes the result list as its navigation parameter and returns a SyncResult when it closes.
    /// That happens either at the end of SynchronizeConflicts or through DiscardAllChanges.
    /// </summary>
    public class SyncEntriesConflictsViewModel : BaseViewModel<List<RecordSyncResultInfo>, SyncResult>
    {
        /// <summary>
        /// Set by Prepare and shared by every step. The handlers change ErrorType, NewId and
        /// NewState on these objects in place, and the same list is returned in SyncResult, so the
        /// caller sees the final state of each entry.
        /// </summary>
        private List<RecordSyncResultInfo> entriesSyncResultInfoList;
        /// <summary>
        /// There is one data service per section type, and each switch on Section.Type picks the
        /// matching one. A section type outside the five listed cases falls through every switch
        /// and no service is called for it.
        /// </summary>
        IDiaryService diaryDataService;
        ILabourService labourDataService;
        IPlantService plantDataService;
        IMaterialService materialDataService;
        IWorkService workDataService;
        IOtherService otherDataService;
        /// <summary>
        /// Passed to ExceptionAlertHelper to show the errors caught while a user's choice is being
        /// applied.
        /// </summary>
        IDeltaUserDialogService deltaUserDialogService;

        /// <summary>
        /// Guards ViewAppeared. This view can appear again when a compare or conflict screen opened
        /// from the loop closes. Without this flag, each return would start another pass over the
        /// same list.
        /// </summary>
        bool synchronizationStarted;
        /// <summary>
        /// Set once a day-level path has changed server data, or has found the target day unlocked
        /// and starts writing. It is never reset and is reported back as
        /// SyncResult.ServerDataChanged. It is set before the entry writes, so it stays true even
        /// if they then throw.
        /// </summary>
        bool serverDataChanged;
        /// <summary>
        /// Only wires the two commands and stores the injected services. No work starts here,
        /// because the list arrives later through Prepare.
        /// </summary>
        public SyncEntriesConflictsViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, IDeltaUserDialogService deltaUserDialogService, IDiaryService diaryDataService, ILabourService labourDataService, IPlantService plantDataService, IMaterialService materialDataService, IWorkService workDataService, IOtherService otherDataService)
            : base(navigationService, logProvider)
        {
            BackCommand = new MvxAsyncCommand(NavigateBack);
            DiscardAllChangesCommand = new MvxAsyncCommand(DiscardAllChanges);
            this.diaryDataService = diaryDataService;
            this.labourDataService = labourDataService;
            this.plantDataService = plantDataService;
            this.materialDataService = materialDataService;
            this.workDataService = workDataService;
            this.otherDataService = otherDataService;
            this.deltaUserDialogService = deltaUserDialogService;
        }
        /// <summary>
        /// Called by navigation before the view is shown. SynchronizeConflicts and
        /// DiscardAllChanges both enumerate this list directly, so it must be a real list, not
        /// null.
        /// </summary>
        public override void Prepare(List<RecordSyncResultInfo> parameter)
        {
            entriesSyncResultInfoList = parameter;
        }
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            if (!synchronizationStarted)
            {
                synchronizationStarted = true;
                // Runs the loop on a thread-pool task so that ViewAppeared returns at once while
                // dialogs and navigation are driven from the loop.
                Task.Run(async () => await SynchronizeConflicts());
            }
        }
        /// <summary>
        /// Visits the items in list order. An item whose ErrorType an earlier item already set to
        /// None while handling the same date fails the first check and is skipped. The day-level
        /// branch is chosen by the current ErrorType. The following separate if reads ErrorType
        /// again, so an item that a handler has just turned into ServerEntryChanged or
        /// ServerEntryDeleted goes straight on to its compare screen in the same pass.
        /// </summary>
        private async Task SynchronizeConflicts()
        {
            // Nothing adds to or removes from the list during the loop; only fields of its items
            // change. That is why the list can be enumerated while handlers update it.
            foreach (var item in entriesSyncResultInfoList)
            {
                if (item.ErrorType != SyncErrorType.None)
                {
                    // Only the lock branches loop on this flag; the non-working branch acts once
                    // per item.
                    var solved = false;
                    if (item.ErrorType == SyncErrorType.DayNonWorking)
                    {
                        // Confirm keeps the changes by turning the day into a working day; cancel
                        // drops them. The date goes through the default string.Format rendering of
                        // item.Date, while the lock prompts pass ToShortDateString.
                        if (await DeltaUserDialogs.ConfirmAlertAsync(string.Format(GetResourceString("sync_ShowNonWorkingDayToWorkingQuery"), item.Date), okText: GetResourceString("sync_SaveChangesOption"), cancelText: GetResourceString("sync_DropChangesOption")))
                        {
                            // The loading indicator covers the server calls and is hidden in
                            // finally, whether or not they throw.
                            DeltaUserDialogs.ShowLoading();
                            try
                            {
                                // Clears the non-working flag for this diary day first. If that
                                // throws, the catch shows the error, no entry is touched, and the
                                // item keeps DayNonWorking, so the loop moves on without resolving
                                // it.
                                await diaryDataService.SetDiaryNonWorkingDay(item.Section.Diary, item.Date, false);
                                serverDataChanged = true;
                                // Recreates every list entry of this date, in every section and
                                // whatever its ErrorType, on that same date, because
                                // SaveAsNewEntry gets no target date. Each completed call sets
                                // ErrorType to None, so later items of this date fail the outer
                                // check. An exception ends this loop and leaves the remaining
                                // entries as they were.
                                foreach (var entrySyncInfo in entriesSyncResultInfoList.Where(p => p.Date == item.Date))
                                {
                                    entrySyncInfo.ErrorType = (await SaveAsNewEntry(entrySyncInfo)).ErrorType;
                                }
                            }
                            catch (Exception ex)
                            {
                                await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
                            }
                            finally
                            {
                                DeltaUserDialogs.HideLoading();
                            }
                        }
                        else
                        {
                            // Removes local data only for the item's own section on this date.
                            // Items of the same date in other sections keep DayNonWorking, so the
                            // prompt appears again when the loop reaches each of them.
                            await DeleteLocalDayData(item, entriesSyncResultInfoList);
                        }
                    }
                    else if (item.ErrorType == SyncErrorType.DayPermanentLock)
                    {
                        // Shows the sheet again until the user either moves the entries to today
                        // on an unlocked day or drops them. Viewing the conflict entries comes
                        // back here.
                        while (!solved)
                        {
                            var answer = await UserDialogs.Instance.ActionSheetAsync(string.Format(GetResourceString("sync_ShowTemporaryLockWaitQuery"), item.Date.ToShortDateString()), "", GetResourceString("sync_DropChangesOption"), null, new[] { GetResourceString("sync_SaveNewEntriesToToday"), GetResourceString("sync_SaveAllChangedEntriesToToday"), GetResourceString("sync_ShowConflictEntriesMenuItem") });
                            if (answer == GetResourceString("sync_SaveNewEntriesToToday") || answer == GetResourceString("sync_SaveAllChangedEntriesToToday"))
                            {
                                // The first option copies only entries whose local state is New;
                                // the second copies every entry of the date.
                                var saveNewEntries = answer == GetResourceString("sync_SaveNewEntriesToToday");
                                DeltaUserDialogs.ShowLoading();
                                try
                                {
                                    // The target is the current day, not the locked item.Date, so
                                    // this check reads today's diary day from the server. If today
                                    // is locked too, an alert names today's date and the sheet is
                                    // shown again.
                                    var dateCheck = await diaryDataService.GetDiaryDayAsync(item.Section.Diary, DateTime.Now, RequiredDataSource.Server);
                                    if (!dateCheck.IsLocked)
                                    {
                                        serverDataChanged = true;
                                        foreach (var entrySyncInfo in entriesSyncResultInfoList.Where(p => p.Date == item.Date))
                                        {
                                            // Example with the first option chosen: a New entry is
                                            // recreated under today's date and removed from its
                                            // old day, while a Changed entry is not copied and is
                                            // only marked None. With the second option both
                                            // entries are copied.
                                            if (!saveNewEntries || entrySyncInfo.LocalEditState == EditState.New)
                                            {
                                                entrySyncInfo.ErrorType = (await SaveAsNewEntry(entrySyncInfo, DateTime.Now)).ErrorType;
                                            }
                                            else
                                            {
                                                entrySyncInfo.ErrorType = SyncErrorType.None;
                                            }
                                        }
                                        solved = true;
                                        // Clears the rest of this section's local data for the old
                                        // date, including entries that were only marked None
                                        // above. Entries of other sections of that date that were
                                        // marked None without being copied are not deleted here.
                                        await DeleteLocalDayData(item, entriesSyncResultInfoList);
                                    }
                                    else
                                    {
                                        await DeltaUserDialogs.AlertAsync(string.Format(GetResourceString("sync_CantSaveDataToDate"), DateTime.Now.ToShortDateString()));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
                                }
                                finally
                                {
                                    DeltaUserDialogs.HideLoading();
                                }
                            }
                            else if (answer == GetResourceString("sync_ShowConflictEntriesMenuItem"))
                            {
                                // Opens the entries of this date for viewing. On return, solved is
                                // unchanged, so the sheet is asked again.
                                await ShowConlictEntries(entriesSyncResultInfoList.Where(p => p.Date == item.Date).ToList());
                            }
                            // A dismissed sheet matches no option and is shown again.
                            else if (answer == GetResourceString("sync_DropChangesOption"))
                            {
                                await DeleteLocalDayData(item, entriesSyncResultInfoList);
                                solved = true;
                            }
                        }

                    }
                    else if (item.ErrorType == SyncErrorType.DayTemporaryLock)
                    {
                        // Temporary lock: saving keeps the original date and succeeds only once
                        // the server no longer reports the day as locked.
                        while (!solved)
                        {
                            var answer = await UserDialogs.Instance.ActionSheetAsync(string.Format(GetResourceString("sync_ShowTemporaryLockWaitQuery"), item.Date.ToShortDateString()), GetResourceString("sync_SaveChangesOption"), GetResourceString("sync_DropChangesOption"), null, new[] { GetResourceString("sync_ShowConflictEntriesMenuItem") });
                            if (answer == GetResourceString("sync_SaveChangesOption"))
                            {
                                DeltaUserDialogs.ShowLoading();
                                try
                                {
                                    // Checks this same date on the server again. If it is still
                                    // locked, nothing is written, solved stays false, and the
                                    // sheet returns with no extra message, so the user can wait
                                    // and retry.
                                    var dateCheck = await diaryDataService.GetDiaryDayAsync(item.Section.Diary, item.Date, RequiredDataSource.Server);
                                    if (!dateCheck.IsLocked)
                                    {
                                        serverDataChanged = true;
                                        // Pushes each local entry of this date through its
                                        // section's SyncLocalEntry. Entries the server rejected as
                                        // changed or deleted come back marked for comparison.
                                        var res = await SyncLocalEntries(entriesSyncResultInfoList.Where(p => p.Date == item.Date).ToList());
                                        foreach (var entrySyncInfo in res)
                                        {
                                            // Copies each outcome onto the list entry with the
                                            // same Id; when several match, the first one wins.
                                            entriesSyncResultInfoList.First(p => p.Id == entrySyncInfo.Id).ErrorType = entrySyncInfo.ErrorType;
                                        }
                                        // Set even when some entries came back as
                                        // ServerEntryChanged or ServerEntryDeleted. The current
                                        // item is resolved by the compare check just after this
                                        // chain; the others are resolved when the outer loop
                                        // reaches them.
                                        solved = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An exception from the server check, or from a sync other
                                    // than the two kinds SyncLocalEntries handles itself, leaves
                                    // solved false, so the sheet is shown again after the alert.
                                    await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
                                }
                                finally
                                {
                                    DeltaUserDialogs.HideLoading();
                                }
                            }
                            else if (answer == GetResourceString("sync_ShowConflictEntriesMenuItem"))
                            {
                                await ShowConlictEntries(entriesSyncResultInfoList.Where(p => p.Date == item.Date).ToList());
                            }
                            else
                            {
                                // Every answer other than save or show lands here, a dismissed
                                // sheet included, so the local changes of this section for the day
                                // are dropped.
                                await DeleteLocalDayData(item, entriesSyncResultInfoList);
                                solved = true;
                            }
                        }
                    }
                    else if (item.ErrorType == SyncErrorType.DayUserLock)
                    {
                        while (!solved)
                        {
                            // User lock: the only save path first removes the user lock and then
                            // checks the day again before syncing. Dropping and showing entries
                            // work as in the other lock branches, and any other answer shows the
                            // sheet again.
                            var answer = await UserDialogs.Instance.ActionSheetAsync(string.Format(GetResourceString("sync_ShowUnlockUserLockQuery"), item.Date.ToShortDateString()), "", GetResourceString("sync_DropChangesOption"), null, new[] { GetResourceString("sync_UnlockUserLockAndSaveQuery"), GetResourceString("sync_ShowConflictEntriesMenuItem") });
                            if (answer == GetResourceString("sync_UnlockUserLockAndSaveQuery"))
                            {
                                DeltaUserDialogs.ShowLoading();
                                try
                                {
                                    // The unlock request is sent before the check. If the check
                                    // still reports a lock, no entries are synced and the sheet
                                    // returns.
                                    await diaryDataService.SetDiaryDayUserLock(item.Section.Diary, item.Date, false);
                                    var dateCheck = await diaryDataService.GetDiaryDayAsync(item.Section.Diary, item.Date, RequiredDataSource.Server);
                                    if (!dateCheck.IsLocked)
                                    {
                                        serverDataChanged = true;
                                        var res = await SyncLocalEntries(entriesSyncResultInfoList.Where(p => p.Date == item.Date).ToList());
                                        foreach (var entrySyncInfo in res)
                                        {
                                            entriesSyncResultInfoList.First(p => p.Id == entrySyncInfo.Id).ErrorType = entrySyncInfo.ErrorType;
                                        }
                                        solved = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(ex);
                                }
                                finally
                                {
                                    DeltaUserDialogs.HideLoading();
                                }
                            }
                            else if (answer == GetResourceString("sync_DropChangesOption"))
                            {
                                await DeleteLocalDayData(item, entriesSyncResultInfoList);
                                solved = true;
                            }
                            else if (answer == GetResourceString("sync_ShowConflictEntriesMenuItem"))
                            {
                                await ShowConlictEntries(entriesSyncResultInfoList.Where(p => p.Date == item.Date).ToList());
                            }
                        }
                    }
                    // This is a separate if, not part of the chain above, so it also catches items
                    // that a day-level branch has just marked as changed or deleted on the server.
                    // Each section has its own compare screen, and the awaited navigation yields
                    // that screen's result once it closes.
                    if (item.ErrorType == SyncErrorType.ServerEntryChanged || item.ErrorType == SyncErrorType.ServerEntryDeleted)
                    {
                        // A section type outside these five leaves the item unchanged and still in
                        // conflict.
                        switch (item.Section.Type)
                        {
                            case SectionType.Labour:
                                // The compare result's ErrorType, NewId and NewState are copied
                                // onto the list item; every case below does the same copy.
                                var labourResult = await navigationService.Navigate<LabourSyncCompareEntryViewModel, RecordSyncResultInfo, RecordSyncResultInfo>(item);
                                item.ErrorType = labourResult.ErrorType;
                                item.NewId = labourResult.NewId;
                                item.NewState = labourResult.NewState;
                                break;
                            case SectionType.Plant:
                                var plantResult = await navigationService.Navigate<PlantSyncCompareEntryViewModel, RecordSyncResultInfo, RecordSyncResultInfo>(item);
                                item.ErrorType = plantResult.ErrorType;
                                item.NewId = plantResult.NewId;
                                item.NewState = plantResult.NewState;
                                break;
                            case SectionType.Material:
                                var materialResult = await navigationService.Navigate<MaterialSyncCompareEntryViewModel, RecordSyncResultInfo, RecordSyncResultInfo>(item);
                                item.ErrorType = materialResult.ErrorType;
                                item.NewId = materialResult.NewId;
                                item.NewState = materialResult.NewState;
                                break;
                            case SectionType.Work:
                                var workResult = await navigationService.Navigate<WorkSyncCompareEntryViewModel, RecordSyncResultInfo, RecordSyncResultInfo>(item);
                                item.ErrorType = workResult.ErrorType;
                                item.NewId = workResult.NewId;
                                item.NewState = workResult.NewState;
                                break;
                            case SectionType.Other:
                                var otherResult = await navigationService.Navigate<OtherSyncCompareEntryViewModel, RecordSyncResultInfo, RecordSyncResultInfo>(item);
                                item.ErrorType = otherResult.ErrorType;
                                item.NewId = otherResult.NewId;
                                item.NewState = otherResult.NewState;
                                break;
                        }
                    }
                }
            }
            // Reached after every item has been visited, whatever state each ended in. The caller
            // reads the ErrorType of each item and the server flag from this result.
            await navigationService.Close(this, new SyncResult { EntrySyncResultInfos = entriesSyncResultInfoList, ServerDataChanged = serverDataChanged });
        }

        /// <summary>
        /// Waits for the conflict list screen for the given entries to close and ignores the list
        /// it returns; the calling loop then continues.
        /// </summary>
        private async Task ShowConlictEntries(List<RecordSyncResultInfo> items)
        {
            await navigationService.Navigate<ConflictEntriesViewModel, List<RecordSyncResultInfo>, List<RecordSyncResultInfo>>(items);
        }
        /// <summary>
        /// Local data for the whole day is removed through the data service of the item's section,
        /// using its section and date. Afterwards the items of that section and date are marked
        /// NoConflict; items of other days or sections keep their conflicts for the outer loop.
        /// </summary>
        private async Task DeleteLocalDayData(RecordSyncResultInfo entryInfo, List<RecordSyncResultInfo> entriesSyncResultInfoList)
        {
            switch (entryInfo.Section.Type)
            {
                case SectionType.Labour:
                    await this.labourDataService.DeleteLocalDayDataAsync(entryInfo.Section, entryInfo.Date);
                    break;
                case SectionType.Plant:
                    await this.plantDataService.DeleteLocalDayDataAsync(entryInfo.Section, entryInfo.Date);
                    break;
                case SectionType.Material:
                    await this.materialDataService.DeleteLocalDayDataAsync(entryInfo.Section, entryInfo.Date);
                    break;
                case SectionType.Work:
                    await this.workDataService.DeleteLocalDayDataAsync(entryInfo.Section, entryInfo.Date);
                    break;
                case SectionType.Other:
                    await this.otherDataService.DeleteLocalDayDataAsync(entryInfo.Section, entryInfo.Date);
                    break;
            }
            foreach (var entrySyncInfo in entriesSyncResultInfoList.Where(p => p.Date == entryInfo.Date && p.Section.Id == entryInfo.Section.Id))
            {
                entrySyncInfo.ErrorType = SyncErrorType.None;
            }
        }
        /// <summary>
        /// Calls the SaveAsNew helper for the item's section and returns the same item object,
        /// marked None if the helper finished. An exception from a helper propagates to the caller
        /// and leaves ErrorType unchanged.
        /// </summary>
        private async Task<RecordSyncResultInfo> SaveAsNewEntry(RecordSyncResultInfo item, DateTime? toDate = null)
        {
            // With no target date, the entry is recreated on its own date, as on the non-working
            // path; the permanent-lock path passes DateTime.Now instead.
            toDate ??= item.Date;
            switch (item.Section.Type)
            {
                case SectionType.Labour:
                    await SaveAsNewLabourEntry(item, toDate);
                    break;
                case SectionType.Plant:
                    await SaveAsNewPlantEntry(item, toDate);
                    break;
                case SectionType.Material:
                    await SaveAsNewMaterialEntry(item, toDate);
                    break;
                case SectionType.Work:
                    await SaveAsNewWorkEntry(item, toDate);
                    break;
                case SectionType.Other:
                    await SaveAsNewOtherEntry(item, toDate);
                    break;
            }
            return item;
        }
        private async Task<RecordSyncResultInfo> SaveRewriteEntry(RecordSyncResultInfo item, bool deleteDeleted = false)
        {
            switch (item.Section.Type)
            {
                case SectionType.Labour:
                    await SaveRewriteLabourEntry(item, deleteDeleted);
                    break;
                case SectionType.Plant:
                    await SaveRewritePlantEntry(item, deleteDeleted);
                    break;
                case SectionType.Material:
                    await SaveRewriteMaterialEntry(item, deleteDeleted);
                    break;
                case SectionType.Work:
                    await SaveRewriteWorkEntry(item, deleteDeleted);
                    break;
                case SectionType.Other:
                    await SaveRewriteOtherEntry(item, deleteDeleted);
                    break;
            }
            return item;
        }
        private async Task SaveRewriteLabourEntry(RecordSyncResultInfo item, bool deleteDeleted)
        {
            var localEntry = await labourDataService.GetEntryAsync(new LabourEntry(item.Id), item.Section, item.Date, RequiredDataSource.Local);
            if (localEntry.EditState == EditState.New)
            {
                await this.labourDataService.CreateEntryAsync(item.Section, item.Date, localEntry);
            }
            else if (localEntry.EditState == EditState.Changed)
            {
                try
                {
                    await this.labourDataService.UpdateEntryAsync(item.Section, item.Date, localEntry, RequiredDataSource.Server, false);
                }
                catch (NotFoundException)
                {
                    localEntry.EditState = EditState.New;
                    localEntry.Id = 0;
                    await this.labourDataService.CreateEntryAsync(item.Section, item.Date, localEntry);
                }
            }
            else if (deleteDeleted && localEntry.EditState == EditState.Deleted)
            {
                try
                {
                    await this.labourDataService.DeleteEntryAsync(item.Section, item.Date, localEntry, RequiredDataSource.Server, false);
                }
                catch (NotFoundException)
                {
                    //NOP
                }
            }
            await this.labourDataService.DeleteEntryAsync(item.Section, item.Date, new LabourEntry(item.Id), RequiredDataSource.Local, false);
            item.ErrorType = SyncErrorType.None;
        }
        private async Task SaveRewritePlantEntry(RecordSyncResultInfo item, bool deleteDeleted)
        {
            var localEntry = await plantDataService.GetEntryAsync(new PlantEntry(item.Id), item.Section, item.Date, RequiredDataSource.Local);
            if (localEntry.EditState == EditState.New)
            {
                await this.plantDataService.CreateEntryAsync(item.Section, item.Date, localEntry);
            }
            else if (localEntry.EditState == EditState.Changed)
            {
                try
                {
                    await this.plantDataService.UpdateEntryAsync(item.Section, item.Date, localEntry, RequiredDataSource.Server, false);
                }
                catch (NotFoundException)
                {
                    localEntry.EditState = EditState.New;
                    localEntry.Id = 0;
                    await this.plantDataService.CreateEntryAsync(item.Section, item.Date, localEntry);
                }
            }
            else if (deleteDeleted && localEntry.EditState == EditState.Deleted)
            {
                try
                {
                    await plantDataService.DeleteEntryAsync(item.Section, item.Date, localEntry, RequiredDataSource.Server);
                }
                catch (NotFoundException)
                {
                    //NOP
                }
            }
            await this.plantDataService.DeleteEntryAsync(item.Section, item.Date, new PlantEntry(item.Id), RequiredDataSource.Local);
            item.ErrorType = SyncErrorType.None;
        }
        private async Task SaveRewriteMaterialEntry(RecordSyncResultInfo item, bool deleteDeleted)
        {
            var localEntry = await materialDataService.GetEntryAsync(new MaterialEntry(item.Id), item.Section, item.Date, RequiredDataSource.Local);
            if (localEntry.EditState == EditState.New)
            {
                await this.materialDataService.CreateEntryAsync(item.Section, item.Date, localEntry);
            }
            else if (localEntry.EditState == EditState.Changed)
            {
                try
                {
                    await this.materialDataService.UpdateEntryAsync(item.Section, item.Date, localEntry, RequiredDataSource.Server, false);
                }
                catch (NotFoundException)
                {
                    localEntry.EditState = EditState.New;
                    localEntry.Id = 0;
                    await this.materialDataService.CreateEntryAsync(item.Section, item.Date, localEntry);
                }
            }
            else if (deleteDeleted && localEntry.EditState == EditState.Deleted)
            {
                try
                {
                    await this.materialDataService.DeleteEntryAsync(item.Section, item.Date, localEntry, RequiredDataSource.Server);
                }
                catch (NotFoundException)
                {
                    //NOP
                }
            }
            await this.materialDataService.DeleteEntryAsync(item.Section, item.Date, new MaterialEntry(item.Id), RequiredDataSource.Local);
            item.ErrorType = SyncErrorType.None;
        }
        private async Task SaveRewriteWorkEntry(RecordSyncResultInfo item, bool deleteDeleted)
        {
            var localEntry = await workDataService.GetEntryAsync(new WorkEntry(item.Id), item.Section, item.Date, RequiredDataSource.Local);
            if (localEntry.EditState == EditState.New)
            {
                await this.workDataService.CreateEntryAsync(item.Section, item.Date, localEntry, RequiredDataSource.Server, false);
            }
            else if (localEntry.EditState == EditState.Changed)
            {
                try
                {
                    await this.workDataService.UpdateEntryAsync(item.Section, item.Date, localEntry, RequiredDataSource.Server, false);
                }
                catch (NotFoundException)
                {
                    localEntry.EditState = EditState.New;
                    localEntry.Id = 0;
                    await this.workDataService.CreateEntryAsync(item.Section, item.Date, localEntry, RequiredDataSource.Server, false);
                }
            }
            else if (deleteDeleted && localEntry.EditState == EditState.Deleted)
            {
                try
                {
                    await this.workDataService.DeleteEntryAsync(item.Section, item.Date, localEntry, RequiredDataSource.Server);
                }
                catch (NotFoundException)
                {
                    //NOP
                }
            }
            await this.workDataService.DeleteEntryAsync(item.Section, item.Date, new WorkEntry(item.Id), RequiredDataSource.Local);
            item.ErrorType = SyncErrorType.None;
        }
        private async Task SaveRewriteOtherEntry(RecordSyncResultInfo item, bool deleteDeleted)
        {
            var localEntry = await otherDataService.GetEntryAsync(new OtherEntry(item.Id), item.Section, item.Date, RequiredDataSource.Local);
            if (localEntry.EditState == EditState.New)
            {
                await this.otherDataService.CreateEntryAsync(item.Section, item.Date, localEntry, RequiredDataSource.Server, false);
            }
            else if (localEntry.EditState == EditState.Changed)
            {
                try
                {
                    await this.otherDataService.UpdateEntryAsync(item.Section, item.Date, localEntry, RequiredDataSource.Server, false);
                }
                catch (NotFoundException)
                {
                    localEntry.EditState = EditState.New;
                    localEntry.Id = 0;
                    await this.otherDataService.CreateEntryAsync(item.Section, item.Date, localEntry, RequiredDataSource.Server, false);
                }
            }
            else if (deleteDeleted && localEntry.EditState == EditState.Deleted)
            {
                try
                {
                    await this.otherDataService.DeleteEntryAsync(item.Section, item.Date, localEntry, RequiredDataSource.Server);
                }
                catch (NotFoundException)
                {
                    //NOP
                }
            }
            await this.otherDataService.DeleteEntryAsync(item.Section, item.Date, new OtherEntry(item.Id), RequiredDataSource.Local);
            item.ErrorType = SyncErrorType.None;
        }
        /// <summary>
        /// Reads the local copy. Only if it is New or Changed is it turned into a fresh New entry
        /// with Id 0 and created under toDate. The local record under the old Id and date is then
        /// deleted in every case and the item is marked None, so a local entry in any other state
        /// is simply discarded. toDate is never null here, because SaveAsNewEntry fills it in
        /// first.
        /// </summary>
        private async Task SaveAsNewMaterialEntry(RecordSyncResultInfo item, DateTime? toDate)
        {
            var localEntry = await materialDataService.GetEntryAsync(new MaterialEntry(item.Id), item.Section, item.Date, RequiredDataSource.Local);
            if (localEntry.EditState == EditState.New || localEntry.EditState == EditState.Changed)
            {
                localEntry.EditState = EditState.New;
                // Resetting the state and Id presents the copy to CreateEntryAsync as a new entry,
                // even when it was a Changed edit of an existing record.
                localEntry.Id = 0;
                await materialDataService.CreateEntryAsync(item.Section, toDate.Value, localEntry);
            }
            // Deletes by item.Id and item.Date, the old key, not by the key of the copy that was
            // just created.
            await materialDataService.DeleteEntryAsync(item.Section, item.Date, new MaterialEntry(item.Id), RequiredDataSource.Local);
            item.ErrorType = SyncErrorType.None;
        }
        /// <summary>
        /// Same steps as the material version, using the plant service.
        /// </summary>
        private async Task SaveAsNewPlantEntry(RecordSyncResultInfo item, DateTime? toDate)
        {
            var localEntry = await plantDataService.GetEntryAsync(new PlantEntry(item.Id), item.Section, item.Date, RequiredDataSource.Local);
            if (localEntry.EditState == EditState.New || localEntry.EditState == EditState.Changed)
            {
                localEntry.EditState = EditState.New;
                localEntry.Id = 0;
                await plantDataService.CreateEntryAsync(item.Section, toDate.Value, localEntry);
            }
            await plantDataService.DeleteEntryAsync(item.Section, item.Date, new PlantEntry(item.Id), RequiredDataSource.Local);
            item.ErrorType = SyncErrorType.None;
        }
        /// <summary>
        /// Same steps. The labour local delete passes an extra false argument, as every labour
        /// delete in this class does.
        /// </summary>
        private async Task SaveAsNewLabourEntry(RecordSyncResultInfo item, DateTime? toDate)
        {
            var localEntry = await labourDataService.GetEntryAsync(new LabourEntry(item.Id), item.Section, item.Date, RequiredDataSource.Local);
            if (localEntry.EditState == EditState.New || localEntry.EditState == EditState.Changed)
            {
                localEntry.EditState = EditState.New;
                localEntry.Id = 0;
                await labourDataService.CreateEntryAsync(item.Section, toDate.Value, localEntry);
            }
            await labourDataService.DeleteEntryAsync(item.Section, item.Date, new LabourEntry(item.Id), RequiredDataSource.Local, false);
            item.ErrorType = SyncErrorType.None;
        }
        /// <summary>
        /// Same steps, except that the create uses the overload that also takes
        /// RequiredDataSource.Server and false.
        /// </summary>
        private async Task SaveAsNewWorkEntry(RecordSyncResultInfo item, DateTime? toDate)
        {
            var localEntry = await workDataService.GetEntryAsync(new WorkEntry(item.Id), item.Section, item.Date, RequiredDataSource.Local);
            if (localEntry.EditState == EditState.New || localEntry.EditState == EditState.Changed)
            {
                localEntry.EditState = EditState.New;
                localEntry.Id = 0;
                await workDataService.CreateEntryAsync(item.Section, toDate.Value, localEntry, RequiredDataSource.Server, false);
            }
            await workDataService.DeleteEntryAsync(item.Section, item.Date, new WorkEntry(item.Id), RequiredDataSource.Local);
            item.ErrorType = SyncErrorType.None;
        }
        /// <summary>
        /// Same steps as the work version, using the other-section service and the same create
        /// overload.
        /// </summary>
        private async Task SaveAsNewOtherEntry(RecordSyncResultInfo item, DateTime? toDate)
        {
            var localEntry = await otherDataService.GetEntryAsync(new OtherEntry(item.Id), item.Section, item.Date, RequiredDataSource.Local);
            if (localEntry.EditState == EditState.New || localEntry.EditState == EditState.Changed)
            {
                localEntry.EditState = EditState.New;
                localEntry.Id = 0;
                await otherDataService.CreateEntryAsync(item.Section, toDate.Value, localEntry, RequiredDataSource.Server, false);
            }
            await otherDataService.DeleteEntryAsync(item.Section, item.Date, new OtherEntry(item.Id), RequiredDataSource.Local);
            item.ErrorType = SyncErrorType.None;
        }
        /// <summary>
        /// Syncs each entry in turn and records the outcome on the item: None on success,
        /// ServerEntryChanged or ServerEntryDeleted for the two sync exceptions. Any other
        /// exception leaves the loop at once, so later items keep their previous ErrorType and the
        /// caller's catch handles it. The returned list is the argument list itself.
        /// </summary>
        private async Task<List<RecordSyncResultInfo>> SyncLocalEntries(List<RecordSyncResultInfo> items)
        {
            foreach (var item in items)
            {
                try
                {
                    switch (item.Section.Type)
                    {
                        case SectionType.Labour:
                            await labourDataService.SyncLocalEntry(item.Id, item.Section, item.Date, true);
                            break;
                        case SectionType.Plant:
                            await plantDataService.SyncLocalEntry(item.Id, item.Section, item.Date, true);
                            break;
                        case SectionType.Material:
                            await materialDataService.SyncLocalEntry(item.Id, item.Section, item.Date, true);
                            break;
                        case SectionType.Work:
                            await workDataService.SyncLocalEntry(item.Id, item.Section, item.Date, true);
                            break;
                        case SectionType.Other:
                            await otherDataService.SyncLocalEntry(item.Id, item.Section, item.Date, true);
                            break;
                    }
                    // Reached only after the section's sync call has returned. A section type
                    // outside the five cases makes no call and is still marked None.
                    item.ErrorType = SyncErrorType.None;
                }
                catch (Services.SyncServiceImplementations.ServerDataChangedSyncException)
                {
                    item.ErrorType = SyncErrorType.ServerEntryChanged;
                }
                catch (Services.SyncServiceImplementations.ServerDataNotFoundSyncException)
                {
                    item.ErrorType = SyncErrorType.ServerEntryDeleted;
                }
            }
            return items;
        }
        /// <summary>
        /// Command that ends the conflict pass by discarding the remaining local changes.
        /// </summary>
        public IMvxAsyncCommand DiscardAllChangesCommand { get; private set; }
        /// <summary>
        /// Removes the local copy of every entry still in conflict, marks each one None and closes
        /// with the current server flag. Entries that are already resolved are left alone.
        /// </summary>
        private async Task DiscardAllChanges()
        {
            // The Where clause is evaluated lazily while the loop sets ErrorType to None. Each
            // item is tested before its own update, so each conflicting item is visited once.
            foreach (var item in entriesSyncResultInfoList.Where(p => p.ErrorType != SyncErrorType.None))
            {
                // Unlike SyncLocalEntries, ErrorType is reset inside each case, so an item of any
                // other section type keeps its conflict.
                switch (item.Section.Type)
                {
                    case SectionType.Labour:
                        await labourDataService.DeleteEntryAsync(item.Section, item.Date, new LabourEntry(item.Id), RequiredDataSource.Local, false);
                        item.ErrorType = SyncErrorType.None;
                        break;
                    case SectionType.Plant:
                        await plantDataService.DeleteEntryAsync(item.Section, item.Date, new PlantEntry(item.Id), RequiredDataSource.Local);
                        item.ErrorType = SyncErrorType.None;
                        break;
                    case SectionType.Material:
                        await materialDataService.DeleteEntryAsync(item.Section, item.Date, new MaterialEntry(item.Id), RequiredDataSource.Local);
                        item.ErrorType = SyncErrorType.None;
                        break;
                    case SectionType.Work:
                        await workDataService.DeleteEntryAsync(item.Section, item.Date, new WorkEntry(item.Id), RequiredDataSource.Local);
                        item.ErrorType = SyncErrorType.None;
                        break;
                    case SectionType.Other:
                        await otherDataService.DeleteEntryAsync(item.Section, item.Date, new OtherEntry(item.Id), RequiredDataSource.Local);
                        item.ErrorType = SyncErrorType.None;
                        break;
                }
            }
            // The returned list shows the discarded items as None, so only items of unlisted
            // section types still appear as conflicts to the caller.
            await this.NavigationService.Close(this, new SyncResult { EntrySyncResultInfos = entriesSyncResultInfoList, ServerDataChanged = serverDataChanged });
        }
        public IMvxAsyncCommand BackCommand { get; private set; }
        private async Task NavigateBack()
        {
            await Task.FromResult(0);
        }
    }
}
