/*
 * Turns work entries into list items and lets the user settle a sync conflict between the server
 * copy and the local copy of one work entry. Map copies a WorkEntry into a WorkEntryViewItem and
 * chooses its two text lines from the section's editable text fields. The conflict view model
 * needs Prepare, then Initialize, then ItemClicked, in that order. Initialize loads the server
 * copy (or a "deleted on server" placeholder) and then the local copy into MappedEntryList.
 * ItemClicked writes the chosen version through the services, records NewState/NewId in the shared
 * RecordSyncResultInfo and closes the page with it as the result.
 */
using System;
using System.Collections.Generic;
using JalvaTro.Data;
using System.Threading.Tasks;
using JalvaTro.Core.Services;
using JalvaTro.Data.Models;
using Acr.UserDialogs;
using System.Data.Common;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Navigation;
using MvvmCross.Logging;
using MvvmCross.Commands;
using JalvaTro.Core.Services;
using Plugin.Permissions.Abstractions;
using MvvmCross.Plugin.Json;
using Newtonsoft.Json;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data.Classes;
using JalvaTro.Data.Models.Sync;
using MvvmCross.ViewModels;



namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// One work entry as shown in a list; Map fills TextField1/TextField2.
    /// </summary>
    public class WorkEntryViewItem : EntryViewItemWithAttachments<WorkEntryViewItem, WorkEntry>
    {
        public string TextField1 { get; set; }
        public string TextField2 { get; set; }
        public string Quantity { get; set; }
        public string Unit { get; set; }
        public string CostEstimate { get; set; }
        /// <summary>
        /// Joins the two text lines, e.g. "Dig trench" and "Acme" give "Dig trench;Acme".
        /// </summary>
        public override string ToString()
        {
            return TextField1 + ";" + TextField2;
        }

        /// <summary>
        /// False when CostEstimate is empty. Otherwise it is true unless the owner section's
        /// "CostEstimateItemName" field is read-only. This needs OwnerViewModel set and that field
        /// present in the section.
        /// </summary>
        public bool CostEstimeteItemVisibility
        {
            get
            {
                if (!string.IsNullOrEmpty(CostEstimate))
                {
                    var costEstimateItemNameField = OwnerViewModel.Section.Fields.Find(r => r.Name == "CostEstimateItemName");
                    return costEstimateItemNameField.Mode == SectionFieldMode.ReadOnly ? false : true;
                }
                return false;
            }
        }

        public WorkDailyLogViewModel OwnerViewModel { get; set; }   

        /// <summary>
        /// Passes the click to the main view model's command, which must be a WorkDailyLogViewModel
        /// or null because of the cast.
        /// </summary>
        public void ItemEntryClick()
        {
            if (MainViewModel != null && ((WorkDailyLogViewModel)MainViewModel).ItemClickedCommand != null )
                ((WorkDailyLogViewModel)MainViewModel).ItemClickedCommand.Execute(this);
        }

        public void ItemEntryLongClick()
        {
            if (MainViewModel != null && ((WorkDailyLogViewModel)MainViewModel).ItemLongClickedCommand != null)
                ((WorkDailyLogViewModel)MainViewModel).ItemLongClickedCommand.Execute(this);
        }
    }

    public class WorkMappedEntryList
        : AttachmentsMappedEntryList<WorkEntryViewItem, WorkEntry>
    {
        public WorkMappedEntryList()
            : base()
        {
        }

        public WorkMappedEntryList(IEnumerable<WorkEntryViewItem> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Copies state, id, timestamp and attachments. TextField1 is first set to Description, and
        /// the loop below may then overwrite it.
        /// </summary>
        public override WorkEntryViewItem Map(WorkEntryViewItem targetEntry, WorkEntry sourceEntry, Section section, DailyLogBaseViewModel mainViewModel = null)
        {
            base.Map(targetEntry, sourceEntry, section, mainViewModel);
            targetEntry.MainViewModel = mainViewModel;
            targetEntry.ViewItemList = this;
            targetEntry.EditState = sourceEntry.EditState;
            targetEntry.Id = sourceEntry.Id;
            targetEntry.UpdatedAt = sourceEntry.UpdatedAt;
            targetEntry.Attachments = sourceEntry.Attachments;
            targetEntry.TextField1 = sourceEntry.Description;
            targetEntry.Unit = sourceEntry.Unit;
            targetEntry.Quantity = sourceEntry.Quantity.ToString();
            targetEntry.CostEstimate = sourceEntry.CostEstimateItemName;
            // Counts only editable text fields, so read-only ones never take a display slot.
            // Example: editable Description, Notes, Contractor give counter 1 (TextField1 =
            // Description), 2 (TextField2 = "" since Notes has no mapping) and 3 (ignored).
            int counter = 0;
            foreach (var item in section.Fields)
            {
                string label = "";
                if (item.SectionType == SectionFieldType.Text && item.Mode != SectionFieldMode.ReadOnly)
                {
                    counter++;
                    if (item.Name == "Description")
                    {
                        label = sourceEntry.Description;
                    }
                    else if (item.Name == "Contractor")
                    {
                        label = sourceEntry.Contractor;
                    }
                    if (counter == 1)
                        targetEntry.TextField1 = label;
                    else if (counter == 2)
                        targetEntry.TextField2 = label;
                }                
            }

            return targetEntry;
        }
    }

    /// <summary>
    /// Shows the server and local versions of one conflicting work entry and stores the one the
    /// user taps.
    /// </summary>
    public class WorkSyncCompareEntryViewModel :
            BaseSyncCompareEntryViewModel
    {
        private IWorkService dataService;
        private IWorkOfflineService offlineService;
        private RecordSyncResultInfo entryInfo;
        public WorkMappedEntryList MappedEntryList { get; set; }
        private WorkEntry serverEntry;
        private WorkEntry localEntry;

        /// <summary>
        /// Formatted with the current culture's short date pattern.
        /// </summary>
        public string DateTitle
        {
            get
            {
                return entryInfo.Date.ToShortDateString();
            }
        }

        public string SectionTitle
        {
            get
            {
                return entryInfo.Section.Name;
            }
        }

        public SectionType SectionType
        {
            get
            {
                return entryInfo.Section.Type;
            }
        }

        public WorkSyncCompareEntryViewModel(IMvxNavigationService navigationService,
            IMvxLogProvider logProvider,
            IDeltaUserDialogService dialogService,
            IWorkService service,
            IWorkOfflineService offlineService) :
            base(navigationService, logProvider, dialogService)
        {
            this.dataService = service;
            this.offlineService = offlineService;
            ItemClickedCommand = new MvxAsyncCommand<WorkEntryViewItem>(ItemClicked);
        }

        /// <summary>
        /// Must run before Initialize and before any title property is read, since they all
        /// dereference entryInfo.
        /// </summary>
        public override void Prepare(RecordSyncResultInfo parameter)
        {
            this.entryInfo = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            var mappedEntryList = new WorkMappedEntryList();
            // A server version is shown only for these two error types. For any other type
            // serverEntry stays null and the list holds only the local item.
            if (entryInfo.ErrorType == SyncErrorType.ServerEntryChanged)
            {
                serverEntry = await dataService.GetEntryAsync(new WorkEntry(entryInfo.Id), entryInfo.Section, entryInfo.Date, RequiredDataSource.Server);
                mappedEntryList.Add(mappedEntryList.Map(new WorkEntryViewItem(), serverEntry, entryInfo.Section, null));
            }
            else if (entryInfo.ErrorType == SyncErrorType.ServerEntryDeleted)
            {
                // Id 0 and EditState Deleted mark this placeholder. Map copies EditState to the
                // item, and ItemClicked uses that to recognise a tap on the placeholder.
                this.serverEntry = new WorkEntry() { Id = 0, EditState = EditState.Deleted, Description = GetResourceString("sync_EntryIsDeletedOnServer") };
                mappedEntryList.Add(mappedEntryList.Map(new WorkEntryViewItem(), serverEntry, entryInfo.Section, null));
            }
            // The local copy is always added last, so the order is server first, then local.
            localEntry = await dataService.GetEntryAsync(new WorkEntry(entryInfo.Id), entryInfo.Section, entryInfo.Date, RequiredDataSource.Local);
            mappedEntryList.Add(mappedEntryList.Map(new WorkEntryViewItem(), localEntry, entryInfo.Section, null));
            this.MappedEntryList = mappedEntryList;
   
            // MappedEntryList is replaced after binding, so the view must be told to reload it.
            await RaisePropertyChanged(nameof(MappedEntryList));
        }

        public IMvxAsyncCommand<WorkEntryViewItem> ItemClickedCommand { get; private set; }
        /// <summary>
        /// Chooses which version wins from the tapped item's EditState and the local entry's state.
        /// Each branch sets NewState, and the server-writing branches also set NewId.
        /// </summary>
        private async Task ItemClicked(WorkEntryViewItem item)
        {
            try
            {
                dialogService.ShowLoading(null, MaskType.None);
                // An Unchanged item overwrites the offline store with the server entry and its
                // server timestamp.
                if (item.EditState == EditState.Unchanged)
                {
                    await offlineService.StoreEntryAsync(serverEntry, serverEntry.UpdatedAt);
                    entryInfo.NewState = EditState.Unchanged;
                }
                else if (item.EditState == EditState.Deleted)
                {
                    await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
                    entryInfo.NewState = EditState.New;
                }
                else if (localEntry.EditState == EditState.New)
                {
                    if (serverEntry != null)
                        await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server);
                    else
                        await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
                    entryInfo.NewState = EditState.New;
                }
                else
                {
                    // The local version wins. If a live server record exists, it is updated in
                    // place and NewId takes the id returned by the server.
                    if (serverEntry != null && serverEntry.EditState != EditState.Deleted)
                    {
                        var newEntry = await dataService.UpdateEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server, false);
                        entryInfo.NewId = newEntry.Id;
                        entryInfo.NewState = EditState.Changed;
                    }
                    else
                    {
                        // With no live server record, the entry is created on the server. The
                        // local id is restored first, so the local delete removes the original
                        // local record even if the create call changed localEntry.Id.
                        var localId = localEntry.Id;
                        var newRecord = await dataService.CreateEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server, false);
                        entryInfo.NewId = newRecord.Id;
                        localEntry.Id = localId;
                        await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
                        entryInfo.NewState = EditState.New;
                    }
                }
                // Clearing ErrorType marks the conflict as resolved for the caller, which receives
                // entryInfo as the close result.
                entryInfo.ErrorType = SyncErrorType.None;
                dialogService.HideLoading();
                await navigationService.Close(this, entryInfo);
            }
            catch (Exception)
            {
                dialogService.HideLoading();
                if (await dialogService.ConfirmAlertAsync(GetResourceString("sync_SyncConflictUnknownError"), null, GetResourceString("sync_DropChangesOption"), GetResourceString("sync_SolveConflictsOption")))
                {
                    // Dropping changes restores a live server copy offline; otherwise it deletes
                    // the local copy and reports Deleted.
                    if (serverEntry != null && serverEntry.EditState != EditState.Deleted)
                        await offlineService.StoreEntryAsync(serverEntry, serverEntry.UpdatedAt);
                    else
                    {
                        await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
                        entryInfo.NewState = EditState.Deleted;
                    }
                    entryInfo.ErrorType = SyncErrorType.None;
                    await navigationService.Close(this, entryInfo);
                }
            }
        }
    }
}
