/*
 * Runs the daily log page for labour entries of one section and the selected day. RefreshDataAsync
 * loads the day's header through the labour service and rebuilds the mapped list that the view
 * binds to; the MappedEntryList property filters that list on the fly by _FilterQuery. Tapping an
 * entry first syncs any local edit, sends conflicts to a resolution page, and then opens the
 * detail page with this view model as its parameter. Deleting, importing, saving the description
 * and multiselect all change the header's entries and the mapped list together, so the two stay in
 * step.
 */
using Acr.UserDialogs;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.ViewModels;
using GalroVan.Data;
using GalroVan.Data.Classes;
using JalvaTro.Core.Services;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Properties;
using JalvaTro.Core.Services.SyncServiceImplementations;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ExceptionAlertHelper = GalroVan.Core.Helpers.ExceptionAlertHelper;

namespace JalvaTro.Core.ViewModels
{
    public class LabourDailyLogViewModel : DailyLogBaseViewModelWithDescription
    {
        #region fields

        /// <summary>
        /// Header for the selected day; null until loaded, or when the service finds no data for
        /// that day.
        /// </summary>
        LabourHeader _LabourHeader;
        ILabourService labourService;

        /// <summary>
        /// Backing list holding every mapped entry; the MappedEntryList getter may return a
        /// filtered copy of it.
        /// </summary>
        LabourMappedEntryList _MappedEntryList;
        /// <summary>
        /// Created lazily on first access of ItemClickedCommand and reused after that.
        /// </summary>
        IMvxAsyncCommand<LabourEntryViewItem> _itemClick;
        IMvxAsyncCommand _ImportfromConvisionAsync;

        #endregion

        #region constructor

        public LabourDailyLogViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, IDeltaUserDialogService deltaUserDialogService,
            JalvaTroState jalvaTroState, ILabourService labourService, ISettings settings) : base(navigationService, logProvider, deltaUserDialogService, jalvaTroState, settings)
        {
            // The service is the only data source here; every load, sync, delete and import goes
            // through it.
            this.labourService = labourService;
            _log.Warn("LabourDailyLogViewModel.Constructor");
            IconName = "ic_sc_people";
            this.settings = settings;
        }

        #endregion

        #region ONNAVIGATION

        public override void Prepare(Section section)
        {
            base.Prepare(section);
            // Starts with an empty list, not null, so the view has something to bind to before the
            // first load finishes.
            MappedEntryList = new LabourMappedEntryList();
        }

        #endregion

        #region lifecycle

        public override void ViewAppearing()
        {
            // Turns the list back on after ItemClickedCommand turned it off to block repeat taps
            // while the detail page was open.
            ListViewEnabled = true;
            base.ViewAppearing();
        }

        #endregion

        #region properties

        public bool HasEntries
        {
            // False for a missing header, a missing entry list, or a list with no items.
            get { return _LabourHeader != null && _LabourHeader.LabourEntries != null && _LabourHeader.LabourEntries.Count > 0; }
        }

        public LabourHeader LabourHeader
        {
            get { return _LabourHeader; }
            set { SetProperty(ref _LabourHeader, value); }
        }

        public LabourMappedEntryList MappedEntryList
        {
            get
            {
                // When there is no filter, the stored list itself is returned, so removing items
                // through this property changes the stored data.
                if (string.IsNullOrEmpty(_FilterQuery) || _MappedEntryList == null)
                {
                    return _MappedEntryList;
                }

                // Case-insensitive substring match on each item's ToString; for example a filter
                // of "ab" keeps an item whose text is "Slab pour", because "SLAB POUR" contains
                // "AB".
                var result = new LabourMappedEntryList(_MappedEntryList.Where(i => (i.ToString() ?? "").ToUpper().Contains(_FilterQuery.ToUpper())));
                return result;
            }
            set
            {
                SetProperty(ref _MappedEntryList, value);
            }
        }
        #endregion

        #region PROCEDURES

