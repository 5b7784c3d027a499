using GalroVan.Data;
using GalroVan.Data.Classes;
using System;
namespace JalvaTro.Data.Models
{
    /// <summary>
    /// Defines a offline SQL/SQLite database model which uses EditState enum to track a record state for different synchronisation scenarios between the servers database and the local SQLite offilne data entry database.
    /// </summary>
    public class BaseOfflineSyncModel : BaseModel
    {
        /// <summary>
        /// Determines the state (created, deleted or updated) of a local record in regards to the server record that is used for synchronisation purposes.
        /// </summary>
        public EditState EditState { get; set; }

        /// <summary>
        /// The time of this record of the last sync with server.
        /// </summary>
        public DateTime? LastSyncDateTime { get; set; }
    }
}
