/*
 * Shows one section's plant entries for the selected day and keeps a filterable, selectable list
 * of view items built from the loaded header. RefreshDataAsync loads the header server-first
 * through the plant service, stores it in PlantHeader and rebuilds MappedEntryList from its
 * entries; the sync, delete, description and clear overrides then keep the header, the mapped list
 * and the service in step. Clicking an item syncs any locally edited entry and resolves conflicts
 * before it opens the detail view, which receives this view model. Section and SelectedDay come
 * from the base class and are read on every service call, so they must be set, via Prepare, before
 * data is loaded.
 */
using Acr.UserDialogs;
using GalroVan.Core.ViewModels;
using JalvaTro.Core.Classes;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;
using JalvaTro.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Services.SyncServiceImplementations;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.Services.SyncServiceImplementations;
using MvvmCross.ViewModels;
using GalroVan.Data;

using Plugin.Settings.Abstractions;
using GalroVan.Data.Classes;
using Microsoft.AppCenter.Crashes;
using JalvaTro.Core.Properties;
using GalroVan.Core.Helpers;
using JalvaTro.Core.ApiService;

namespace JalvaTro.Core.ViewModels
{
    public class PlantDailyLogViewModel : DailyLogBaseViewModelWithDescription
    {
        /// <summary>
        /// Loaded header for the current day. It is null when the day has no data on the server or
        /// after ClearData, and every member that reads it checks for null first.
        /// </summary>
        private PlantHeader _PlantHeader;

        //Required Services
        private readonly IPlantService plantService;

        private IMvxAsyncCommand<PlantEntryViewItem> _itemClick;

        public PlantDailyLogViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, IDeltaUserDialogService deltaUserDialogService,
            JalvaTroState jalvaTroState, IPlantService plantService, ISettings settings)
            : base(navigationService, logProvider, deltaUserDialogService, jalvaTroState, settings)
        {
            // The plant service handles all loading, syncing, saving and deleting of headers and
            // entries.
            this.plantService = plantService;

            _log.Warn(nameof(PlantDailyLogViewModel) + ".Constructor");

            IconName = "ic_sc_people";
            // Also keeps the settings instance in the inherited settings field.
            this.settings = settings;
        }

        public override void Prepare(Section section)
        {
            base.Prepare(section);

            // Starts with an empty list rather than null, so bindings have something to show
            // before the first refresh finishes.
            MappedEntryList = new PlantMappedEntryList();
        }

        public override void ViewAppearing()
        { 
            // Turns the list back on, because a non-multiselect item click disables it before
            // navigating to the detail view.
            ListViewEnabled = true;
            
            base.ViewAppearing();
        }

        public bool HasEntries
        {
            get
            {
                // False when the header or its entry list is null, and when the list is empty.
                return _PlantHeader != null &&
                    _PlantHeader.PlantEntries != null &&
                    _PlantHeader.PlantEntries.Count > 0;
            }
        }

        public PlantHeader PlantHeader
        {
            get
            {
                return _PlantHeader;
            }
            set
            {
                SetProperty(ref _PlantHeader, value);
            }
        }

        private PlantMappedEntryList _MappedEntryList;
        public PlantMappedEntryList MappedEntryList
        {
            get
            {
                // With no filter, or no list yet, the stored list itself is returned, so changes
                // made through it persist.
                if (string.IsNullOrEmpty(_FilterQuery) || _MappedEntryList == null)
                {
                    return _MappedEntryList;
                }
                else
                {
                    // While a filter is set, a new case-insensitive filtered copy is returned on
                    // each get, so edits to it do not reach the stored list; GetSelectedIdList
                    // works on that copy too.
                    return new PlantMappedEntryList(_MappedEntryList.Where(i => (i.ToString() ?? "").ToUpper().Contains(_FilterQuery.ToUpper())));
                }
            }
            set
            {
                SetProperty(ref _MappedEntryList, value);
            }
        }

        public PlantMappedEntryList RefreshMappedEntryList()
        {
            // This local variable hides the field of the same name. When PlantHeader is null, a
            // new empty list is returned but the MappedEntryList property is left unchanged.
            var _MappedEntryList = new PlantMappedEntryList();
            if (PlantHeader != null)
            {
                // Builds one view item per header entry and passes this view model to the list.
                _MappedEntryList.FillMappedEntryList(PlantHeader.PlantEntries, Section,  this);
                // Setting the property raises a change notification so the view rebinds to the new
                // list.
                MappedEntryList = _MappedEntryList;
            }
            return _MappedEntryList;
        }