        /// <summary>
        /// Builds a new list from the header's entries and stores it. When there is no header, it
        /// returns an empty list and leaves the stored one unchanged.
        /// </summary>
        public LabourMappedEntryList RefreshMappedEntryList()
        {
            var result = new LabourMappedEntryList();
            if (LabourHeader != null)
            {
                // Passes this view model to each mapped item along with the section.
                result.FillMappedEntryList(LabourHeader.LabourEntries, Section, this);
                MappedEntryList = result;
            }
            return result;
        }

        /// <summary>
        /// Reads local data first; returns null when the service throws NotFoundException, and
        /// RefreshDataAsync then clears the list.
        /// </summary>
        async Task<LabourHeader> GetLabourDayData(DateTime date, Section section)
        {
            try
            {
                return await labourService.GetHeaderAsync(section, date, RequiredDataSource.LocalFirst);
            }
            catch (JalvaTro.Core.ApiService.NotFoundException)
            {
                return null;
            }
        }

        protected override async Task<bool> IsLocalHeaderChangedAsync(Section section, DateTime date)
        {
            return await labourService.IsLocalHeaderChanged(section, date);
        }

        protected override async Task<List<RecordSyncResultInfo>> SyncLocalHeaderIfConnectedAsync(Section section, DateTime? date = null)
        {
            // Uses the view model's current Section and selected day for the call.
            return await labourService.SyncLocalHeaderIfConnected(Section, SelectedDay.Date);
        }

        protected override async Task<List<int>> GetLocalChangedEntriesId(Section section = null, DateTime? date = null)
        {
            return await labourService.GetLocalChangedEntriesId(Section, SelectedDay.Date);
        }
        #endregion

        #region implementation DataRefreshing

        protected override async Task<List<RecordSyncResultInfo>> SyncLocalEntriesIfConnected(
            Section section, DateTime? date, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            // Passes null for the third argument, and gives ShowDailyLogSyncServiceActionMessage
            // as the progress callback in place of the one the caller supplied.
            return await labourService.SyncLocalEntriesIfConnected(Section, SelectedDay.Date, null, ShowDailyLogSyncServiceActionMessage);
        }

        public override async Task<bool> RefreshDataAsync(bool refreshSourceData = true)
        {
            // The date is captured before the await so the result can be matched to the day it was
            // requested for.
            var RequestDate = SelectedDay.Date;

            _log.Warn($"Labour.RefreshData.RequestedDate: " + RequestDate.ToString());
            LabourHeader data = null;
            if (refreshSourceData)
            {
                data = await GetLabourDayData(RequestDate, Section);
            }

            // The user may change day while the load runs; in that case the loaded header belongs
            // to the old day and is thrown away. For example, the request is for the 3rd, the user
            // moves to the 4th, so nothing is assigned and the method returns false.
            if (RequestDate == SelectedDay.Date)
            {
                LabourHeader = data;

                if (data != null)
                    RefreshMappedEntryList();
                else
                    MappedEntryList = null;
                // Records which day the shown data belongs to.
                _haveDataFor = RequestDate;

                RefreshDescriptionToolBarIcon();
            }
            // When refreshSourceData is false, data stays null, so the header and list are
            // cleared.
            return RequestDate == SelectedDay.Date; //if Date not changed then return success

        }

        #endregion

        #region commands

