/*
 * Base for records kept in the local SQLite store, carrying sync, local update and local deletion
 * timestamps plus an edit state that starts as Unknown.
 */
using System;
using GalroVan.Data.Classes;
using SQLite;

namespace GalroVan.Data
{
    public class BaseOfflineModel : BaseModel
    {
        #region Properties

        /// <summary>
        /// Not stored as a column. Exposes Id only when it is negative: Id -3 gives -3, while Id 42
        /// gives 0.
        /// </summary>
        [Ignore]
        public int LocalId
        {
            get
            {
                if (Id < 0)
                    return Id;

                return 0;
            }
        }

        public DateTime? LastSyncDateTime { get; set; }

        public DateTime? UpdatedAtLocal { get; set; }

        public DateTime? DeletedAtLocal { get; set; }

        public EditState EditState { get; set; } = EditState.Unknown;

        #endregion

        #region Constructors

        public BaseOfflineModel()
        {

        }

        #endregion

    }
}