        private async Task<PlantHeader> GetPlantDayData(DateTime date, Section section)
        {
            try
            {
                // ServerFirst asks for server data before the local copy.
                var data = await plantService.GetHeaderAsync(section, date, RequiredDataSource.ServerFirst);

                return data;
            }
            catch (NotFoundException)
            {
                // A missing header is not an error here. A null result makes RefreshDataAsync
                // clear the list, so the day shows as empty.
                return null;
            }
        }

        protected override async Task<bool> IsLocalHeaderChangedAsync(Section section, DateTime date)
        {
            return await plantService.IsLocalHeaderChanged(section, date);
        }
        protected override async Task<List<RecordSyncResultInfo>> SyncLocalHeaderIfConnectedAsync(Section section, DateTime? date)
        {
            // The section and date arguments are not used; the call reads the view model's Section
            // and SelectedDay instead. The same holds for the two overrides that follow.
            return await plantService.SyncLocalHeaderIfConnected(Section, SelectedDay.Date);
        }

        protected override async Task<List<int>> GetLocalChangedEntriesId(Section section = null, DateTime? date = default(DateTime?))
        {
            return await plantService.GetLocalChangedEntriesId(Section, SelectedDay.Date);
        }

        protected override async Task<List<RecordSyncResultInfo>> SyncLocalEntriesIfConnected(Section section, DateTime? date,
            Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            // Passes a null entry id and routes sync progress messages to
            // ShowDailyLogSyncServiceActionMessage, not to the callback argument.
            return await plantService.SyncLocalEntriesIfConnected(Section, SelectedDay.Date, null, ShowDailyLogSyncServiceActionMessage);
        }

        public override async Task<bool> RefreshDataAsync(bool refreshSourceData = true)
        {
            // Captures the date before awaiting the load, so the result can be matched against the
            // day that is still selected afterwards.
            var RequestDate = SelectedDay.Date;

            _log.Warn("Plant." + "RefreshData." + "RequestedDate: " + RequestDate);

            PlantHeader r = null;

            if (refreshSourceData)
            {
                // When refreshSourceData is false, r stays null, so the code below clears the
                // header and the list instead of reloading them.
                r = await GetPlantDayData(RequestDate, Section);
            }

            //if selected date already changed exit method.
            if (RequestDate == SelectedDay.Date)
            {
                // Example: a load for day 5 is running and the user switches to day 6. When the
                // load for day 5 returns, the dates differ, nothing is assigned and false is
                // returned.
                PlantHeader = r;

                if (r != null)
                {
                    RefreshMappedEntryList();
                }
                else 
                    MappedEntryList = null;
                // Records which day the shown data belongs to.
                _haveDataFor = RequestDate;

                RefreshDescriptionToolBarIcon();
                return true;
            }
            else
                return false;
            
        }