        public IMvxAsyncCommand<LabourEntryViewItem> ItemClickedCommand => _itemClick ??
                (_itemClick = new MvxAsyncCommand<LabourEntryViewItem>(async x =>
                {
                    // In multiselect mode a tap only toggles the item's selection and never
                    // navigates.
                    if (MultiselectMode)
                    {
                        x.Selected = !x.Selected;
                    }
                    else
                    {
                        // Turned off so a second tap cannot start another sync or navigation;
                        // ViewAppearing turns it back on.
                        ListViewEnabled = false;
                        try
                        {
                            // The tapped view item is matched back to its entry by Id; Index is
                            // needed to put the synced entry back in the same slot.
                            var entry = _LabourHeader.LabourEntries.Where(i => i.Id == x.Id).FirstOrDefault();
                            var Index = _LabourHeader.LabourEntries.IndexOf(entry);

                            // Only entries with local changes are synced before opening; unchanged
                            // entries open right away.
                            if (entry.EditState != GalroVan.Data.Classes.EditState.Unchanged)
                            {
                                try
                                {
                                    DeltaUserDialogs.ShowLoading(GetResourceString("dataSave_Title"));
                                    entry = await labourService.SyncLocalEntry(entry.Id, Section, SelectedDay.Date, true);
                                    _LabourHeader.LabourEntries[Index] = entry;
                                    RefreshMappedEntryList();
                                }
                                catch (NotConnectedException)
                                {
                                    //silently dismiss
                                }
                                catch (Exception ex)
                                {
                                    // Only sync errors lead to conflict handling; any other error
                                    // is rethrown and reaches the outer handler.
                                    if (ex is GalroVan.Core.Services.SyncServiceImplementations.ISyncException)
                                    {
                                        // Gathers sync results for this one entry, then hides the
                                        // loading dialog so the conflict page can be shown.
                                        var changed = await labourService.SyncLocalEntriesIfConnected(Section, SelectedDay.Date, entry.Id, ShowDailyLogSyncServiceActionMessage);
                                        DeltaUserDialogs.HideLoading();
                                        
                                        var syncResult = await navigationService.Navigate<SyncEntriesConflictsViewModel, List<RecordSyncResultInfo>, SyncResult>(changed);
                                        // Any result still carrying an error after resolution
                                        // aborts the tap; the outer handler reports it and
                                        // reloads.
                                        if (syncResult.EntrySyncResultInfos.Where(p => p.ErrorType != Data.Models.Sync.SyncErrorType.None).Count() > 0)
                                        {
                                            throw new GalroVan.Core.Services.SyncServiceImplementations.DeltaSyncException();
                                        }
                                        // Only the first result is read. If resolution deleted the
                                        // entry, it is removed from the header and nothing opens,
                                        // because entry becomes null.
                                        if (syncResult.EntrySyncResultInfos[0].NewState == GalroVan.Data.Classes.EditState.Deleted)
                                        {
                                            _LabourHeader.LabourEntries.RemoveAt(Index);
                                            RefreshMappedEntryList();
                                            entry = null;
                                        }
                                        else
                                        {
                                            // The server may give the entry a new Id; it is set
                                            // before the entry is loaded again so the lookup finds
                                            // the record.
                                            if (syncResult.EntrySyncResultInfos[0].NewId.HasValue)
                                                entry.Id = syncResult.EntrySyncResultInfos[0].NewId.Value;
                                            entry = await labourService.GetEntryAsync(entry, Section, SelectedDay.Date, RequiredDataSource.LocalFirst);
                                            _LabourHeader.LabourEntries[Index] = entry;
                                        }
                                        
                                        
                                    }
                                    else
                                        throw ex;
                                }
                                finally
                                {
                                    // Runs on every path, including after the conflict branch has
                                    // already hidden the loading dialog.
                                    DeltaUserDialogs.HideLoading();
                                }
                            }

                            SelectedItem = entry;

                            // Opens the detail page only when an entry is still there to show.
                            if (SelectedItem != null)
                                await this.NavigationService.Navigate<LabourDetailViewModel, LabourDailyLogViewModel>(this);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                            await new ExceptionAlertHelper(DeltaUserDialogService, GalroVan.Core.Helpers.SendCrashLogLevel.BaseException).ShowAlertAsync(ex);
                            // Reloads the view from the current state without loading source data
                            // again, so the list matches the stored data after a failed sync.
                            await RefreshDataRequestAsync(false);
                        }
                    }
                }));

        public override async Task DoBaseActionCommandAsync()
        {
            await base.DoBaseActionCommandAsync();
            // Clearing SelectedItem makes the detail page open for a new entry rather than the
            // last one tapped.
            SelectedItem = null;
            await this.NavigationService.Navigate<LabourDetailViewModel, LabourDailyLogViewModel, BaseModel>(this);
            // Turns the floating action button back on once navigation returns.
            DailyLogFragmentViewModel.FABEnabled = true;
        }

