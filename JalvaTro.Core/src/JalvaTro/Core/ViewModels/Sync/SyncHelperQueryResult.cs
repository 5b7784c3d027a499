/*
 * Lists the choices for handling local changes and sync conflicts.
 */
namespace JalvaTro.Core.ViewModels.Sync
{
    public enum SyncHelperQueryResult
    {
        dropLocalConflictChanges,
        solveConflicts,
        showLocalConflicts,
        saveLocalChanges
    }
}
