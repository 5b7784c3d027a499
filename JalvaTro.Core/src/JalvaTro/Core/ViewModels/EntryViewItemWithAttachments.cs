/*
 * Supplies the shared base for daily-entry view items that carry attachments, exposing the
 * attachment collection, an attachments view model, its count and a list-visibility flag that
 * notifies bindings.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GalroVan.Data;
using JalvaTro.Data;

namespace JalvaTro.Core.ViewModels
{
    public abstract class EntryViewItemWithAttachments : BaseModel
    {
        /// <summary>
        /// Counted from Attachments on each read, so it has no backing field of its own.
        /// </summary>
        public int AttachmentsCount => Attachments.Count();

        private bool _AttachmentsListVisibity;

        public EntryViewItemWithAttachments() : base()
        {
        }

        public ObservableCollection<EntryAttachment> Attachments { get; set; }

        public AttachmentsViewModel AttachmentsViewModel { get; set; }

        public bool AttachmentsListVisibity
        {
            get { return _AttachmentsListVisibity; }
            // Raises the notification on every assignment, even when the new value equals the old
            // one.
            set
            {
                _AttachmentsListVisibity = value;
                RaisePropertyChanged(nameof(AttachmentsListVisibity));
            }
        }
    }
}
