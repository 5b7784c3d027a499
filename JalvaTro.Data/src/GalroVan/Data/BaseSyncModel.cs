/*
 * Adds two nullable sync timestamps to BaseModel. Both stay null until a caller assigns them.
 */
using System;

namespace GalroVan.Data
{
    public class BaseSyncModel : BaseModel
    {
        #region Properties

        public DateTime? ServerResponseDateTime { get; set; }

        public DateTime? LastLocalSyncDateTime { get; set; }

        #endregion

        #region Constructors

        public BaseSyncModel()
        {

        }

        #endregion

    }
}
