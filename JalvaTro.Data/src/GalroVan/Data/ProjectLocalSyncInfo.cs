/*
 * Per-project sync switches and last-sync timestamps, stored as one SQLite row per project.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace GalroVan.Data
{
    public class ProjectLocalSyncInfo
    {
        /// <summary>
        /// Also a foreign key to ProjectOfflineModel, which ties each row to one stored project.
        /// </summary>
        [PrimaryKey]
        [ForeignKey(typeof(ProjectOfflineModel))]
        public int ProjectId { get; set; }

        /// <summary>
        /// New rows opt in to syncing drawings and attachments.
        /// </summary>
        public bool SyncDrawings { get; set; } = true;

        public bool SyncAttachments { get; set; } = true;

        public DateTime? LastTicketsSyncTime { get; set; }

        public DateTime? LastLookupsSyncTime { get; set; }

        public DateTime? LastDrawingsSyncTime { get; set; }
        
        public DateTime? LastStructureNodesSyncTime { get; set; }
    }
}
