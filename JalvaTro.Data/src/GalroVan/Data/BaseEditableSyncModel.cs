/*
 * Extends BaseSyncModel with an edit state, which has no initializer, and a nullable count of
 * hours after the legal deadline.
 */
using GalroVan.Data.Classes;

namespace GalroVan.Data
{
    public class BaseEditableSyncModel : BaseSyncModel
    {
        #region Properties

        public EditState EditState { get; set; }

        public int? HoursAfterLegalDeadline { get; set; }

        #endregion

        #region Constructors

        public BaseEditableSyncModel()
        {

        }

        #endregion

    }
}
