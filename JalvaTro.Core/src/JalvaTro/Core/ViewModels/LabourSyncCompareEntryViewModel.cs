/*
 * Resolves a sync conflict for a single labour entry by showing its server and local versions and
 * applying whichever one the user picks. Prepare must run before Initialize, because Initialize
 * reads the received RecordSyncResultInfo to load both versions into MappedEntryList. ItemClicked
 * then relies on the serverEntry and localEntry fields that Initialize set. It writes the outcome
 * through the labour services, records the result (NewState, NewId, ErrorType) on that same info
 * object, and returns it when the view closes.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Data.Classes;
using JalvaTro.Core.Properties;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace JalvaTro.Core.ViewModels
{
    public class LabourSyncCompareEntryViewModel : BaseSyncCompareEntryViewModel
    {
        private ILabourService dataService;
        private ILabourOfflineService offlineService;

        /// <summary>
        /// Holds the conflict record received in Prepare; ItemClicked updates it and passes it back
        /// as the close result.
        /// </summary>
        private RecordSyncResultInfo entryInfo;

        /// <summary>
        /// Stays null when ErrorType is neither ServerEntryChanged nor ServerEntryDeleted, which is
        /// why ItemClicked checks it for null before using it.
        /// </summary>
        private LabourEntry serverEntry;
        private LabourEntry localEntry;

        public LabourMappedEntryList MappedEntryList { get; set; }

        public string DateTitle => entryInfo.Date.ToShortDateString();
        public string SectionTitle => entryInfo.Section.Name;
        public SectionType SectionType => entryInfo.Section.Type;

        public LabourSyncCompareEntryViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider,
            JalvaTro.Core.Services.IDeltaUserDialogService dialogService, ILabourService service, ILabourOfflineService offlineService) : base(navigationService, logProvider, dialogService)
        {
            dataService = service;
            this.offlineService = offlineService;

            ItemClickedCommand = new MvxAsyncCommand<LabourEntryViewItem>(ItemClicked);
        }

        public override void Prepare(RecordSyncResultInfo parameter)
        {
            entryInfo = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            LabourMappedEntryList mappedEntryList = new LabourMappedEntryList();

            // The server version is added before the local one, so it comes first in the list.
            if(entryInfo.ErrorType == SyncErrorType.ServerEntryChanged)
            {
                serverEntry = await dataService.GetEntryAsync(new LabourEntry(entryInfo.Id), entryInfo.Section, entryInfo.Date, RequiredDataSource.Server);
                mappedEntryList.Add(mappedEntryList.Map(new LabourEntryViewItem(), serverEntry, entryInfo.Section, null));
            } else if (entryInfo.ErrorType == SyncErrorType.ServerEntryDeleted) {
                // A server-side deletion has no entry to fetch, so a placeholder is built with Id
                // 0, the DeletedOnServer state and a localized name, giving the list a row that
                // stands for the deletion.
                serverEntry = new LabourEntry { Id = 0, EditState = EditState.DeletedOnServer, Name = GetResourceString("sync_EntryIsDeletedOnServer") };
                mappedEntryList.Add(mappedEntryList.Map(new LabourEntryViewItem(), serverEntry, entryInfo.Section, null));
            }

            // The local version is loaded in every case and added last.
            localEntry = await dataService.GetEntryAsync(new LabourEntry(entryInfo.Id), entryInfo.Section, entryInfo.Date, RequiredDataSource.Local);
            mappedEntryList.Add(mappedEntryList.Map(new LabourEntryViewItem(), localEntry, entryInfo.Section, null));

            MappedEntryList = mappedEntryList;
            // MappedEntryList is a plain auto-property, so the change is raised explicitly for the
            // view to pick up the new list.
            await RaisePropertyChanged(nameof(MappedEntryList));
        }

        public IMvxAsyncCommand<LabourEntryViewItem> ItemClickedCommand { get; private set; }
        /// <summary>
        /// Picks a branch by the clicked item's EditState first, then by localEntry's state.
        /// Unchanged stores the server copy offline. DeletedOnServer deletes the local copy. A
        /// locally deleted entry pushes the deletion to the server, or deletes only locally when no
        /// live server entry exists. Any other case updates the server entry, or creates it when
        /// none exists.
        /// </summary>
        private async Task ItemClicked(LabourEntryViewItem item)
        {
            try
            {
                dialogService.ShowLoading(null, MaskType.Black);

                if(item.EditState == EditState.Unchanged)
                {
                    // The server copy is stored with its own UpdatedAt as the timestamp.
                    await offlineService.StoreEntryAsync(serverEntry, serverEntry.UpdatedAt);
                    entryInfo.NewState = EditState.Unchanged;
                }
                else if(item.EditState == EditState.DeletedOnServer)
                {
                    await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
                    entryInfo.NewState = EditState.Deleted;
                }
                else if(localEntry.EditState == EditState.Deleted)
                {
                    // The deletion is sent to the server only when a server entry exists and is
                    // not itself marked as deleted there; otherwise there is nothing remote to
                    // delete.
                    if(serverEntry != null && serverEntry.EditState != EditState.DeletedOnServer)
                    {
                        await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server);
                    }
                    else
                    {
                        await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
                    }
                    entryInfo.NewState = EditState.Deleted;
                }
                else
                {
                    if(serverEntry != null && serverEntry.EditState != EditState.DeletedOnServer)
                    {
                        var r = await dataService.UpdateEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server);
                        // The Id comes from the object the server returned, so callers receive the
                        // server's view of the record.
                        entryInfo.NewId = r.Id;
                        entryInfo.NewState = EditState.Changed;
                    }
                    else
                    {
                        // The local copy is removed once the server has created the entry; the
                        // server assigns a new Id, reported through NewId, so the old local record
                        // must not remain. A failed create keeps it.
                        var localId = localEntry.Id;
                        var r = await dataService.CreateEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server);
                        entryInfo.NewId = r.Id;
                        // Id is reset to the value saved before the create, so the local delete
                        // below targets the original local record.
                        localEntry.Id = localId;
                        await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);

                        entryInfo.NewState = EditState.New;
                    }
                }

                // Clearing ErrorType marks the conflict as resolved for whoever receives the close
                // result.
                entryInfo.ErrorType = SyncErrorType.None;
                dialogService.HideLoading();
                await navigationService.Close(this, entryInfo);
            }
            catch(Exception)
            {
                // The loading mask is hidden before the dialog so that the dialog is not covered.
                dialogService.HideLoading();
                
                // A true result discards the local changes in favour of the server state;
                // otherwise the view stays open with nothing changed, and the user can pick again.
                if(await dialogService.ConfirmAlertAsync(GetResourceString("sync_SyncConflictUnknownError"), null,
                    GetResourceString("sync_DropChangesOption"), GetResourceString("sync_SolveConflictsOption")))
                {
                    if (serverEntry.EditState != EditState.DeletedOnServer)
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