        public override async Task<bool> DoDeleteEntry(int id)
        {
            // Throws when no entry has this id.
            var entry = LabourHeader.LabourEntries.Where(x => x.Id == id).First();
            // Only the author may delete; others see a toast and the method returns false.
            if (!entry.IsAuthor)
            {
                try
                {
                    // A failure while showing the toast is only logged, so the call still returns
                    // false.
                    DeltaUserDialogs.Toast(Resources.ResourceManager.GetString("dailyLog_CanNotDeleteOtherAuthorEntry"));
                }
                catch (Exception ex)
                {
                    _log.Error(ex, ex.Message);
                }
            }
            else
            {
                await labourService.DeleteEntryAsync(Section, entry.Header.Date, entry, RequiredDataSource.LocalFirst, false);
                // Removes the item from the full backing list rather than the filtered view, then
                // raises a change so bindings pick up the filtered result again.
                _MappedEntryList.Remove(_MappedEntryList.Where(x => x.Id == entry.Id).First());
                await RaisePropertyChanged(nameof(MappedEntryList));
                // The header's own entry list is kept in step so HasEntries and later taps see the
                // deletion.
                LabourHeader.LabourEntries.Remove(LabourHeader.LabourEntries.Where(x => x.Id == entry.Id).First());
                return true;
            }
            return false;
        }

        public IMvxAsyncCommand ImportfromConvisionAsync => _ImportfromConvisionAsync ??
                (_ImportfromConvisionAsync = new MvxAsyncCommand(async x =>
                {
                    DeltaUserDialogs.ShowLoading(Resources.ResourceManager.GetString("labour_ImportConvision"), MaskType.Black);
                    // Stays zero when the import fails, so no reload happens after an error.
                    var count = 0;
                    try
                    {
                        count = await labourService.ImportConvisionAsync(Section, SelectedDay.Date);
                    }
                    catch (NotConnectedException)
                    {
                        // Offline is reported with its own message and is not logged as an error.
                        await DeltaUserDialogs.AlertAsync(Resources.ResourceManager.GetString("sync_CanNotInOffline"));
                    }
                    catch (Exception ex)
                    {
                        _log.Error(string.Format("{0} : ImportfromConvisionAsync(), {1}", this.GetType().ToString(), ex.Message));
                        Crashes.TrackError(ex);
                        await new ExceptionAlertHelper(DeltaUserDialogService, GalroVan.Core.Helpers.SendCrashLogLevel.BaseException).ShowAlertAsync(ex);
                    }
                    // Reached on success and on every caught error, so the loading dialog always
                    // closes.
                    DeltaUserDialogs.HideLoading();

                    if (count > 0)
                    {
                        // Reloads source data only when the import added entries.
                        await RefreshDataRequestAsync(true);
                    }


                }));

        #endregion

        #region description

        /// <summary>
        /// Сырые данные описания без учёта ToolBar
        /// </summary>
        public override string Description
        {
            get
            {
                // Null here when no header exists; SaveDescription then creates one.
                if (LabourHeader != null)
                    return LabourHeader.Description;
                return null;
            }
        }

        #endregion

        #region toolbar

        public override void RefreshToolBar()
        {
            try
            {
                // Does nothing unless a fragment view model exists and this page is visible to the
                // user.
                if (DailyLogFragmentViewModel != null && VisibleToUser)
                {
                    try
                    {
                        // The base toolbar is built first; the import item is set after it.
                        base.RefreshToolBar();
                    }
                    catch (Exception ex)
                    {
                        _log.ErrorException(string.Format("{0} : 2 base Labour RefreshToolBar - new ToolBarMenuItem(), {1}", this.GetType().ToString(), ex.Message), ex);
                        throw ex;
                    }

                    try
                    {
                        
                        // The import item appears only when the section's diary has ConVision
                        // turned on and the section may create data.
                        if (Section.Diary.ConVision && Section.CanMakeData)
                        {
                            try
                            {
                                DailyLogFragmentViewModel.ToolBarMenuItem2 = new ToolBarMenuItem()
                                {
                                    Caption = Resources.ResourceManager.GetString("labour_ImportConvision"),
                                    Command = ImportfromConvisionAsync,
                                    Visible = true,
                                    Enabled = JalvaTroState.Day.LockInfo.Lock == Lock.None
                                        ,
                                    Icon = "ic_group_add2"
                                };

                            }
                            catch (Exception ex)
                            {
                                _log.ErrorException(string.Format("{0} : 3 Labour RefreshToolBar - new ToolBarMenuItem(), {1}", this.GetType().ToString(), ex.Message), ex);
                                throw ex;
                            }
                        }



                    }
                    catch (Exception ex)
                    {
                        // Each catch logs a numbered step so a failure can be traced to the block
                        // it came from, then rethrows.
                        _log.ErrorException(string.Format("{0} : 2 Labour RefreshToolBar - new ToolBarMenuItem(), {1}", this.GetType().ToString(), ex.Message), ex);
                        throw ex;
                    }
                }

            }
            catch (Exception ex)
            {
                _log.ErrorException(string.Format("{0} : 1 Labour RefreshToolBar - new ToolBarMenuItem(), {1}", this.GetType().ToString(), ex.Message), ex);
                throw ex;
            }
        }

