using JalvaTro.Data.Classes;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// Multiselect part. The entries live in each section's own MappedEntryList, so the sections
    /// override the id lists, SelectableEntries and MultiselectModeChanged; the base has no entries.
    /// </summary>
    public abstract partial class DailyLogBaseViewModel
    {
        /// <summary>
        /// The listed entries that can be selected; the sections give their mapped entries.
        /// </summary>
        protected virtual IEnumerable<IHaveSelected> SelectableEntries => Enumerable.Empty<IHaveSelected>();

        /// <summary>
        /// Select-all of the multiselect action mode: selects every listed entry, or clears the
        /// selection when all are selected already.
        /// </summary>
        public void SelectAll()
        {
            var entries = (SelectableEntries ?? Enumerable.Empty<IHaveSelected>()).ToList();
            var select = entries.Any(e => !e.Selected);
            foreach (var entry in entries)
            {
                entry.Selected = select;
            }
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