        public IMvxAsyncCommand<PlantEntryViewItem> ItemClickedCommand
        {
            get
            {
                // The command is created on the first get and reused afterwards.
                return _itemClick = _itemClick ?? new MvxAsyncCommand<PlantEntryViewItem>(async x =>
                 {
                     if (MultiselectMode)
                     {
                         // In multiselect mode a tap only toggles selection and never navigates.
                         x.Selected = !x.Selected;
                     }
                     else
                     {
                         // Stops further taps while a sync or navigation is in progress.
                         // ViewAppearing turns the list back on.
                         ListViewEnabled = false;
                         try
                         {
                             // The entry is looked up by id, and its index is kept so the synced
                             // or reloaded entry can replace it in the same position.
                             var entry = _PlantHeader.PlantEntries.Where(i=> i.Id == x.Id).FirstOrDefault();
                             var index = _PlantHeader.PlantEntries.IndexOf(entry);

                             // Only entries with local edits are synced before opening. Unchanged
                             // entries go straight to the detail view.
                             if (entry.EditState != EditState.Unchanged)
                             {
                                 try
                                 {
                                     DeltaUserDialogs.ShowLoading(GetResourceString(/*d3422780-5ea8-41c4-a9d1-b64ecbd5bb13*/""));
                                     entry = await plantService.SyncLocalEntry(entry.Id, Section, SelectedDay.Date);

                                     // Replaces the local copy with the entry returned by the
                                     // sync, then rebuilds the view items from the header.
                                     _PlantHeader.PlantEntries[index] = entry;

                                     RefreshMappedEntryList();
                                 }
                                 catch (NotConnectedException)
                                 {
                                 }
                                 catch (Exception e)
                                 {
                                     if (e is ISyncException)
                                     {
                                         // A sync conflict syncs just this entry, identified by
                                         // its id, so the conflict screen gets the results for
                                         // that one record.
                                         List<RecordSyncResultInfo> syncResultInfoList = await plantService.SyncLocalEntriesIfConnected(Section, SelectedDay.Date, entry.Id,
                                             ShowDailyLogSyncServiceActionMessage);
                                         // Hides the loading dialog before the conflict screen is
                                         // shown. The finally block hides it again.
                                         DeltaUserDialogs.HideLoading();

                                         var r = await NavigationService.Navigate<SyncEntriesConflictsViewModel, List<RecordSyncResultInfo>, SyncResult>(syncResultInfoList);

                                         // If any result still has an error, the exception goes to
                                         // the outer catch below, which reports it, shows an alert
                                         // and refreshes the data.
                                         if (r.EntrySyncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count() > 0)
                                             throw new DeltaSyncException();

                                         else
                                         {
                                             // Only the first result is checked. If the conflict
                                             // resolution deleted the entry, it is removed and
                                             // entry is set to null, so the detail view is not
                                             // opened.
                                             if (r.EntrySyncResultInfos[0].NewState == EditState.Deleted)
                                             {
                                                 _PlantHeader.PlantEntries.RemoveAt(index);
                                                 RefreshMappedEntryList();

                                                 entry = null;
                                             }
                                             else
                                             {
                                                 // A new id from the server is applied before the
                                                 // entry is fetched again, so the reload looks up the
                                                 // record that now exists on the server.
                                                 if (r.EntrySyncResultInfos[0].NewId.HasValue)
                                                     entry.Id = r.EntrySyncResultInfos[0].NewId.Value;

                                                 entry = await plantService.GetEntryAsync(entry, Section, SelectedDay.Date, RequiredDataSource.ServerFirst);

                                                 _PlantHeader.PlantEntries[index] = entry;
                                             }
                                         }
                                     }
                                     else
                                         throw;
                                 }
                                 finally
                                 {
                                     DeltaUserDialogs.HideLoading();
                                 }
                             }

                             // The detail view reads SelectedItem from this view model, which is
                             // passed as its parameter.
                             SelectedItem = entry;
                             if (SelectedItem != null)
                             {
                                 await NavigationService.Navigate<PlantDetailViewModel, PlantDailyLogViewModel>(this);
                             }
                         }
                         catch (Exception e)
                         {
                             Crashes.TrackError(e);

                             await new ExceptionAlertHelper(DeltaUserDialogService, SendCrashLogLevel.BaseException)
                                .ShowAlertAsync(e);

                             // Passes false so the header is not fetched again, which leaves the
                             // shown data cleared.
                             await RefreshDataRequestAsync(false);
                         }
                     }
                 });
            }
        }

        public override async Task DoBaseActionCommandAsync()
        {
            await base.DoBaseActionCommandAsync();

            // Setting SelectedItem to null before navigating makes the detail view create a new
            // entry.
            SelectedItem = null;
            await NavigationService.Navigate<PlantDetailViewModel, PlantDailyLogViewModel, BaseModel>(this);
            // Enables the floating action button again once the detail view returns.
            DailyLogFragmentViewModel.FABEnabled = true;
        }
        
