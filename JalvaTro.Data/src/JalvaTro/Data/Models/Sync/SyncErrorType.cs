/*
 * Enumerates reasons a sync can fail, from server-side entry changes to day locks, stored as byte.
 */
namespace JalvaTro.Data.Models.Sync
{
    // Public due to Resources
    public enum SyncErrorType : byte
    {
        None,
        ServerEntryChanged,
        ServerEntryDeleted,
        DayNonWorking,
        DayUserLock,
        DayTemporaryLock,
        DayPermanentLock,
        Other
    }
}
