/*
 * Shows the records a sync reported as conflicts, as one flat, grouped list for the view. Prepare
 * stores the incoming RecordSyncResultInfo list. Initialize then builds the rows by looking up
 * each record in the offline service for its section type and mapping it to a view item. The back
 * command closes the view and returns the same list it received. Date headers, section headers and
 * entry items all go into one list of objects, so the view must tell rows apart by their runtime
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaTro.Core.Helpers.PlatformInterfaces;
using JalvaTro.Core.ViewModels.Sync;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using JalvaTro.Core.Services;
using System.Threading.Tasks;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.Services;

namespace JalvaTro.Core.ViewModels
{
    public class ConflictEntriesViewModel : BaseViewModel<List<RecordSyncResultInfo>, List<RecordSyncResultInfo>>
    {
        /// <summary>
        /// One offline lookup service per section type; FillConflictEntriesListAsync picks which
        /// one to call from each record's Section.Type.
        /// </summary>
        private ILabourOfflineService labourDataService;
        private IPlantOfflineService plantDataService;
        private IMaterialOfflineService materialDataService;
        private IWorkOfflineService workDataService;
        private IOtherOfflineService otherDataService;
        private JalvaTro.Core.Services.IDeltaUserDialogService dialogService;
        /// <summary>
        /// Set by Prepare and read by both Initialize and NavigateBack, so Prepare must run first;
        /// nothing here modifies it, and it goes back unchanged as the close result.
        /// </summary>
        private List<RecordSyncResultInfo> entryInfosList;
        public MvxObservableCollection<object> MappedEntriesList { get; set; }

        public ConflictEntriesViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, 
            JalvaTro.Core.Services.IDeltaUserDialogService dialogService, ILabourOfflineService offlineService, IPlantOfflineService plantDataService, 
            IMaterialOfflineService materialDataService, IWorkOfflineService workDataService, 
            IOtherOfflineService otherDataService) : base(
                      navigationService,
                      logProvider
                  )
        {
            BackCommand = new MvxAsyncCommand(NavigateBack);
            this.labourDataService = offlineService;
            this.plantDataService = plantDataService;
            this.materialDataService = materialDataService;
            this.workDataService = workDataService;
            this.otherDataService = otherDataService;
            this.dialogService = dialogService;
        }

        public override void Prepare(List<RecordSyncResultInfo> parameter)
        {
            entryInfosList = parameter;
        }

        public async override Task Initialize()
        {
            await base.Initialize();

            var list = await FillConflictEntriesListAsync();
            MappedEntriesList = new MvxObservableCollection<object>(list);
            // Needed because the property setter does not notify; without it a bound view keeps
            // showing the previous, initially null, collection.
            await base.RaisePropertyChanged(() => MappedEntriesList);
        }

        private async Task<List<object>> FillConflictEntriesListAsync()
        {
            // Mapper objects are created once per build and reused for every record of their type.
            LabourMappedEntryList labourMappedEntryList = new LabourMappedEntryList();
            PlantMappedEntryList plantMappedEntryList = new PlantMappedEntryList();
            MaterialMappedEntryList materialMappedEntryList = new MaterialMappedEntryList();
            WorkMappedEntryList workMappedEntryList = new WorkMappedEntryList();
            OtherMappedEntryList otherMappedEntryList = new OtherMappedEntryList();
            List<object> entriesList = new List<object>();

            // The outer level groups by date, newest first; each date row is followed by its
            // sections, and each section row by its entries. For example, records on two days give
            // the later date header with its section headers and items, then the earlier date
            // header with its groups.
            foreach (var date in entryInfosList.Select(x => x.Date).Distinct().OrderByDescending(o => o.Date))
            {
                entriesList.Add(new ConflictEntriesDateHeaderTitle { DateTitle = date.ToShortDateString() });
                // Sections within a date are ordered by Section.Order; this grouping and the entry
                // filter below both depend on how Section compares for equality.
                foreach (Section section in entryInfosList.Where(p => p.Date == date).Select(x => x.Section).Distinct().OrderBy(o => o.Order))
                {
                    entriesList.Add(new ConflictEntriesSectionHeaderTitle { SectionTitle = section.Name, SectionType = section.Type});

                    foreach (RecordSyncResultInfo info in entryInfosList.Where(p => p.Section == section && p.Date == date))
                    {
                        // Each lookup is awaited in turn, so records are fetched one after
                        // another; a section type not listed here adds no item, though its section
                        // header is still in the list.
                        switch (info.Section.Type)
                        {
                            case SectionType.Labour:
                                // The lookup is keyed by an entry built from the record Id alone.
                                LabourEntry labourEntry = await labourDataService.GetEntryAsync(new LabourEntry(info.Id));
                                entriesList.Add(labourMappedEntryList.Map(new LabourEntryViewItem(), labourEntry, info.Section, null));
                                break;

                            case SectionType.Plant:
                                PlantEntry plantEntry = await plantDataService.GetEntryAsync(new PlantEntry(info.Id));
                                entriesList.Add(plantMappedEntryList.Map(new PlantEntryViewItem(), plantEntry, info.Section, null));
                                break;

                            case SectionType.Material:
                                MaterialEntry materialEntry = await materialDataService.GetEntryAsync(new MaterialEntry(info.Id));
                                entriesList.Add(materialMappedEntryList.Map(new MaterialEntryViewItem(), materialEntry, info.Section, null));
                                break;

                            case SectionType.Work:
                                WorkEntry workEntry = await workDataService.GetEntryAsync(new WorkEntry(info.Id));
                                entriesList.Add(workMappedEntryList.Map(new WorkEntryViewItem(), workEntry, info.Section, null));
                                break;

                            case SectionType.Other:
                                OtherEntry otherEntry = await otherDataService.GetEntryAsync(new OtherEntry(info.Id));
                                entriesList.Add(otherMappedEntryList.Map(new OtherEntryViewItem(), otherEntry, info.Section, null));
                                break;
                        }
                    }
                }
            }

            return entriesList;
        }

        public IMvxAsyncCommand BackCommand { get; private set; }

        public string ViewTitle
        {
            // The title comes from the resource string keyed sync_ConflictEntriesTitle and is read
            // on each get.
            get { return GetResourceString("sync_ConflictEntriesTitle"); }
        }

        private async Task NavigateBack()
        {
            // Closes the view and hands the received list back unchanged as the result.
            await NavigationService.Close(this, entryInfosList);
        }
    }
}