        public override async Task<bool> DoDeleteEntry(int id)
        {
            // First() throws if no entry has this id.
            var entry = PlantHeader.PlantEntries.Where(x => x.Id == id).First();

            // Only the entry's author may delete it. Other users get a toast and false is
            // returned. A failure to show the toast is logged and not rethrown.
            if (!entry.IsAuthor)
            {
                try
                {
                    DeltaUserDialogs.Toast(Resources.dailyLog_CanNotDeleteOtherAuthorEntry);
                }
                catch (Exception e1)
                {
                    _log.Error(e1, e1.Message);
                }
                return false;
            }

            // Deletes the entry through the service, using the date on the entry's own header.
            await plantService.DeleteEntryAsync(Section, entry.Header.Date, entry);

            // Removes the item from the stored field rather than from the filtered copy, and then
            // raises the change notification, because the field is changed without going through
            // the setter.
            _MappedEntryList.Remove(_MappedEntryList.Where(x => x.Id == entry.Id).First());
            await RaisePropertyChanged(nameof(MappedEntryList));
            PlantHeader.PlantEntries.Remove(PlantHeader.PlantEntries.Where(x => x.Id == entry.Id).First());
            return true;
        }

        //Override Methods

        public override string Description
        {
            get
            {
                if (PlantHeader != null)
                {
                    return PlantHeader.Description;
                }
                else
                    return null;
            }
        }

        public override void RefreshToolBar()
        {
            try
            {
                // The base toolbar refresh runs only when a fragment view model is attached and
                // the page is visible to the user.
                if (DailyLogFragmentViewModel != null)
                {
                    if (VisibleToUser)
                    {
                        try
                        {
                            base.RefreshToolBar();
                        }
                        catch (Exception e1)
                        {
                            // Each level logs its own message before rethrowing, so a base failure
                            // is logged twice.
                            _log.ErrorException(string.Format(@"{0} : 2 base Plant RefreshToolBar - new ToolBarMenuItem(), {1}", GetType(), e1.Message), e1);
                            throw e1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.ErrorException(string.Format(@"{0} : 1 Plant RefreshToolBar - new ToolBarMenuItem(), {1}", GetType(), e.Message), e);
                throw e;
            }
        }

        public override MvxObservableCollection<int> GetSelectedIdList()
        {
            // Goes through the MappedEntryList getter, so while a filter is set only the visible
            // selected items count.
            return new MvxObservableCollection<int> (MappedEntryList.Where(x => x.Selected == true).Select(x => x.Id));
        }

        protected override System.Collections.Generic.IEnumerable<JalvaTro.Data.Classes.IHaveSelected> SelectableEntries => MappedEntryList;

        public override MvxObservableCollection<int> GetIdList()
        {
            return new MvxObservableCollection<int>(MappedEntryList.Select(x => x.Id));
        }

        protected override void MultiselectModeChanged()
        {
            // Uses the stored field, so items hidden by the filter are updated too. Leaving
            // multiselect mode clears every selection.
            if (_MappedEntryList != null)
            {
                foreach (var m in _MappedEntryList)
                {
                    m.MultiselectMode = MultiselectMode;
                    if (MultiselectMode == false)
                    {
                        m.Selected = false;
                    }
                }
            }
        }

        protected override async Task<bool> SaveDescription(string description)
        {
            // A description can be saved for a day with no entries. A header is then built
            // locally, dated from JalvaTroState.Date, with its id derived from the section and
            // that date.
            if (PlantHeader == null)
            {
                var ph = new PlantHeader();
                ph.Date = JalvaTroState.Date;
                ph.SectionId = Section.Id;
                ph.Section = Section;
                ph.Id = SectionDateToId.ToInt(ph.SectionId, ph.Date);
                PlantHeader = ph;
            }
            PlantHeader.Description = description;
            await plantService.SaveHeaderDescriptionAsync(PlantHeader);
            // Updates the toolbar icon so it shows that the day now has a description.
            RefreshDescriptionToolBarIcon();

            return true;
        }

        protected override void ClearData()
        {
            // Base data is cleared first, then the header and the list are set to null through
            // their properties so the view is notified.
            base.ClearData();
            this.PlantHeader = null;
            MappedEntryList = null;
        }

        protected override async Task DeleteLocalEntryDayData(Section section, DateTime date)
        {
            await plantService.DeleteLocalDayDataAsync(section, date);
        }

        public override async Task<bool> TestUpdateServerEntry(int id = 0)
        {
            if (id == 0)
            {
                // With id 0 this changes the first entry's Contractor to "Server" and sends the
                // update. It returns false in every case.
                var e = PlantHeader.PlantEntries[0];
                e.Contractor = "Server";
                await plantService.UpdateEntryAsync(Section, SelectedDay, e);
            }
            return false;
        }
    }
}
