/*
 * Row type for a date group header in the conflict list.
 */
namespace JalvaTro.Core.ViewModels.Sync
{
    public class ConflictEntriesDateHeaderTitle
    {
        public string DateTitle { get; set; }
    }
}
