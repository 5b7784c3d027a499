/*
 * Keeps the device's offline diary data and the server in step, section by section, for Labour,
 * Plant, Material, Work, Other and Weather sections. The diary-level wrappers first count pending
 * local changes through the online services. They then push headers or entries through each
 * service's SyncLocal...IfConnected call, collect the returned RecordSyncResultInfo items and turn
 * each per-record callback into a percentage. Those result items can be passed back to
 * DropLocalChangesIfConnected or DiscardSectionHeaderLocalChanges. These discard the local version
 * of each record by reloading it from the server, resetting its edit state or deleting it from the
 * offline store. The wrappers and the drop methods act only when ConnectivityService reports a
 * connection; SyncSectionsLocalHeaders, SyncSectionLocalHeader and SyncSectionsLocalEntries call
 * the section services without checking it themselves.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Data.Models.Sync;
using Microsoft.AppCenter.Crashes;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Data;
using GalroVan.Data.Classes;
using MvvmCross.Plugin.Messenger;

namespace JalvaTro.Core.Services.SyncServiceImplementations
{
    /// <summary>
    /// Each SectionType maps to a pair of services: an online one for changed-record queries, sync
    /// and server fetches, and an offline one for the local store. Every method below picks the
    /// pair by section.Type, and a type with no matching branch gets no service call.
    /// </summary>
    public class DiarySyncService : IDiarySyncService
    {
        private IDiaryService diaryService;
        private IDiaryOfflineService diaryOfflineService;
     
        private ConnectivityService Connectivity;
        private ILog Log;
        private JalvaTroState JalvaTroState;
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
        /// All dependencies are injected and kept for the lifetime of the instance. Nothing is
        /// null-checked here, so a missing service only shows up when a section of its type is
        /// processed.
        /// </summary>
        public DiarySyncService(ConnectivityService connectivity, ILog log, JalvaTroState jalvaTroState, IDiaryService diaryService, IDiaryOfflineService diaryOfflineService, IMvxMessenger mvxMessenger, IWeatherService weatherService, ILabourService labourService, IPlantService plantService, IMaterialService materialService, IWorkService workService, IOtherService otherService, IWeatherOfflineService weatherOfflineService, ILabourOfflineService labourOfflineService, IPlantOfflineService plantOfflineService, IMaterialOfflineService materialOfflineService, IWorkOfflineService workOfflineService, IOtherOfflineService otherOfflineService)
        {
            this.diaryService = diaryService;
            Connectivity = connectivity;
            Log = log;
            JalvaTroState = jalvaTroState;
            this.diaryOfflineService = diaryOfflineService;
            MvxMessenger = mvxMessenger;
            this.weatherService = weatherService;
            this.labourService = labourService;
            this.plantService = plantService;
            this.materialService = materialService;
            this.workService = workService;
            this.otherService = otherService;
            this.weatherOfflineService = weatherOfflineService;
            this.labourOfflineService = labourOfflineService;
            this.plantOfflineService = plantOfflineService;
            this.materialOfflineService = materialOfflineService;
            this.workOfflineService = workOfflineService;
            this.otherOfflineService = otherOfflineService;
        }
        
        
        /// <summary>
        /// Public entry point for header sync. It forwards to the private counting wrapper, so
        /// callers receive percentage progress rather than raw per-record messages, and null when
        /// offline.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> SyncDiaryLocalHeaderChangesIfConnected(Diary diary, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            return await SyncDiaryLocalHeadersChangesIfConnected(diary, callBackMessageAction);
        }

        /// <summary>
        /// Public entry point for entry sync. Like the header variant, it returns null when offline
        /// and a possibly empty list otherwise.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> SyncDiaryLocalChangesIfConnected(Diary diary, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            return await SyncDiaryLocalEntriesChangesIfConnected(diary, callBackMessageAction);
        }

        /// <summary>
        /// Counts pending headers first so the wrapped callback can report progress as a share of
        /// that total. Only Weather, Labour, Plant and Material sections have headers; Work and
        /// Other sections add nothing to the count.
        /// </summary>
        private async Task<List<RecordSyncResultInfo>> SyncDiaryLocalHeadersChangesIfConnected(Diary diary, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction)
        {
            var syncedHeadersCount = 0;
            var headersToSyncCount = 0;
            // The counting loop runs before the connectivity check, so the local changed-header
            // queries run even when the method then returns null.
            foreach (var section in diary.Sections)
            {
                if (section.Type == SectionType.Weather)
                {
                    headersToSyncCount += (await weatherService.GetLocalChangedHeaders(section)).Count;
                }
                else if (section.Type == SectionType.Labour)
                {
                    headersToSyncCount += (await labourService.GetLocalChangedHeaders(section)).Count;
                }
                else if (section.Type == SectionType.Plant)
                {
                    headersToSyncCount += (await plantService.GetLocalChangedHeaders(section)).Count;
                }
                else if (section.Type == SectionType.Material)
                {
                    headersToSyncCount += (await materialService.GetLocalChangedHeaders(section)).Count;
                }
            }
            var resultList = new List<RecordSyncResultInfo>();
            if (Connectivity.IsConnected(false))
            {
                // No date filter is given: null is passed through to every section's
                // SyncLocalHeaderIfConnected, together with a wrapper callback in place of the
                // caller's.
                return await SyncSectionsLocalHeaders(diary.Sections, null, (dailyLogServiceAction, messageObject) =>
                {
                    // The counter is bumped on every callback from the section services, even when
                    // the caller passed no callback, because the wrapper itself is never null.
                    syncedHeadersCount++;
                    // Integer percentage: with 3 pending headers the callbacks report 100*1/3 =
                    // 33, then 66, then 100. The section service's message text is passed on
                    // unchanged, and its own Value is replaced.
                    callBackMessageAction?.Invoke(dailyLogServiceAction, new SyncServiceActionTextValueObject { Value = 100 * syncedHeadersCount / headersToSyncCount, Text = messageObject.Text });
                });
            }

            // Null, not an empty list, means nothing was attempted because the device was offline,
            // so callers must tell the two apart.
            return null;
        }

        /// <summary>
        /// Same pattern as the header wrapper, but for entries. Labour, Plant, Material, Work and
        /// Other sections are counted; Weather is not, matching SyncSectionsLocalEntries, which has
        /// no Weather branch.
        /// </summary>
        private async Task<List<RecordSyncResultInfo>> SyncDiaryLocalEntriesChangesIfConnected(Diary diary, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction)
        {
            var entriesToSyncCount = 0;
            var syncedEntriesCount = 0;
            var resultList = new List<RecordSyncResultInfo>();
            // Unlike the header wrapper, counting happens only after the connectivity check, so no
            // local queries run while offline.
            if (Connectivity.IsConnected(false))
            {
                foreach (var section in diary.Sections)
                {
                    if (section.Type == SectionType.Labour)
                    {
                        entriesToSyncCount += (await labourService.GetLocalChangedEntriesId(section)).Count;
                    }
                    else if (section.Type == SectionType.Plant)
                    {
                        entriesToSyncCount += (await plantService.GetLocalChangedEntriesId(section)).Count;
                    }
                    else if (section.Type == SectionType.Material)
                    {
                        entriesToSyncCount += (await materialService.GetLocalChangedEntriesId(section)).Count;
                    }
                    else if (section.Type == SectionType.Work)
                    {
                        entriesToSyncCount += (await workService.GetLocalChangedEntriesId(section)).Count;
                    }
                    else if (section.Type == SectionType.Other)
                    {
                        entriesToSyncCount += (await otherService.GetLocalChangedEntriesId(section)).Count;
                    }
                }
                // The total is fixed before syncing starts. Example: with 4 changed entries across
                // Labour and Work sections, the callbacks report 25, 50, 75 and finally 100*4/4 =
                // 100.
                return await SyncSectionsLocalEntries(diary.Sections,(dailyLogServiceAction, messageObject) =>
                {
                    syncedEntriesCount++;
                    callBackMessageAction?.Invoke(dailyLogServiceAction, new SyncServiceActionTextValueObject { Value = 100 * syncedEntriesCount / entriesToSyncCount, Text = messageObject.Text });
                });
            }

            return null;
        }

        /// <summary>
        /// Runs the sections one after another, awaiting each before starting the next, and
        /// concatenates their results in section order. A null result from a section is skipped
        /// rather than added.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> SyncSectionsLocalHeaders(List<Section> sections,DateTime? date = null, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            var res = new List<RecordSyncResultInfo>();
            foreach (var section in sections)
            {
                var result = await SyncSectionLocalHeader(section, date, callBackMessageAction);
                if (result != null)
                {
                    res.AddRange(result);
                }
            }
            return res;

        }
        /// <summary>
        /// Dispatches one section to the online service of its type and passes the optional date
        /// and callback through unchanged. Work, Other and any other section type have no header
        /// sync here and yield an empty list, never null.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> SyncSectionLocalHeader(Section section, DateTime? date = null,  Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            if (section.Type == SectionType.Labour)
            {
                return await labourService.SyncLocalHeaderIfConnected(section, date, callBackMessageAction); 
            }
            if (section.Type == SectionType.Plant)
            {
                return await plantService.SyncLocalHeaderIfConnected(section, date, callBackMessageAction); 
            }
            if (section.Type == SectionType.Material)
            {
                return await materialService.SyncLocalHeaderIfConnected(section, date, callBackMessageAction);
            } 
            if (section.Type  == SectionType.Weather)
            {
                return await weatherService.SyncLocalHeaderIfConnected(section, date,callBackMessageAction);
            }
            return new List<RecordSyncResultInfo>();
        }


        /// <summary>
        /// Entry counterpart of SyncSectionsLocalHeaders, with the dispatch written inline.
        /// Sections are processed one at a time, and Weather or unknown types contribute nothing.
        /// Results are added without a null check, so each service call here must return a list.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> SyncSectionsLocalEntries(List<Section> sections,  Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            var res = new List<RecordSyncResultInfo>();
            foreach (var section in sections)
            {
                if (section.Type == SectionType.Labour)
                {
                    // The two null arguments are the same for every section type; only the section
                    // and the callback differ between branches.
                    var result = await labourService.SyncLocalEntriesIfConnected(section, null, null, callBackMessageAction);
                    res.AddRange(result);
                }
                else if (section.Type == SectionType.Plant)
                {
                    var result = await plantService.SyncLocalEntriesIfConnected(section, null, null, callBackMessageAction);
                    res.AddRange(result);
                }
                else if (section.Type == SectionType.Material)
                {
                    var result = await materialService.SyncLocalEntriesIfConnected(section, null, null, callBackMessageAction);
                    res.AddRange(result);
                }
                else if (section.Type == SectionType.Work)
                {
                    var result = await workService.SyncLocalEntriesIfConnected(section,null, null, callBackMessageAction);
                    res.AddRange(result);
                }
                else if (section.Type == SectionType.Other)
                {
                    var result = await otherService.SyncLocalEntriesIfConnected(section,null, null,callBackMessageAction);
                    res.AddRange(result);
                }
            }
            return res;

        }

        
        /// <summary>
        /// Walks the records in order and, for each section type, replaces or removes the local
        /// copy using the server state, then clears the record's ErrorType. The items are changed
        /// in place and the same list instance is returned. When offline, nothing is touched and
        /// the list comes back as it was given.
        /// </summary>
        public async Task<List<RecordSyncResultInfo>> DropLocalChangesIfConnected(List<RecordSyncResultInfo> entrySyncResultInfos, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null)
        {
            var entriesToSyncCount = entrySyncResultInfos.Count;
            var syncedEntriesCount = 0;
            if (Connectivity.IsConnected(false))
            {
                foreach (var item in entrySyncResultInfos)
                {
                    // An exception escaping a drop helper stops the loop, for example one thrown
                    // by the offline store outside the helpers' try blocks. Later items then keep
                    // their ErrorType and are not dropped.
                    switch(item.Section.Type)
                    {
                        case SectionType.Labour:
                            await DropLabourLocalChanges(item);
                            break;
                        case SectionType.Plant:
                            await DropPlantLocalChanges(item);
                            break;
                        case SectionType.Material:
                            await DropMaterialLocalChanges(item);
                            break;
                        case SectionType.Work:
                            await DropWorkLocalChanges(item);
                            break;
                        case SectionType.Other:
                            await DropOtherLocalChanges(item);
                            break;
                        case SectionType.Weather:
                            await DropWeatherLocalChanges(item);
                            break;

                    }
                    // Reset only after the drop was awaited without throwing, so an item reads
                    // None only once its local change has been handled. A section type with no
                    // case still gets reset.
                    item.ErrorType = SyncErrorType.None;
                }
            }

            return entrySyncResultInfos;
        }

        /// <summary>
        /// Checks three cases in this order. A record whose server entry was deleted wipes all
        /// local Labour data for that section and date. A header record reloads the local header,
        /// sets EditState.Unchanged and stores it back. Otherwise the single entry is refetched
        /// from the server. Because of this order, a deleted header record takes the day-wide
        /// delete, not the header reset.
        /// </summary>
        private async Task DropLabourLocalChanges(RecordSyncResultInfo item)
        {
            Exception exception = null;
            if (item.ErrorType == SyncErrorType.ServerEntryDeleted)
            {
                await labourOfflineService.DeleteDayDataAsync(item.Date, item.Section);
            }
            else if (item.SyncRecordType == SyncRecordType.Header)
            {
                // The header is used without a null check, so a Header record needs a matching
                // local header for this section and date.
                var header = await labourOfflineService.GetHeaderAsync(item.Section ,item.Date);
                header.EditState = EditState.Unchanged;
                await labourOfflineService.StoreHeaderAsync(header);
            }
            else
            {
                // status records how the fetch ended: 0 means fetched and stored, 1 means not
                // found on the server, 2 means any other failure. The switch after the try block
                // acts on it.
                var status = 0;
                LabourEntry entry = null;
                try
                {
                    // RequiredDataSource.Server asks for the server copy. Storing it with its own
                    // UpdatedAt overwrites the local edit with the server version.
                    entry = await labourService.GetEntryAsync(new LabourEntry(item.Id), item.Section, item.Date,RequiredDataSource.Server);
                    await labourOfflineService.StoreEntryAsync(entry, entry.UpdatedAt);
                }
                catch (NotFoundException ex)
                {
                    // NotFoundException has to be caught before the general clause. A missing
                    // server entry leads to deleting the local one without reporting an error.
                    exception = ex;
                    status = 1;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    status = 2;
                }
                // Both failure paths delete the local entry, so after a drop the record is either
                // replaced by the server copy or gone. Only the unexpected failure is reported,
                // through App Center's Crashes.TrackError.
                switch (status)
                {
                    case 1:
                        await labourOfflineService.DeleteEntryAsync(new LabourEntry(item.Id));
                        break;
                    case 2:
                        Crashes.TrackError(exception);
                        await labourOfflineService.DeleteEntryAsync(new LabourEntry(item.Id));
                        break;
                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Same three-case logic as DropLabourLocalChanges, using the Plant services and
        /// PlantEntry.
        /// </summary>
        private async Task DropPlantLocalChanges(RecordSyncResultInfo item)
        {
            Exception exception = null;
            if (item.ErrorType == SyncErrorType.ServerEntryDeleted)
            {
                await plantOfflineService.DeleteDayDataAsync(item.Date, item.Section);
            }
            else if (item.SyncRecordType == SyncRecordType.Header)
            {
                var header = await plantOfflineService.GetHeaderAsync(item.Section, item.Date);
                header.EditState = EditState.Unchanged;
                await plantOfflineService.StoreHeaderAsync(header);
            }
            else
            {
                var status = 0;
                PlantEntry entry = null;
                try
                {
                   
                    entry = await plantService.GetEntryAsync(new PlantEntry(item.Id), item.Section, item.Date,RequiredDataSource.Server);
                    await plantOfflineService.StoreEntryAsync(entry, entry.UpdatedAt);
                }
                catch (NotFoundException ex)
                {
                    exception = ex;
                    status = 1;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    status = 2;
                }
                switch (status)
                {
                    case 1:
                        await plantOfflineService.DeleteEntryAsync(new PlantEntry(item.Id));
                        break;
                    case 2:
                        Crashes.TrackError(exception);
                        await plantOfflineService.DeleteEntryAsync(new PlantEntry(item.Id));
                        break;
                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Same three-case logic for Material sections, using MaterialEntry.
        /// </summary>
        private async Task DropMaterialLocalChanges(RecordSyncResultInfo item)
        {
            Exception exception = null;
            if (item.ErrorType == SyncErrorType.ServerEntryDeleted)
            {
                await materialOfflineService.DeleteDayDataAsync(item.Date, item.Section);
            }
            else if (item.SyncRecordType == SyncRecordType.Header)
            {
                var header = await materialOfflineService.GetHeaderAsync(item.Section, item.Date);
                header.EditState = EditState.Unchanged;
                await materialOfflineService.StoreHeaderAsync(header);
            }
            else
            {
                var status = 0;
                MaterialEntry entry = null;
                try
                {
                    entry = await materialService.GetEntryAsync(new MaterialEntry(item.Id), item.Section, item.Date,RequiredDataSource.Server);
                    await materialOfflineService.StoreEntryAsync(entry, entry.UpdatedAt);
                }
                catch (NotFoundException ex)
                {
                    exception = ex;
                    status = 1;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    status = 2;
                }
                switch (status)
                {
                    case 1:
                        await materialOfflineService.DeleteEntryAsync(new MaterialEntry(item.Id));
                        break;
                    case 2:
                        Crashes.TrackError(exception);
                        await materialOfflineService.DeleteEntryAsync(new MaterialEntry(item.Id));
                        break;
                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Work sections have no header branch. Any record that is not ServerEntryDeleted,
        /// including one marked Header, goes down the entry path and is refetched by its Id.
        /// </summary>
        private async Task DropWorkLocalChanges(RecordSyncResultInfo item)
        {
            Exception exception = null;

            if (item.ErrorType == SyncErrorType.ServerEntryDeleted)
            {
                await workOfflineService.DeleteDayDataAsync(item.Date, item.Section);
            }
            else
            {

                var status = 0;
                WorkEntry entry = null;
                try
                {
                    entry = await workService.GetEntryAsync(new WorkEntry(item.Id), item.Section, item.Date, RequiredDataSource.Server);
                    await workOfflineService.StoreEntryAsync(entry, entry.UpdatedAt);
                }
                catch (NotFoundException ex)
                {
                    exception = ex;
                    status = 1;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    status = 2;
                }
                switch (status)
                {
                    case 1:
                        await workOfflineService.DeleteEntryAsync(new WorkEntry(item.Id));
                        break;
                    case 2:
                        Crashes.TrackError(exception);
                        await workOfflineService.DeleteEntryAsync(new WorkEntry(item.Id));
                        break;
                    default:
                        break;
                }
            }

        }


        /// <summary>
        /// Other sections follow the Work pattern: a day-wide delete for ServerEntryDeleted,
        /// otherwise refetch or delete the single OtherEntry.
        /// </summary>
        private async Task DropOtherLocalChanges(RecordSyncResultInfo item)
        {
            Exception exception = null;
            if (item.ErrorType == SyncErrorType.ServerEntryDeleted)
            {
                await otherOfflineService.DeleteDayDataAsync(item.Date, item.Section);
            }
            else
            {
                var status = 0;
                OtherEntry entry = null;
                try
                {
                    
                    entry = await otherService.GetEntryAsync(new OtherEntry(item.Id), item.Section, item.Date, RequiredDataSource.Server);
                    await otherOfflineService.StoreEntryAsync(entry, entry.UpdatedAt);
                }
                catch (NotFoundException ex)
                {
                    exception = ex;
                    status = 1;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    status = 2;
                }
                switch (status)
                {
                    case 1:
                        await otherOfflineService.DeleteEntryAsync(new OtherEntry(item.Id));
                        break;
                    case 2:
                        Crashes.TrackError(exception);
                        await otherOfflineService.DeleteEntryAsync(new OtherEntry(item.Id));
                        break;
                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Weather has no single-entry path here. A record that is not ServerEntryDeleted triggers
        /// a server fetch for the whole section and date, and any failure wipes that day's local
        /// weather data instead of a single record.
        /// </summary>
        private async Task DropWeatherLocalChanges(RecordSyncResultInfo item)
        {

            Exception exception = null;
            if (item.ErrorType == SyncErrorType.ServerEntryDeleted)
            {
                await weatherOfflineService.DeleteDayDataAsync(item.Date, item.Section);
            }
            else
            {
                var status = 0;
                try
                {
                    // The returned weather is not kept in this method; only whether the call
                    // throws decides what happens next.
                    await weatherService.GetWeatherAsync(item.Section, item.Date,RequiredDataSource.Server);
                }
                catch (NotFoundException ex)
                {
                    exception = ex;
                    status = 1;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    status = 2;
                }
                // Both failure outcomes delete the whole day's local weather, the same as the
                // ServerEntryDeleted branch. Status 0 makes no further change in this method.
                switch (status)
                {
                    case 1:
                        await weatherOfflineService.DeleteDayDataAsync(item.Date, item.Section);
                        break;
                    case 2:
                        Crashes.TrackError(exception);
                        await weatherOfflineService.DeleteDayDataAsync(item.Date, item.Section);
                        break;
                    default:
                        break;
                }

                
            }

        }

        /// <summary>
        /// Single-record form of DropLocalChangesIfConnected, with the same dispatch and accepting
        /// any record type despite its name. It does nothing while offline and returns no result;
        /// the change shows on the object passed in.
        /// </summary>
        public async Task DiscardSectionHeaderLocalChanges(RecordSyncResultInfo recordSyncResultInfo)
        {
            if (Connectivity.IsConnected(false))
            {
                switch (recordSyncResultInfo.Section.Type)
                {
                    case SectionType.Labour:
                        await DropLabourLocalChanges(recordSyncResultInfo);
                        break;
                    case SectionType.Plant:
                        await DropPlantLocalChanges(recordSyncResultInfo);
                        break;
                    case SectionType.Material:
                        await DropMaterialLocalChanges(recordSyncResultInfo);
                        break;
                    case SectionType.Work:
                        await DropWorkLocalChanges(recordSyncResultInfo);
                        break;
                    case SectionType.Other:
                        await DropOtherLocalChanges(recordSyncResultInfo);
                        break;
                    case SectionType.Weather:
                        await DropWeatherLocalChanges(recordSyncResultInfo);
                        break;

                }
                // Cleared only when connected and after the drop finished, so an offline call
                // leaves the record's error type as it was.
                recordSyncResultInfo.ErrorType = SyncErrorType.None;
            }
        }
    }
}
