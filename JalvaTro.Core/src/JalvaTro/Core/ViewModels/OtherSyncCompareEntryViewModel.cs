/*
 * Shows the server and local versions of one entry whose sync failed, and settles the conflict by
 * the version the user taps. Prepare stores the RecordSyncResultInfo, which Initialize uses to
 * fetch the versions. When the server changed the entry, the server version is fetched; when the
 * server deleted it, a placeholder stands in for it. The local version is always added last.
 * ItemClicked performs the matching store, delete, update or create, records NewState and, where
 * relevant, NewId, and clears ErrorType. It then closes and returns the same RecordSyncResultInfo
 * to the caller. If that fails, the user can drop local changes instead.
 */
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.Services;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;

namespace JalvaTro.Core.ViewModels
{
    public class OtherSyncCompareEntryViewModel : BaseSyncCompareEntryViewModel
    {
        IOtherService dataService;
        IOtherOfflineService offlineService;
        /// <summary>
        /// Input from Prepare and also the result object handed back by Close, so fields set on it
        /// reach the caller.
        /// </summary>
        RecordSyncResultInfo entryInfo;
        OtherEntry serverEntry;
        OtherEntry localEntry;

        public OtherMappedEntryList MappedEntryList { get; set; }
        public String DateTitle => entryInfo.Date.ToShortDateString();
        public String SectionTitle => entryInfo.Section.Name;
        public SectionType SectionType => entryInfo.Section.Type;

        public OtherSyncCompareEntryViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, IDeltaUserDialogService dialogService, IOtherService service, IOtherOfflineService offlineService)
            : base(navigationService, logProvider, dialogService)
        {
            this.dataService = service;
            this.offlineService = offlineService;
            this.ItemClickedCommand = new MvxAsyncCommand<OtherEntryViewItem>(ItemClicked);
        }

        public override void Prepare(RecordSyncResultInfo parameter)
        {
            this.entryInfo = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            var mappedEntryList = new OtherMappedEntryList();
            // For any other error type no server item is added and serverEntry stays null, so the
            // list holds only the local version.
            if (this.entryInfo.ErrorType == SyncErrorType.ServerEntryChanged)
            {
                serverEntry = await dataService.GetEntryAsync(new OtherEntry(entryInfo.Id), entryInfo.Section, entryInfo.Date, RequiredDataSource.Server);
                mappedEntryList.Add(mappedEntryList.Map(new OtherEntryViewItem(), serverEntry, entryInfo.Section));
            }
            else if (this.entryInfo.ErrorType == SyncErrorType.ServerEntryDeleted)
            {
                // The placeholder has Id 0 and state DeletedOnServer. That state is what
                // ItemClicked checks to tell the "deleted on server" choice apart.
                serverEntry = new OtherEntry
                {
                    Id = 0,
                    EditState = GalroVan.Data.Classes.EditState.DeletedOnServer,
                    Description = this.GetResourceString("sync_EntryIsDeletedOnServer")
                };
                mappedEntryList.Add(mappedEntryList.Map(new OtherEntryViewItem(), serverEntry, entryInfo.Section));
            }

            // The local copy is read from the local store with the same Id, section and date as
            // the server copy.
            localEntry = await dataService.GetEntryAsync(new OtherEntry(entryInfo.Id), entryInfo.Section, entryInfo.Date, RequiredDataSource.Local);
            mappedEntryList.Add(mappedEntryList.Map(new OtherEntryViewItem(), localEntry, entryInfo.Section));

            this.MappedEntryList = mappedEntryList;

            await this.RaisePropertyChanged(() => MappedEntryList);
        }

        public IMvxAsyncCommand<OtherEntryViewItem> ItemClickedCommand { get; private set; }
        async Task ItemClicked(OtherEntryViewItem item)
        {
            try
            {
                this.dialogService.ShowLoading();

                // An item whose EditState is Unchanged keeps the server version: serverEntry is
                // written to the offline store with its own UpdatedAt, replacing the local edits.
                if (item.EditState == GalroVan.Data.Classes.EditState.Unchanged)
                {
                    await offlineService.StoreEntryAsync(serverEntry, serverEntry.UpdatedAt);
                    entryInfo.NewState = GalroVan.Data.Classes.EditState.Unchanged;
                }
                else if (item.EditState == GalroVan.Data.Classes.EditState.DeletedOnServer)//acting against server; so delete offline copy
                {
                    await this.dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
                    entryInfo.NewState = GalroVan.Data.Classes.EditState.Deleted;
                }
                else if (localEntry.EditState == GalroVan.Data.Classes.EditState.Deleted)
                {
                    // A live server copy gets a server-side delete; with no server copy, or one
                    // already deleted there, only the local record is removed.
                    if (serverEntry != null && serverEntry.EditState != GalroVan.Data.Classes.EditState.DeletedOnServer)//action against server; delete both
                    {
                        await this.dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server);
                    }
                    else//local delete only
                    {
                        await this.dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
                    }
                    entryInfo.NewState = GalroVan.Data.Classes.EditState.Deleted;
                }
                else
                {
                    // An existing server copy is overwritten with the local data. Otherwise the
                    // local entry is created on the server and gets a new server Id.
                    if (serverEntry != null && serverEntry.EditState != GalroVan.Data.Classes.EditState.DeletedOnServer)//update the server
                    {
                        var entry = await this.dataService.UpdateEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server, false);
                        entryInfo.NewId = entry.Id;
                        entryInfo.NewState = GalroVan.Data.Classes.EditState.Changed;
                    }
                    else
                    {
                        // The local copy is deleted only once the server has created the entry.
                        var localId = localEntry.Id;
                        var entry = await this.dataService.CreateEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server, false);
                        entryInfo.NewId = entry.Id;
                        // Restores the local Id in case the create call changed it, so the
                        // following local delete targets the original offline record.
                        localEntry.Id = localId;
                        await this.dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
                        entryInfo.NewState = GalroVan.Data.Classes.EditState.New;
                    }
                }

                // ErrorType None marks the conflict as resolved for the caller.
                entryInfo.ErrorType = SyncErrorType.None;
                this.dialogService.HideLoading();
                await this.navigationService.Close(this, entryInfo);
            }
            catch (Exception e)
            {
                this.dialogService.HideLoading();

                // Choosing the drop-changes option keeps the server state: a live server copy is
                // stored offline, or the local copy is deleted if the server deleted it. Declining
                // leaves the view open with entryInfo unresolved.
                if (await this.dialogService.ConfirmAlertAsync(this.GetResourceString("sync_SyncConflictUnknownError"),
                        null, this.GetResourceString("sync_DropChangesOption"), this.GetResourceString("sync_SolveConflictsOption")))
                {
                    if (serverEntry.EditState != GalroVan.Data.Classes.EditState.DeletedOnServer)
                        await offlineService.StoreEntryAsync(serverEntry, serverEntry.UpdatedAt);
                    else
                    {
                        await this.dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
                        entryInfo.NewState = GalroVan.Data.Classes.EditState.Deleted;
                    }
                    entryInfo.ErrorType = SyncErrorType.None;
                    await navigationService.Close(this, entryInfo);
                }
            }
        }
    }
}
