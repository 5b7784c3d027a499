/*
 * Lets the user settle one sync conflict for a plant record. Prepare keeps the
 * RecordSyncResultInfo. Initialize loads the versions to compare into MappedEntryList: the server
 * copy, or a placeholder if the server deleted it, first, then the local copy. When the user taps
 * a version, ItemClicked writes that choice through the plant services and records the outcome on
 * the same RecordSyncResultInfo. It then closes the screen and returns that object; on failure it
 * offers to drop the local changes.
 */
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using JalvaTro.Core.Classes;
using JalvaTro.Data;
using JalvaTro.Data.Models.Sync;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Plugin.Settings.Abstractions;
using System;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.Services;
using GalroVan.Data.Classes;



namespace JalvaTro.Core.ViewModels
{
	public class PlantSyncCompareEntryViewModel : BaseSyncCompareEntryViewModel
	{


		private IPlantService dataService;
		private IPlantOfflineService offlineService;

        /// <summary>
        /// Serves as both the input and the result: ItemClicked sets NewState, NewId and ErrorType
        /// on it before returning it.
        /// </summary>
        private RecordSyncResultInfo entryInfo;
        /// <summary>
        /// Stays null when ErrorType is neither ServerEntryChanged nor ServerEntryDeleted, which is
        /// why ItemClicked checks it for null.
        /// </summary>
        private PlantEntry serverEntry;
		private PlantEntry localEntry;

		public PlantMappedEntryList MappedEntryList { get; set; }
		/// <summary>
		/// These titles read entryInfo, so they rely on Prepare having run first.
		/// </summary>
		public string DateTitle { get { return entryInfo.Date.ToShortDateString(); } }
		public string SectionTitle { get { return entryInfo.Section.Name; } }
		public SectionType SectionType { get { return entryInfo.Section.Type; } }


		public PlantSyncCompareEntryViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, IDeltaUserDialogService dialogService, IPlantService service, IPlantOfflineService offlineService)
			: base(navigationService, logProvider, dialogService)
		{
			this.dataService = service;
			this.offlineService = offlineService;

			ItemClickedCommand = new MvxAsyncCommand<PlantEntryViewItem>(ItemClicked);

		}


		public override void Prepare(RecordSyncResultInfo parameter)
		{
			entryInfo = parameter;      
		}

		public override async Task Initialize()
		{
			await base.Initialize();

			// The list ends up holding one or two items: the server version, if any, followed by
			// the local version.
			var mappedEntryList = new PlantMappedEntryList();

			// Retrieve the original from our data source
			if ((SyncErrorType)entryInfo.ErrorType == SyncErrorType.ServerEntryChanged)
			{
				serverEntry = await dataService.GetEntryAsync(new PlantEntry(entryInfo.Id), entryInfo.Section, entryInfo.Date, RequiredDataSource.Server);
				mappedEntryList.Add(mappedEntryList.Map(new PlantEntryViewItem(), serverEntry, entryInfo.Section));
			}
			else if ((SyncErrorType)entryInfo.ErrorType == SyncErrorType.ServerEntryDeleted)
			{
				// The Id 0 placeholder carries EditState.DeletedOnServer, and ItemClicked uses
				// that state to tell that the user tapped it.
				serverEntry = new PlantEntry { Id = 0, 
					EditState = EditState.DeletedOnServer,
					Name = GetResourceString("sync_EntryIsDeletedOnServer")
				};
				mappedEntryList.Add(mappedEntryList.Map(new PlantEntryViewItem(), serverEntry, entryInfo.Section));
			}

			localEntry = await dataService.GetEntryAsync(new PlantEntry(entryInfo.Id), entryInfo.Section, entryInfo.Date, RequiredDataSource.Local);
			mappedEntryList.Add(mappedEntryList.Map(new PlantEntryViewItem(), localEntry, entryInfo.Section));
			this.MappedEntryList = mappedEntryList;

            // MappedEntryList is an auto-property, so the view learns of the new list only through
            // this explicit notification.
            await RaisePropertyChanged(() => MappedEntryList);
        }

        public IMvxAsyncCommand<PlantEntryViewItem> ItemClickedCommand { get; private set; }

        private async Task ItemClicked(PlantEntryViewItem item)
		{
			// Choose the record to use by saving it
			// It read back to he original list parameter
			try {

				// Every path that finishes, whether it succeeds or fails, hides this loading
				// indicator again before any dialog or close.
				dialogService.ShowLoading(null, MaskType.Clear);

				// Keep the server version
				if (item.EditState == EditState.Unchanged)
				{
					// Writes the server copy over the local one and keeps its server timestamp.
					await offlineService.StoreEntryAsync(serverEntry, serverEntry.UpdatedAt);
					entryInfo.NewState = EditState.Unchanged;
				} else if (item.EditState == EditState.DeletedOnServer)
                {
					// Save the deletion
					await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
					entryInfo.NewState = EditState.Deleted;
				}
				else
				{
					// Otherwise apply the local record to the server
					if (localEntry.EditState == EditState.Deleted)
					{
						// if it still exists on the server then delete it there
						if (serverEntry != null && serverEntry.EditState != EditState.DeletedOnServer)
						{
							await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server);
						} else
						{
							// otherwise just delete the local record
							await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
						}
						entryInfo.NewState = EditState.Deleted;
					}
					else if (serverEntry != null && serverEntry.EditState != EditState.DeletedOnServer)
					{
                        // The server copy still exists, so it is updated, and the Id the server
                        // returns becomes NewId.
                        entryInfo.NewId = (await dataService.UpdateEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server)).Id;
						entryInfo.NewState = EditState.Changed;
					} else {
						// Restoring this saved Id after the create makes the local delete target
						// the original local record, whatever the create did to the object.
						var localId = localEntry.Id;
                        entryInfo.NewId = (await dataService.CreateEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Server)).Id; // We create a new entry as we do not know the new Id
						// delete the local version once the server has it
						localEntry.Id = localId;
						await dataService.DeleteEntryAsync(entryInfo.Section, entryInfo.Date, localEntry, RequiredDataSource.Local);
						entryInfo.NewState = EditState.New;
					}
				}
				// Clearing the error marks the record as resolved for the caller.
				entryInfo.ErrorType = SyncErrorType.None;

				dialogService.HideLoading();

				await navigationService.Close(this, entryInfo);
			} catch (Exception)
			{
				// update failed, offer to discard changes or try again later
				dialogService.HideLoading();
				// A true answer means the drop-changes option was chosen. Otherwise the screen
				// stays open with entryInfo unchanged, and the user can tap again.
				if (await dialogService.ConfirmAlertAsync(GetResourceString("sync_SyncConflictUnknownError"), null, GetResourceString("sync_DropChangesOption"), GetResourceString("sync_SolveConflictsOption")))
				{
					// Dropping local changes restores the server copy, or removes the local record
					// if the server deleted it.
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
