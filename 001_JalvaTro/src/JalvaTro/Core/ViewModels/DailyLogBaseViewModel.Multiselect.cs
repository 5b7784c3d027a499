using MvvmCross.ViewModels;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// Multiselect part. The entries live in each section's own MappedEntryList, so the sections
    /// override the id lists and MultiselectModeChanged; the base has no entries.
    /// </summary>
    public abstract partial class DailyLogBaseViewModel
    {
        /// <summary>
        /// Number of selected entries. Each entry raises the change when its Selected flag changes.
        /// </summary>
        public int SelectedCount
        {
            get { return GetSelectedIdList().Count; }
        }

        /// <summary>
        /// Runs when MultiselectMode really changes; sections push the mode to their entries.
        /// </summary>
        protected virtual void MultiselectModeChanged()
        {
        }

        /// <summary>
        /// Ids of the selected entries, as passed to DeleteSelected.
        /// </summary>
        public virtual MvxObservableCollection<int> GetSelectedIdList()
        {
            return new MvxObservableCollection<int>();
        }

        /// <summary>
        /// Ids of all listed entries.
        /// </summary>
        public virtual MvxObservableCollection<int> GetIdList()
        {
            return new MvxObservableCollection<int>();
        }
    }
}
