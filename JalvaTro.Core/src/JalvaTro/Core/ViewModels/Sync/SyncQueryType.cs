/*
 * Tells whether a sync query concerns an entry or a header.
 */
namespace JalvaTro.Core.ViewModels.Sync
{
    public enum SyncQueryType
    {
        entry,
        header
    }
}
