/*
 * Row type for a section group header, carrying its name and type.
 */
using JalvaTro.Data;

namespace JalvaTro.Core.ViewModels.Sync
{
    public class ConflictEntriesSectionHeaderTitle
    {
        public string SectionTitle { get; set; }
        public SectionType SectionType { get; set; }
    }
}
