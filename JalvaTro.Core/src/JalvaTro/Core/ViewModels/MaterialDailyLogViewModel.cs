/*
 * Shows and edits the material entries of one section for the selected day. Loading fetches the
 * day's header through the material service, then rebuilds a display list from the header's
 * entries. The display list can be narrowed by a text filter, and multiselect flags are pushed
 * onto its items. When an item is tapped and its entry has local edits, that entry is synced
 * before the detail page opens, and sync conflicts are settled on a conflicts page. Deletion and
 * description saves go through the service first, and only then are the in-memory header and
 * display list updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using JalvaTro.Data;
using JalvaTro.Core.ApiService;
using Microsoft.AppCenter.Crashes;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using MvvmCross.Commands;
using JalvaTro.Core.Classes;
using GalroVan.Core.Services.Interfaces;
using Acr.UserDialogs;
using GalroVan.Core.Helpers;
using JalvaTro.Core.Services;
using Plugin.Settings.Abstractions;
using JalvaTro.Core.Helpers;
using GalroVan.Core.Services.SyncServiceImplementations;
using JalvaTro.Data.Models.Sync;
using GalroVan.Data;
using GalroVan.Data.Classes;
using JalvaTro.Core.Services.SyncServiceImplementations;
using GalroVan.Core.ViewModels;

namespace JalvaTro.Core.ViewModels
{
    public class MaterialDailyLogViewModel : DailyLogBaseViewModelWithDescription
    {
        #region constructors

        /// <summary>
        /// Header of the day on screen; null when the service has no header for that day or after
        /// ClearData.
        /// </summary>
        private MaterialHeader _MaterialHeader;

        private IMaterialService materialService;

        /// <summary>
        /// Unfiltered display list; the public MappedEntryList getter applies the filter on top of
        /// it.
        /// </summary>
        private MaterialMappedEntryList _MappedEntryList;


        public MaterialDailyLogViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, IDeltaUserDialogService obledexUserDialogService, JalvaTroState jalvaTroState, IMaterialService materialService, ISettings settings) : 
            base(navigationService, logProvider, obledexUserDialogService, jalvaTroState, settings)
        {
            _log.Warn("MaterialDailyLogViewModel.Constructor");
            this.materialService = materialService;

            IconName = "ic_sc_people";

            this.settings = settings;
        }

        public override void Prepare(Section section)
        {
            base.Prepare(section);
            // Gives bindings an empty, non-null list before the first refresh fills it.
            MappedEntryList=new MaterialMappedEntryList();
        }

        #endregion

        public override void ViewAppearing()
        {
            // Re-enables the list that ItemClickedCommand disables while it opens an entry, so
            // returning from the detail page makes taps work again.
            ListViewEnabled = true;
            base.ViewAppearing();
        }

        #region propeties



        /// <summary>
        /// True only when a header exists and it has at least one entry; a missing header or entry
        /// list counts as empty.
        /// </summary>
        public bool HasEntries
        {
            get
            {
                return _MaterialHeader != null && _MaterialHeader.MaterialEntries != null && _MaterialHeader.MaterialEntries.Count > 0;
            }
        }

        public MaterialHeader MaterialHeader
        {
            get { return _MaterialHeader; }
            set
            {
                SetProperty(ref _MaterialHeader, value);
            }
        }

        public MaterialMappedEntryList MappedEntryList
        {
            get
            {

                // Each read with a filter builds a new list, so items removed from the returned
                // list stay in the backing list. The match ignores case because both sides are
                // upper-cased; for example, the query "ce" matches an item whose ToString() is
                // "Cement".
                if (String.IsNullOrEmpty(_FilterQuery) || _MappedEntryList == null)
                {
                    return _MappedEntryList;
                }
                else
                {
                    return new MaterialMappedEntryList(_MappedEntryList.Where(i => (i.ToString() ?? "").ToUpper().Contains(_FilterQuery.ToUpper())));
                }
            }
            set { SetProperty(ref _MappedEntryList, value); }
        }

        //methods
        public MaterialMappedEntryList RefreshMappedEntryList()
        {
            // When there is no header, an empty list is returned and MappedEntryList keeps its old
            // value.
            var mappedEntryList = new MaterialMappedEntryList();
            if (MaterialHeader != null)
            {
                mappedEntryList.FillMappedEntryList(MaterialHeader.MaterialEntries, Section, this);
                MappedEntryList = mappedEntryList;
            }
            return mappedEntryList;
        }

        #endregion

        #region Refresh 

        private async Task<MaterialHeader> GetMaterialDayData(DateTime date, Section section)
        {
            try
            {
                return await materialService.GetHeaderAsync(section, date);
            }
            catch (NotFoundException ex)
            {
                return null;
            }
        }

        protected override async Task<bool> IsLocalHeaderChangedAsync(Section section, DateTime date)
        {
            return await this.materialService.IsLocalHeaderChanged(section, date);
        }

        protected override async Task<List<RecordSyncResultInfo>> SyncLocalHeaderIfConnectedAsync(Section section, DateTime? date)
        {

            return await this.materialService.SyncLocalHeaderIfConnected(Section, SelectedDay.Date);
        }

        protected override async Task<List<int>> GetLocalChangedEntriesId(Section section = null, DateTime? date = null)
        {
            return await this.materialService.GetLocalChangedEntriesId(Section, SelectedDay.Date);
        }

        protected override async Task<List<RecordSyncResultInfo>> SyncLocalEntriesIfConnected(Section section, DateTime? date, Action<DailyLogSyncServiceAction,SyncServiceActionTextValueObject> callBackMessageAction=null)
        {
            return await this.materialService.SyncLocalEntriesIfConnected(Section, SelectedDay.Date, null, ShowDailyLogSyncServiceActionMessage);
        }

        public override async Task<bool> RefreshDataAsync(bool refreshSourceData = true)
        {
            // The day is captured before the await so the result can be checked against the
            // selection. If the user moves from day A to day B while day A loads, day A's data is
            // dropped and false is returned.
            var RequestDate = SelectedDay.Date;
            _log.Warn("Material.RefreshData.RequestedDate: " + RequestDate.ToString());
            MaterialHeader MaterialDayData = null;
            // With refreshSourceData false nothing is fetched, so the header and the display list
            // end up cleared.
            if (refreshSourceData)
            {
                MaterialDayData = await GetMaterialDayData(RequestDate, Section);
            }
            if (RequestDate == SelectedDay.Date)
            {
                MaterialHeader = MaterialDayData;
                if (MaterialDayData != null)
                {
                    RefreshMappedEntryList();
                }
                else
                {
                    MappedEntryList = null;
                }

                // Records which day the shown data belongs to.
                _haveDataFor = RequestDate;

                RefreshDescriptionToolBarIcon();
            }

            return RequestDate == SelectedDay.Date;
        }

        #endregion

        private IMvxAsyncCommand<MaterialEntryViewItem> _itemClick;
        /// <summary>
        /// The command is created on first use and reused after that. In multiselect mode a tap
        /// only toggles the item's selection.
        /// </summary>
        public IMvxAsyncCommand<MaterialEntryViewItem> ItemClickedCommand => _itemClick ?? (_itemClick = new MvxAsyncCommand<MaterialEntryViewItem>(
            async (x) =>
            {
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
                        // The index is kept so a synced or reloaded entry replaces the old one at
                        // the same position.
                        var entry = _MaterialHeader.MaterialEntries.Where(i => i.Id == x.Id).FirstOrDefault();
                        var index = _MaterialHeader.MaterialEntries.IndexOf(entry);

                        // Entries with local edits are pushed to the server before they are
                        // opened, so the detail page works on the synced copy.
                        if (entry.EditState != EditState.Unchanged)
                        {
                            try
                            {
                                DeltaUserDialogs.ShowLoading(GetResourceString(""));
                                // On NotConnectedException the local entry is opened as it is.
                                entry = await materialService.SyncLocalEntry(entry.Id, Section, SelectedDay.Date, true);

                                _MaterialHeader.MaterialEntries[index] = entry;
                                RefreshMappedEntryList();
                            }
                            catch (NotConnectedException ex)
                            { }
                            catch (Exception ex)
                            {
                                if (ex is ISyncException)
                                {
                                    // On a sync conflict, the conflict results for this entry are
                                    // collected and passed to the conflicts page. The page's
                                    // SyncResult decides what happens to the entry. Any result
                                    // still carrying an error raises DeltaSyncException, which the
                                    // outer catch reports before reloading the day.
                                    var syncResult = await this.materialService.SyncLocalEntriesIfConnected(Section, SelectedDay.Date, entry.Id, this.ShowDailyLogSyncServiceActionMessage);
                                    DeltaUserDialogs.HideLoading();

                                    var syncResultValue = await navigationService.Navigate<SyncEntriesConflictsViewModel, List<RecordSyncResultInfo>, SyncResult>(syncResult);
                                    if (syncResultValue.EntrySyncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                                        throw new DeltaSyncException();

                                    // If the conflict was resolved by deleting the entry, it
                                    // leaves the header, and entry becomes null so no detail page
                                    // opens.
                                    if (syncResultValue.EntrySyncResultInfos[0].NewState == EditState.Deleted)
                                    {
                                        _MaterialHeader.MaterialEntries.RemoveAt(index);
                                        RefreshMappedEntryList();
                                        entry = null;
                                    }
                                    else
                                    {
                                        // A new id from the sync replaces the entry's id before
                                        // the entry is fetched again by that id.
                                        if (syncResultValue.EntrySyncResultInfos[0].NewId.HasValue)
                                            entry.Id = syncResultValue.EntrySyncResultInfos[0].NewId.Value;

                                        entry = await materialService.GetEntryAsync(entry, Section, SelectedDay.Date);
                                        _MaterialHeader.MaterialEntries[index] = entry;
                                    }
                                }
                                else
                                {
                                    throw ex;
                                }
                            }
                            finally
                            {
                                DeltaUserDialogs.HideLoading();
                            }
                        }

                        SelectedItem = entry;

                        if (SelectedItem != null)
                            await NavigationService.Navigate<MaterialDetailViewModel, MaterialDailyLogViewModel>(this);
                    }
                    catch (Exception ex)
                    {
                        // Any failure is sent to App Center, shown to the user, and then the day
                        // is refreshed so the list matches the stored data again.
                        Crashes.TrackError(ex, null, new ErrorAttachmentLog[] { });
                        await new ExceptionAlertHelper(DeltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(ex, GetType().ToString());
                        await RefreshDataRequestAsync(forceRefresh: false, skipSync:false);
                    }
                }
            }));

        public override async Task DoBaseActionCommandAsync()
        {
            await base.DoBaseActionCommandAsync();
            // With no selected item, the detail page opened next gets the daily log without an
            // entry.
            SelectedItem = null;
            await NavigationService.Navigate<MaterialDetailViewModel, MaterialDailyLogViewModel, BaseModel>(this);
            DailyLogFragmentViewModel.FABEnabled = true;
        }

        public override async Task<bool> DoDeleteEntry(int id)
        {
            // First() throws when no entry in the header has this id.
            var entry = MaterialHeader.MaterialEntries.Where(x => (x.Id == id)).First();
            if (!entry.IsAuthor)
            {
                try
                {
                    // A failure to show the toast is only logged; the delete is still refused with
                    // false.
                    DeltaUserDialogs.Toast(Properties.Resources.ResourceManager.GetString("dailyLog_CanNotDeleteOtherAuthorEntry"));

                }
                catch (Exception ex)
                {
                    _log.Error(ex, ex.Message);
                }
                return false;
            }


            // The entry is deleted through the service first, locally like the entries are written
            // (the next refresh syncs it); the in-memory lists are only updated after that succeeds.
            await materialService.DeleteEntryAsync(Section, entry.Header.Date, entry, RequiredDataSource.LocalFirst);

            // The entry is removed from the unfiltered list; raising MappedEntryList makes
            // bindings read the getter again, which re-applies any filter.
            _MappedEntryList.Remove(_MappedEntryList.Where(x => x.Id == entry.Id).First());
            await RaisePropertyChanged(nameof(MappedEntryList));
            MaterialHeader.MaterialEntries.Remove(MaterialHeader.MaterialEntries.Where(x => x.Id == entry.Id).First());
            return true;
        }

        public override string Description { get { if (MaterialHeader != null) { return MaterialHeader.Description; } else { return null; } } }

        /// <summary>
        /// The toolbar is rebuilt only when a fragment view model exists and this page is visible.
        /// An error from the base call is logged by both catch blocks and then rethrown.
        /// </summary>
        public override void RefreshToolBar()
        {
            try
            {

                if (DailyLogFragmentViewModel != null)
                    if (VisibleToUser)
                    {
                        try
                        {
                            base.RefreshToolBar();
                        }

                        catch (Exception ex)
                        {
                            _log.ErrorException($"{ this.GetType().ToString()} : 2 base Material RefreshToolBar - new ToolBarMenuItem(), {ex.Message}", ex);
                            throw ex;
                        }

                    }

            }

            catch (Exception ex)
            {
                _log.ErrorException($"{ this.GetType().ToString()} : 1 Material RefreshToolBar - new ToolBarMenuItem(), {ex.Message}", ex);
                throw ex;
            }
        }

        public override MvxObservableCollection<int> GetSelectedIdList()
        {
            // Reads through the filtered getter, so with a filter set only matching selected items
            // are returned.
            return new MvxObservableCollection<int>(MappedEntryList.Where(x => x.Selected).Select(x => x.Id));
        }
        protected override System.Collections.Generic.IEnumerable<JalvaTro.Data.Classes.IHaveSelected> SelectableEntries => MappedEntryList;

        public override MvxObservableCollection<int> GetIdList()
        {
            return new MvxObservableCollection<int>(MappedEntryList.Select(x => x.Id));
        }

        protected override void MultiselectModeChanged()
        {
            // Works on the unfiltered backing list, so items hidden by the filter also get the new
            // mode. Leaving multiselect clears all of their selections.
            if (_MappedEntryList != null)
                foreach (var item in _MappedEntryList)
                {
                    item.MultiselectMode = MultiselectMode;
                    if (!MultiselectMode)
                    {
                        item.Selected = false;
                    }
                }
        }

        protected override async Task<bool> SaveDescription(string description)
        {
            // When the day has no header yet, one is built for the current state date and this
            // section. Its id comes from SectionDateToId.ToInt of the section id and that date.
            if (MaterialHeader == null)
            {
                var MaterialHeader = new MaterialHeader();
                MaterialHeader.Date = JalvaTroState.Date;
                MaterialHeader.SectionId = Section.Id;
                MaterialHeader.Section = Section;
                MaterialHeader.Id = SectionDateToId.ToInt(MaterialHeader.SectionId, MaterialHeader.Date);
                // Assigned through this. because the local variable hides the property name.
                this.MaterialHeader = MaterialHeader;
            }


            MaterialHeader.Description = description;
            // The service saves the description before the toolbar icon is refreshed; the method
            // returns true whenever the save does not throw.
            await materialService.SaveHeaderDescriptionAsync(MaterialHeader);
            RefreshDescriptionToolBarIcon();
            return true;
        }

        protected override void ClearData()
        {
            base.ClearData();

            MaterialHeader = null;
            MappedEntryList = null;
        }

        protected override async Task DeleteLocalEntryDayData(Section section, DateTime date)
        {
            await materialService.DeleteLocalDayDataAsync(section, date);
        }

        public override async Task<bool> TestUpdateServerEntry(int id = 0)
        {
            if (id == 0)
            {
                // With id 0, the first entry's Contractor is changed and written to the server
                // with disableServerChangesToLocal set; the method returns false in every case.
                var entry = MaterialHeader.MaterialEntries.ToList()[0];
                entry.Contractor = "Server";

                await materialService.UpdateEntryAsync(Section, SelectedDay, entry, RequiredDataSource.Server, disableServerChangesToLocal: true);
            }
            return false;
        }
    }
}
