/*
 * Loads one day's work entries for the current section and date, shows them as a filterable list,
 * and opens a detail view for an entry or for a new one. RefreshDataAsync fetches a WorkHeader
 * from the server through the work service and stores it, then RefreshMappedEntryList rebuilds
 * MappedEntryList from that header. The header and the mapped list are the shared state that the
 * click, delete, selection and multiselect methods all read. Before a locally edited entry opens,
 * the click command syncs it, and on a sync conflict it sends the user through a conflict screen
 * first. Deletion calls the server before it changes either local list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.Logging;
using JalvaTro.Core.Classes;
using Plugin.Settings.Abstractions;
using JalvaTro.Core.Services;
using JalvaTro.Data;
using System.Linq;
using GalroVan.Core.Services.Interfaces;
using MvvmCross.Commands;
using GalroVan.Core.Helpers;
using Microsoft.AppCenter.Crashes;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.ApiService;
using MvvmCross.ViewModels;
using GalroVan.Core.ViewModels;
using JalvaTro.Data.Models.Sync;
using JalvaTro.Core.Services.SyncServiceImplementations;
using GalroVan.Core.Services.SyncServiceImplementations;
using Task = System.Threading.Tasks.Task;

namespace JalvaTro.Core.ViewModels
{
    public class WorkDailyLogViewModel : BaseAttachmentDailyLogViewModel
    {
        #region Private Variables

        /// <summary>
        /// Holds the header for the displayed day; null means the server found no data for that day
        /// or the data was cleared.
        /// </summary>
        private WorkHeader _WorkHeader;
        private readonly IWorkService workService;

        #endregion

        #region Constructors

        public WorkDailyLogViewModel(
            IMvxNavigationService navigationService,
            IMvxLogProvider logProvider,
            IDeltaUserDialogService deltaUserDialogService,
            JalvaTroState jalvaTroState,
            ISettings settings,
            IWorkService workService,
            IEntryAttachmentService entryAttachmentService,
            IDocumentViewer documentViewer) 
            : base(navigationService, logProvider, deltaUserDialogService, jalvaTroState, settings, entryAttachmentService, documentViewer)
        {
            this.workService = workService;
            _log.Warn("PlantDailyLogViewModel.Constructor");
            IconName = "ic_sc_works";
        }

        #endregion

        #region Methods, Commands

        public override void Prepare(Section section)
        {
            base.Prepare(section);

            // Starts each prepared section with an empty list so the view has a list to bind
            // before the first refresh.
            MappedEntryList = new WorkMappedEntryList();
        }

        public override void ViewAppearing()
        {
            // The item click command disables the list while it opens an entry and does not
            // re-enable it after a successful navigation, so it is re-enabled here each time the
            // view appears.
            ListViewEnabled = true;

            base.ViewAppearing();
        }

        /// <summary>
        /// True only when a header is loaded and it has at least one entry.
        /// </summary>
        public bool HasEntries =>
            _WorkHeader != null && _WorkHeader.WorkEntries != null && _WorkHeader.WorkEntries.Count > 0;

        public WorkHeader WorkHeader
        {
            get => _WorkHeader;
            set => SetProperty(ref _WorkHeader, value);
        }

        private WorkMappedEntryList _MappedEntryList;

        /// <summary>
        /// A mapped (but not MvxObservableCollection) version of the WorkHeader for use on Views
        /// </summary>
        public WorkMappedEntryList MappedEntryList
        {
            get
            {
                // The filter is applied on every read. With an empty query the stored list itself
                // is returned. Otherwise a new list is built from items whose ToString text
                // contains the query, compared in upper case; for example, the query "pump"
                // matches an item whose text is "Pump repair". Removing items from a filtered
                // result does not change the stored list, but the items are the same objects.
                if (string.IsNullOrEmpty(_FilterQuery) || _MappedEntryList == null)
                    return _MappedEntryList;
                else
                    return new WorkMappedEntryList(_MappedEntryList
                        .Where(i => (i.ToString() ?? "").ToUpper().Contains(_FilterQuery.ToUpper())));
            }

            set => SetProperty(ref _MappedEntryList, value);
        }

        /// <summary>
        /// Clears the header and mapped list along with the base data, so a new day does not show
        /// stale entries.
        /// </summary>
        protected override void ClearData()
        {
            base.ClearData();
            WorkHeader = null;
            MappedEntryList = null;
        }

        /// <summary>
        /// A NotFoundException from the server becomes null, which the refresh treats as a day with
        /// no records; any other exception propagates to the caller.
        /// </summary>
        private async Task<WorkHeader> GetWorkDayData(DateTime date, Section section)
        {
            try
            {
                return await workService.GetWorkHeaderAsync(section, date, RequiredDataSource.Server);
            }
            catch (NotFoundException)
            {
                return null;
            }
        }

        protected override async Task<List<int>> GetLocalChangedEntriesId(Section section = null, DateTime? date = null)
        {
            return await workService.GetLocalChangedEntriesId(Section,SelectedDay.Date);
        }

        protected override async Task<List<RecordSyncResultInfo>> SyncLocalEntriesIfConnected(Section section, DateTime? date, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            // Passes null where the click command passes a single entry's id, and reports progress
            // through ShowDailyLogSyncServiceActionMessage.
            return await workService.SyncLocalEntriesIfConnected(Section, SelectedDay.Date, null,ShowDailyLogSyncServiceActionMessage);
        }

        public override async Task<bool> RefreshDataAsync(bool refreshSourceData = true)
        {
            // The requested date is captured first, so a result that arrives after the user has
            // switched days can be detected and discarded.
            DateTime RequestDate = SelectedDay.Date;
            _log.Warn("Work.RefreshData.RequestedDate: " + RequestDate.ToString());
            WorkHeader header = null;
            // When refreshSourceData is false, header stays null, so the stored header and mapped
            // list for the day are cleared.
            if (refreshSourceData)
                header = await GetWorkDayData(RequestDate, Section);

            // If the selected day changed during the fetch, nothing is stored, _haveDataFor is
            // left unchanged and the method returns false.
            if (RequestDate == SelectedDay.Date) //Check we're still on the same selected data when we get the result
            {
                WorkHeader = header; //For use with NoRecords text
                if (header != null)
                    RefreshMappedEntryList();
                else
                    MappedEntryList = null;

                // Records which date the stored data belongs to.
                _haveDataFor = RequestDate;

            }
            return RequestDate == SelectedDay.Date;
        }

        public WorkMappedEntryList RefreshMappedEntryList()
        {
            // When WorkHeader is null, an empty list is returned and MappedEntryList is not
            // assigned, so it keeps its previous value.
            WorkMappedEntryList list = new WorkMappedEntryList();
            if (WorkHeader != null)
            {
                list.FillMappedEntryList(WorkHeader.WorkEntries, Section, this);
                foreach(WorkEntryViewItem item in list)
                {
                    // Gives each item the attachment service and a reference back to this view
                    // model.
                    item.EntryAttachmentService = entryAttachmentService;
                    item.OwnerViewModel = this;
                }
                MappedEntryList = list;
            }
            return list;
        }

        private IMvxAsyncCommand<WorkEntryViewItem> _itemClick;

        public IMvxAsyncCommand<WorkEntryViewItem> ItemClickedCommand => _itemClick ?? (_itemClick = new MvxAsyncCommand<WorkEntryViewItem>(async (x) =>
        {
            // In multiselect mode a tap only toggles the item's selection and opens nothing.
            if (MultiselectMode)
            {
                x.Selected = !x.Selected;
            }
            else
            {
                // Blocks further taps while the entry is synced and opened.
                ListViewEnabled = false;
                try
                {
                    // The entry is matched by Id. Its index is kept so the synced or reloaded
                    // version can replace it at the same position in the header.
                    WorkEntry entry = _WorkHeader.WorkEntries.Where(i => i.Id == x.Id).FirstOrDefault();
                    int index = _WorkHeader.WorkEntries.IndexOf(entry);
                            // Only entries with local edits are synced before the detail view
                            // opens; unchanged entries open directly.
                            if (entry.EditState != GalroVan.Data.Classes.EditState.Unchanged)
                            {
                                try
                                {
                                    // The finally block hides this loading indicator on every
                                    // outcome, including the offline case that falls through to
                                    // the edit screen.
                                    DeltaUserDialogs.ShowLoading(GetResourceString("DailyLogSyncingMessage"));
                                    entry = await workService.SyncLocalEntry(entry.Id, Section, SelectedDay.Date, true);
                                    // The server's version replaces the local one, and the mapped
                                    // list is rebuilt so the view shows it.
                                    _WorkHeader.WorkEntries[index] = entry;
                                    RefreshMappedEntryList();
                                }
                                catch (NotConnectedException)
                                {

                                    //if offline just present edit screen
                                }
                                catch (Exception ex)
                                {
                                    // On a sync conflict, this entry's local changes are synced,
                                    // and the results are shown on the conflict screen, which
                                    // returns the user's resolution.
                                    if (ex is ISyncException)
                                    {
                                        var todayEntries = await workService.SyncLocalEntriesIfConnected(Section,SelectedDay.Date, entry.Id, ShowDailyLogSyncServiceActionMessage);
                                        DeltaUserDialogs.HideLoading();
                                        SyncResult syncResult = await navigationService.Navigate<SyncEntriesConflictsViewModel, List<RecordSyncResultInfo>, SyncResult>(todayEntries);
                                        // If any result still carries an error, a
                                        // DeltaSyncException is thrown. The outer catch then shows
                                        // an alert and refreshes the day.
                                        if (syncResult.EntrySyncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                                            throw new DeltaSyncException();
                                        //entries back without ErrorType
                                        if (syncResult.EntrySyncResultInfos[0].NewState == GalroVan.Data.Classes.EditState.Deleted)
                                        {
                                            //entry have being deleted
                                            _WorkHeader.WorkEntries.RemoveAt(index);
                                            // After the entry is removed from the header, the list
                                            // is rebuilt, and entry is set to null so no detail
                                            // view opens.
                                            RefreshMappedEntryList();
                                            entry = null;
                                        }
                                        else
                                        {
                                            // The entry takes the id the server assigned, if any,
                                            // before it is reloaded from the server.
                                            if (syncResult.EntrySyncResultInfos[0].NewId.HasValue)
                                                entry.Id = syncResult.EntrySyncResultInfos[0].NewId.Value;
                                            entry = await workService.GetEntryAsync(entry, Section, SelectedDay.Date, RequiredDataSource.Server);
                                            _WorkHeader.WorkEntries[index] = entry;
                                        }
                                    }
                                    else
                                        throw ex;
                                }
                                finally
                                {
                                    DeltaUserDialogs.HideLoading();
                                }
                            }
                    // entry is null when the conflict resolution deleted it, and the null check
                    // below then skips navigation.
                    SelectedItem = entry;
                    if (SelectedItem != null) // make sure it exists
                        await NavigationService.Navigate<WorkDetailViewModel, WorkDailyLogViewModel>(this);
                    
                }
                catch (Exception ex)
                {
                    // Any failure in opening the entry is reported to App Center and shown to the
                    // user, then the day is refreshed without forcing it.
                    Crashes.TrackError(ex);
                    ExceptionAlertHelper exceptionAlertHelper = new ExceptionAlertHelper(DeltaUserDialogService);
                    await exceptionAlertHelper.ShowAlertAsync(ex, GetResourceString("taskPageDetail_RefreshError"));
                    
                    await RefreshDataRequestAsync(forceRefresh: false, skipSync: false);
                }
            }
        }));

        public async override Task DoBaseActionCommandAsync()
        {
            await base.DoBaseActionCommandAsync();

            // SelectedItem is cleared, so the detail view opens without a selected entry, unlike
            // the click path.
            SelectedItem = null;

            await NavigationService.Navigate<WorkDetailViewModel, WorkDailyLogViewModel, GalroVan.Data.BaseModel>(this);
            // Runs after the awaited navigation completes, and re-enables the add button.
            DailyLogFragmentViewModel.FABEnabled = true;
        }

        public override async Task<bool> DoDeleteEntry(int id)
        {
            // First throws if no entry with this id is in the header.
            WorkEntry entry = WorkHeader.WorkEntries.Where(x => x.Id == id).First();
            // Only the entry's author may delete it. Other users get a toast, and the method
            // returns false; a failure to show the toast is logged and not rethrown.
            if (!entry.IsAuthor)
            {
                try
                {
                    DeltaUserDialogs.Toast(Properties.Resources.ResourceManager.GetString("dailyLog_CanNotDeleteOtherAuthorEntry"), default(TimeSpan?));
                }
                catch (Exception x)
                {
                    _log.Error(x, x.Message, new object[0]);
                }
                return false;
            }
            // The server delete runs first; if it throws, neither local list is changed.
            await workService.DeleteEntryAsync(Section, entry.Header.Date, entry, RequiredDataSource.Server);
            // Removes the item from the stored list rather than a filtered copy, then raises the
            // change notification, because removing in place does not go through SetProperty.
            _MappedEntryList.Remove(_MappedEntryList.Where(x => x.Id == entry.Id).First());
            await RaisePropertyChanged(nameof(MappedEntryList));
            WorkHeader.WorkEntries.Remove(WorkHeader.WorkEntries.Where(x => x.Id == entry.Id).First());
            return true;
        }

        public override MvxObservableCollection<int> GetSelectedIdList()
        {
            // Reads through the filter, so selected items hidden by the current query are left
            // out.
            return new MvxObservableCollection<int>(MappedEntryList.Where(x => x.Selected).Select(x => x.Id));
        }
        protected override System.Collections.Generic.IEnumerable<JalvaTro.Data.Classes.IHaveSelected> SelectableEntries => MappedEntryList;

        public override MvxObservableCollection<int> GetIdList()
        {
            return new MvxObservableCollection<int>(MappedEntryList.Select(x => x.Id));
        }

        protected override void MultiselectModeChanged()
        {
            // Pushes the mode into every stored item; leaving multiselect mode also clears every
            // item's selection.
            if (_MappedEntryList != null)
                foreach (WorkEntryViewItem item in _MappedEntryList)
                {
                    item.MultiselectMode = MultiselectMode;
                    if (!MultiselectMode)
                        item.Selected = false;
                }
        }

        public async override Task<SyncResult> SyncLocalDataAsync()
        {
            return await base.SyncLocalDataAsync();
        }

        protected override async Task DeleteLocalEntryDayData(Section section, DateTime date)
        {
            await workService.DeleteLocalDayDataAsync(section, date, true);
        }

        public override async Task<bool> TestUpdateServerEntry(int id=0)
        {
            // With the default id of 0, the first entry's Contractor is set and sent to the
            // server-first update, which throws if the header has no entries. Any other id does
            // nothing, and the method returns false either way.
            if (id == 0)
            {
                WorkEntry entry = WorkHeader.WorkEntries[0];
                entry.Contractor = "Server";
                await workService.UpdateEntryAsync(Section, SelectedDay, entry, RequiredDataSource.ServerFirst, true);
            }
            return false;
        }

        #endregion
    }
}
