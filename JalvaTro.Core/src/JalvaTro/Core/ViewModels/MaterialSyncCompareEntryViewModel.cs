using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data.Classes;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;
using JalvaTro.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// The Material entry sync compare viewmodel class.
    /// </summary>
    public class MaterialSyncCompareEntryViewModel : BaseSyncCompareEntryViewModel
    {
        #region Global Variables

        // Services
        private IMaterialService dataService;
        private IMaterialOfflineService offlineService;

        // Parameters
        private RecordSyncResultInfo entryInfo;
        private MaterialEntry serverEntry;
        private MaterialEntry localEntry;

        #endregion

        #region Properties

        /// <summary>
        /// A mapped list view to display.
        /// </summary>
        public MaterialMappedEntryList MappedEntryList { get; set; }

        /// <summary>
        /// Gets the date title to be displayed.
        /// </summary>
        public string DateTitle
        {
            get
            {
                return entryInfo.Date.ToShortDateString();
            }
        }

        /// <summary>
        /// Gets the section title to be displayed.
        /// </summary>
        public string SectionTitle 
        { 
            get {
                return entryInfo.Section.Name;
            } 
        }

        /// <summary>
        /// Gets the section type to be used to conditionally display.
        /// </summary>
        public SectionType SectionType
        {
            get
            {
                return entryInfo.Section.Type;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize a new instance of the <see cref="MaterialSyncCompareEntryViewModel"/> class.
        /// </summary>
        public MaterialSyncCompareEntryViewModel(
            IMvxNavigationService navigationService,
            IMvxLogProvider logProvider,
            IDeltaUserDialogService dialogService,
            IMaterialService service,
            IMaterialOfflineService offlineService) 
            : base(navigationService, logProvider, dialogService)
        {
            this.dataService = service;
            this.offlineService = offlineService;
            this.ItemClickedCommand = new MvxAsyncCommand<MaterialEntryViewItem>(ItemClicked);
        }

        #endregion

        #region Commands

        public IMvxAsyncCommand<MaterialEntryViewItem> ItemClickedCommand { get; private set; }

        /// <summary>
        /// Carries out the process to display the selected viewmodel type.
        /// </summary>
        private async Task ItemClicked(MaterialEntryViewItem item)
        {
            try
            {
                dialogService.ShowLoading(null, MaskType.Black);

                // Server version is selected
                if(item.EditState == EditState.Unchanged)
                {
                    // Update the local version state to avoid being sent to the server next sync.
                    await offlineService.StoreEntryAsync(serverEntry, serverEntry.UpdatedAt);
                    // Storing the server copy with its own timestamp marks the entry as settled,
                    // so the next sync does not resend it.
                    entryInfo.NewState = EditState.Unchanged;
                }
                // They chose the Server version. Drop changes.
                else if (item.EditState == EditState.DeletedOnServer)
                {
                    // Delete local entry
                    await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);

                    // The placeholder server item from the deleted-on-server case carries the
                    // Deleted state, so choosing it removes only the local copy and needs no
                    // server call.
                    entryInfo.NewState = EditState.Deleted;
                }
                // Content was previously synced
                else if (localEntry.EditState == EditState.Deleted)
                {
                    // With no server entry, or only the deleted-on-server placeholder, there is
                    // nothing on the server to delete, so the deletion stays local.
                    if (serverEntry != null && serverEntry.EditState != EditState.DeletedOnServer)
                    {
                        // Delete local entry, saving deletion to be sent to the server
                        await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server);
                    }
                    else
                    {
                        // Delete local entry
                        await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
                    }

                    // Update the local version state to avoid being sent to the server next sync.
                    entryInfo.NewState = EditState.Deleted;
                }
                // They chose the Local version. Force to the server.
                else
                {
                    // If the server copy still exists, the local edit overwrites it; otherwise the
                    // entry has to be recreated on the server.
                    if (serverEntry != null && serverEntry.EditState != EditState.DeletedOnServer)
                    {
                        // Update local entry, saving change to be sent to the server
                        var updatedEntry = await dataService.UpdateEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server, false);

                        // The server may return a different id, so the caller gets it back through
                        // the result info to remap the entry.
                        entryInfo.NewId = updatedEntry.Id;
                        entryInfo.NewState = EditState.Changed;
                    }
                    // Local content is "Deleted on the Server"
                    else
                    {
                        // Re-create local content as new on the server.
                        var localId = localEntry.Id;

                        // Create the entry on the server
                        var newEntry = await dataService.CreateEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server);
                        // The local copy is deleted once the server has the entry, so the new
                        // server id is the only link the caller has to the recreated entry.
                        entryInfo.NewId = newEntry.Id;

                        // Delete local entry
                        localEntry.Id = localId;
                        await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
                        entryInfo.NewState = EditState.New;
                    }
                }

                // Clearing the error tells the caller the conflict is resolved before the modal
                // closes with the result info.
                entryInfo.ErrorType = SyncErrorType.None;

                dialogService.HideLoading();

                // Close the sync error modal
                await navigationService.Close(this, entryInfo);
            }
            catch (Exception)
            {
                dialogService.HideLoading();

                // Confirming drops the local changes in favour of the server copy; declining
                // leaves the modal open so the user can try again.
                if (await dialogService.ConfirmAlertAsync(
                    GetResourceString("sync_SyncConflictUnknownError"),
                    null,
                    GetResourceString("sync_DropChangesOption"),
                    GetResourceString("sync_SolveConflictsOption")))
                {
                    // Dropping changes- Use server and discard local changes
                    if (serverEntry != null && serverEntry.EditState != EditState.DeletedOnServer)
                    {
                        await offlineService.StoreEntryAsync(serverEntry, serverEntry.UpdatedAt);
                    }
                    else if (serverEntry != null && localEntry != null)
                    {
                        // Delete local entry
                        await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
                        entryInfo.NewState = EditState.Deleted;
                    }
                    // Storing the server copy does not set NewState, so the caller receives whatever
                    // state the result info already held.
                    entryInfo.ErrorType = SyncErrorType.None;

                    // Close the sync error modal
                    await navigationService.Close(this, entryInfo);
                }
            }
        }

        #endregion

        /// <summary>
        /// Receives the sync result information of the entry to compare.
        /// </summary>
        public override void Prepare(RecordSyncResultInfo parameter)
        {
            // Initialize and the property getters read this value, so Prepare has to run before
            // them.
            entryInfo = parameter;
        }

        /// <summary>
        /// Carries out the initialization process.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            // Initialize list
            var mappedEntryList = new MaterialMappedEntryList();

            // Server Response Information
            if (entryInfo.ErrorType == SyncErrorType.ServerEntryChanged)
            {
                // Retrieve the latest information from the server
                serverEntry = await dataService.GetEntryAsync(new MaterialEntry(entryInfo.Id), entryInfo.Section, entryInfo.Date, RequiredDataSource.Server);
                // The server item is added before the local one, so it is shown first in the
                // comparison.
                mappedEntryList.Add(mappedEntryList.Map(new MaterialEntryViewItem(), serverEntry, entryInfo.Section, null));
            }
            else if (entryInfo.ErrorType == SyncErrorType.ServerEntryDeleted)
            {
                // Force a fake entry
                serverEntry = new MaterialEntry()
                {
                    Id = 0,
                    EditState = EditState.DeletedOnServer,
                    Name = GetResourceString("sync_EntryIsDeletedOnServer")
                };
                // The deleted-on-server case has no server data, so a placeholder with id 0 and
                // the Deleted state stands in; choosing it in ItemClicked drops the local copy.
                mappedEntryList.Add(mappedEntryList.Map(new MaterialEntryViewItem(), serverEntry, entryInfo.Section, null));
            }

            // Local Response Information
            localEntry = await dataService.GetEntryAsync(new MaterialEntry(entryInfo.Id), entryInfo.Section, entryInfo.Date, RequiredDataSource.Local);
            // The local item is always added last, whatever the error type.
            mappedEntryList.Add(mappedEntryList.Map(new MaterialEntryViewItem(), localEntry, entryInfo.Section, null));

            this.MappedEntryList = mappedEntryList;
            // The list is built in full and then swapped in, so the view refreshes once with both
            // items.
            await this.RaisePropertyChanged(nameof(MappedEntryList));
        }
    }
}
