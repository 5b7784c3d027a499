/*
 * Declares diary-level synchronisation of local changes. It syncs entries and headers for a whole
 * diary, entries for a list of sections, and headers for one section with an optional date. It can
 * also drop or discard local changes. Most calls return RecordSyncResultInfo lists and take an
 * optional callback that receives a DailyLogSyncServiceAction with a text value object.
 */
using GalroVan.Data;
using JalvaTro.Core.Utils;
using JalvaTro.Data;
using JalvaTro.Data.Models;
using JalvaTro.Data.Models.Sync;
using MvvmCross.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalvaTro.Core.Services.SyncServiceImplementations
{
    public interface IDiarySyncService
    {
        /// <summary>
        /// Takes a RecordSyncResultInfo list as input, the same type the sync calls return, so
        /// their results can be passed straight in.
        /// </summary>
        Task<List<RecordSyncResultInfo>> DropLocalChangesIfConnected(List<RecordSyncResultInfo> entrySyncResultInfos, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null);

        Task<List<RecordSyncResultInfo>> SyncDiaryLocalChangesIfConnected(Diary diary, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null);

        Task<List<RecordSyncResultInfo>> SyncDiaryLocalHeaderChangesIfConnected(Diary diary, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null);

        Task<List<RecordSyncResultInfo>> SyncSectionsLocalEntries(List<Section> sections, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null);

        Task<List<RecordSyncResultInfo>> SyncSectionLocalHeader(Section section, DateTime? date = null, Action<DailyLogSyncServiceAction, SyncServiceActionTextValueObject> callBackMessageAction = null);

        /// <summary>
        /// Works on a single RecordSyncResultInfo and returns no result list.
        /// </summary>
        Task DiscardSectionHeaderLocalChanges(RecordSyncResultInfo recordSyncResultInfo);
    }
}
