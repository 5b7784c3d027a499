/*
 * Counts the offline changes still waiting to be uploaded, so a caller can show or check how much
 * sync work is pending. The constructor receives the diary and section services in online and
 * offline variants, plus connectivity, logging, app state and the messenger, and stores each one
 * in a field. The counting method reads only the online section services. It adds the
 * changed-header counts from four sections to the changed-entry counts from five sections.
 */
using GalroVan.Core.Rest.Implementations;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Core.Classes;
using JalvaTro.Data;
using MvvmCross.Plugin.Messenger;
using System;
using System.Threading.Tasks;

namespace JalvaTro.Core.Services.SyncServiceImplementations
{
    /// <summary>
    /// Every field is assigned in the constructor and nowhere else in this class, so the services
    /// are fixed for the instance's lifetime.
    /// </summary>
    public class SyncService: ISyncService
    {
        private IDiaryService diaryService;
        private IDiaryOfflineService diaryOfflineService;
        private ConnectivityService Connectivity;
        private ILog Log;
        private JalvaTroState JalvaTroState;
        private MvxSubscriptionToken _token;
        private IMvxMessenger MvxMessenger;
        private IWeatherService weatherService;
        private ILabourService labourService;
        private IPlantService plantService;
        private IMaterialService materialService;
        private IWorkService workService;
        private IOtherService otherService;
        private IWeatherOfflineService weatherOfflineService;
        private ILabourOfflineService labourOfflineService;
        private IPlantOfflineService plantOfflineService;
        private IMaterialOfflineService materialOfflineService;
        private IWorkOfflineService workOfflineService;
        private IOtherOfflineService otherOfflineService;

        /// <summary>
        /// Each parameter is stored exactly as given. A null service therefore fails only when
        /// GetLocalChangesCount reaches the call that uses it.
        /// </summary>
        public SyncService(
            ConnectivityService connectivity,
            ILog log,
            JalvaTroState jalvaTroState,
            IDiaryService diaryService,
            IDiaryOfflineService diaryOfflineService,
            IMvxMessenger mvxMessenger,
            IWeatherService weatherService,
            ILabourService labourService,
            IPlantService plantService,
            IMaterialService materialService,
            IWorkService workService,
            IOtherService otherService,
            IWeatherOfflineService weatherOfflineService,
            ILabourOfflineService labourOfflineService,
            IPlantOfflineService plantOfflineService,
            IMaterialOfflineService materialOfflineService,
            IWorkOfflineService workOfflineService,
            IOtherOfflineService otherOfflineService
            )
        {
            this.diaryService = diaryService;
            this.Connectivity = connectivity;
            this.Log = log;
            this.JalvaTroState = jalvaTroState;
            this.weatherService = weatherService;
            this.labourService = labourService;
            this.plantService = plantService;
            this.materialService = materialService;
            this.workService = workService;
            this.otherService = otherService;
            this.diaryOfflineService = diaryOfflineService;
            this.MvxMessenger = mvxMessenger;

            this.weatherOfflineService = weatherOfflineService;
            this.labourOfflineService = labourOfflineService;
            this.plantOfflineService = plantOfflineService;
            this.materialOfflineService = materialOfflineService;
            this.workOfflineService = workOfflineService;
            this.otherOfflineService = otherOfflineService;
        }


        /// <summary>
        /// Returns the number of offline changes awaiting upload: changed headers plus changed
        /// entries. Example: 2 weather headers, 1 labour header and 3 work entries give 6.
        /// </summary>
        public async Task<int> GetLocalChangesCount()
        {
            // Headers are counted for weather, labour, plant and material only; work and other add
            // nothing to this subtotal.
            int headersToSyncCount = 0;

            // Only the Count of the returned collection is used. An empty result adds 0, and a
            // null result would throw when Count is read.
            var weatherDataForSync = await weatherService.GetLocalChangedHeaders();
            headersToSyncCount += weatherDataForSync.Count;

            var labourDataForSync = await labourService.GetLocalChangedHeaders();
            headersToSyncCount += labourDataForSync.Count;

            var plantDataForSync = await plantService.GetLocalChangedHeaders();
            headersToSyncCount += plantDataForSync.Count;

            var materialDataForSync = await materialService.GetLocalChangedHeaders();
            headersToSyncCount += materialDataForSync.Count;

            // Entry ids are counted separately from headers, so a section with both a changed
            // header and changed entries adds to both totals.
            var ChangesCount = 0;

            // Changed entry ids are collected from labour, plant, material, work and other, but
            // not from weather, so weather changes are counted through headers alone.
            var labourEntriesId = await labourService.GetLocalChangedEntriesId();
            ChangesCount += labourEntriesId.Count;

            var plantEntriesId = await plantService.GetLocalChangedEntriesId();
            ChangesCount += plantEntriesId.Count;

            var materialEntriesId = await materialService.GetLocalChangedEntriesId();
            // Example: after labour gives 2 ids, plant 0 and material 1, ChangesCount holds 3
            // before the work and other sections are added.
            ChangesCount += materialEntriesId.Count;

            // The calls run one after another, each awaited before the next starts; a failure in
            // any of them ends the count and propagates.
            var workEntriesId = await workService.GetLocalChangedEntriesId();
            ChangesCount += workEntriesId.Count;

            var otherEntriesId = await otherService.GetLocalChangedEntriesId();
            // Each section's ids are counted on their own. No deduplication is done across
            // sections or against the header subtotal.
            ChangesCount += otherEntriesId.Count;

            // The two subtotals are summed only here, so adding a section means adding its call to
            // the matching block above.
            return ChangesCount + headersToSyncCount;
        }
    }
}
