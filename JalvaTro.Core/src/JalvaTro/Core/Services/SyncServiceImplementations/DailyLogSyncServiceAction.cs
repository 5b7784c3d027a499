/*
 * Names the kinds of message passed to sync progress callbacks.
 */
namespace JalvaTro.Core.Services.SyncServiceImplementations
{
    public enum DailyLogSyncServiceAction
    {
        SyncLocalEntryChages,
        SyncLocalEntryChagesException,
        SyncLocalHeaderChages
    }
}
