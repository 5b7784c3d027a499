using System;
using System.Collections.Generic;
using GalroVan.Data.Classes;

namespace JalvaTro.Data.Models.Sync
{
    /// <summary>
    /// Result of syncing one local record, with its old state and the id and state it takes
    /// afterwards.
    /// </summary>
    public class RecordSyncResultInfo
    {
        /// <summary>
        /// The local database id of the saved entry.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// The section to which the saved record belongs to.
        /// </summary>
        public JalvaTro.Data.Section Section { get; set; }
        /// <summary>
        /// The date field among the saved entry.
        /// </summary>
        public DateTime Date { get; set; }
        public EditState LocalEditState { get; set; }

        public SyncErrorType ErrorType { get; set; }

        /// <summary>
        /// Null when the server returned no id; otherwise the local record takes this id.
        /// </summary>
        public int? NewId { get; set; }
        public EditState NewState { get; set; }
        public SyncRecordType SyncRecordType { get; set; }

        public override string ToString()
        {
            // The null-conditional operators keep this from throwing when Section is null.
            return $"id = {Id}, Section = {Section?.Name}:{Section?.Id}, Date = {Date}, LocalEditState = {LocalEditState}, ErrorType = {ErrorType}, NewState = {NewState}, Type = {SyncRecordType}";
        }
    }


    /// <summary>
    /// Represents a server synchronisation result.
    /// </summary>
    public class SyncResult
    {
        /// <summary>
        /// These are public fields, not properties, and they start as null.
        /// </summary>
        public List<RecordSyncResultInfo> EntrySyncResultInfos;
        public bool ServerDataChanged;
    }
}