        #endregion

        #region MultiselectMode

        /// <summary>
        /// Reads through the MappedEntryList property, so with a filter active only the visible
        /// selected items are returned.
        /// </summary>
        public override MvxObservableCollection<int> GetSelectedIdList()
        {
            return new MvxObservableCollection<int>(
                    MappedEntryList.Where(x => x.Selected == true).Select(x => x.Id)
                );
        }

        /// <summary>
        /// Also goes through the filtered view, so select-all and similar actions act only on
        /// visible entries.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<JalvaTro.Data.Classes.IHaveSelected> SelectableEntries => MappedEntryList;

        /// <summary>
        /// Returns the ids of visible entries only, in the same way.
        /// </summary>
        public override MvxObservableCollection<int> GetIdList()
        {
            return new MvxObservableCollection<int>(
                    MappedEntryList.Select(x => x.Id)
                );
        }

        protected override void MultiselectModeChanged()
        {
            // Leaving multiselect mode clears every selection, so a later selection starts empty.
            // With a filter active, the items hidden by the filter are updated as well.
            if (_MappedEntryList != null)
            {
                foreach (var item in _MappedEntryList)
                {
                    item.MultiselectMode = MultiselectMode;
                    if (!MultiselectMode)
                    {
                        item.Selected = false;
                    }
                }
            }
        }

        #endregion

        protected override async Task<bool> SaveDescription(string description)
        {
            // A description can be saved on a day with no entries; a new header is created for the
            // current date and section.
            if (LabourHeader == null)
            {
                var header = new LabourHeader();
                header.Date = JalvaTroState.Date;
                header.SectionId = Section.Id;
                header.Section = Section;
                // The header id comes from the section id and the date, which gives one header per
                // section per day.
                header.Id = SectionDateToId.ToInt(header.SectionId, header.Date);
                LabourHeader = header;
            }

            LabourHeader.Description = description;
            // The header is saved through the service before the toolbar icon is updated, so the
            // icon shows the saved state.
            await labourService.SaveHeaderDescriptionAsync(LabourHeader);

            RefreshDescriptionToolBarIcon();
            return true;
        }

        protected override void ClearData()
        {
            // Base state is cleared first, then the header and list, which leaves MappedEntryList
            // null until the next load.
            base.ClearData();
            LabourHeader = null;
            MappedEntryList = null;
        }

        protected override async Task DeleteLocalEntryDayData(Section section, DateTime date)
        {
            await labourService.DeleteLocalDayDataAsync(section, date);
        }

        public override async Task<bool> TestUpdateServerEntry(int id = 0)
        {
            // With the default id of 0, the first entry's contractor is changed and saved with the
            // server as preferred source. Throws when the header has no entries.
            if (id == 0)
            {
                var ManHoursEntry = LabourHeader.LabourEntries[0];
                ManHoursEntry.Contractor = "Server";
                await labourService.UpdateEntryAsync(Section, SelectedDay, ManHoursEntry, RequiredDataSource.ServerFirst, true);
            }
            // Returns false on every path.
            return false;
        }
    }
}
