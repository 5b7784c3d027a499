/*
 * Asks the user how to handle synchronization conflicts, either through an action sheet with three
 * choices or through a yes/no confirmation. Every entry point first checks the server priority
 * setting; when it is on, a toast is shown and local changes are dropped without asking. The
 * yes/no path picks an entry or header variant by SyncQueryType, and a true reply means the user
 * chose the drop-changes okText button. Messages with infos count only the records whose ErrorType
 * is not None.
 */
using Acr.UserDialogs;
using GalroVan.Core.Classes;
using JalvaTro.Data.Models.Sync;
using MvvmCross;
using Plugin.Settings.Abstractions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JalvaTro.Core.ViewModels.Sync
{
    public static class SyncDialogHelper
    {
        /// <summary>
        /// Returns dropLocalConflictChanges, solveConflicts or showLocalConflicts. With null infos
        /// the message has no count; otherwise it states how many records failed.
        /// </summary>
        public static async Task<SyncHelperQueryResult> ShowSynchronizationErrorConfirmation(List<RecordSyncResultInfo> syncResultInfos)
        {
            // Waits 200 ms before any setting check or dialog.
            await Task.Delay(200);

            // Read with a default of false, so when no value is stored the user is asked.
            if (Mvx.IoCProvider.Resolve<ISettings>().GetValueOrDefault(GlobalSettings.ServerSyncPriorityPreference, false))
            {
                UserDialogs.Instance.Toast(CoreResourceManager.GetResourceString("sync_ServerRewriteLocalChanges"));

                return SyncHelperQueryResult.dropLocalConflictChanges;
            }

            var synchronizationErrorResult = SyncHelperQueryResult.solveConflicts;
            string btnSelected;
            bool canClose;
            if (syncResultInfos == null)
            {
                canClose = false;
                // canClose is never set inside the loop, so the loop ends only through a return. A
                // reply matching none of the three options, such as the empty cancel, shows the
                // sheet again.
                while (!canClose)
                {
                    // Drop changes is the destructive button, the cancel text is empty, and
                    // solving and showing conflicts are extra buttons. The reply is compared with
                    // the same localized strings to find which one was chosen.
                    btnSelected = await UserDialogs.Instance.ActionSheetAsync(string.Format(CoreResourceManager.GetResourceString("sync_ShowSynchronizationErrorConfirmation")), "", CoreResourceManager.GetResourceString("sync_DropChangesOption"), null, CoreResourceManager.GetResourceString("sync_SolveConflictsOption"), CoreResourceManager.GetResourceString("sync_ShowConflictEntriesMenuItem"));
                    if (btnSelected == CoreResourceManager.GetResourceString("sync_DropChangesOption"))
                    {
                        return SyncHelperQueryResult.dropLocalConflictChanges;
                    }
                    else if (btnSelected == CoreResourceManager.GetResourceString("sync_SolveConflictsOption"))
                    {
                        return SyncHelperQueryResult.solveConflicts;
                    }
                    else if (btnSelected == CoreResourceManager.GetResourceString("sync_ShowConflictEntriesMenuItem"))
                    {
                        return SyncHelperQueryResult.showLocalConflicts;
                    }
                }
            }
            else
            {
                canClose = false;
                while (!canClose)
                {
                    // The count placeholder gets the number of infos with an error; for example,
                    // three infos of which one has ErrorType None give 2.
                    btnSelected = await UserDialogs.Instance.ActionSheetAsync(string.Format(CoreResourceManager.GetResourceString("sync_ShowSynchronizationErrorConfirmationWithInfos"), syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count()), "", CoreResourceManager.GetResourceString("sync_DropChangesOption"), null, CoreResourceManager.GetResourceString("sync_SolveConflictsOption"), CoreResourceManager.GetResourceString("sync_ShowConflictEntriesMenuItem"));
                    if (btnSelected == CoreResourceManager.GetResourceString("sync_DropChangesOption"))
                    {
                        return SyncHelperQueryResult.dropLocalConflictChanges;
                    }
                    else if (btnSelected == CoreResourceManager.GetResourceString("sync_SolveConflictsOption"))
                    {
                        return SyncHelperQueryResult.solveConflicts;
                    }
                    else if (btnSelected == CoreResourceManager.GetResourceString("sync_ShowConflictEntriesMenuItem"))
                    {
                        return SyncHelperQueryResult.showLocalConflicts;
                    }
                }
            }

            return synchronizationErrorResult;
        }

        /// <summary>
        /// Public yes/no entry: entry and header queries go to their own variants, and any other
        /// SyncQueryType returns false without showing anything.
        /// </summary>
        public static async Task<bool> ShowSynchronizationErrorYesNoConfirmation(
            List<RecordSyncResultInfo> syncResultInfos,
            SyncQueryType syncQueryType = SyncQueryType.entry)
        {
            switch (syncQueryType)
            {
                case SyncQueryType.entry:
                    return await ShowEntrySynchronizationErrorYesNoConfirmation(syncResultInfos);
                case SyncQueryType.header:
                    return await ShowHeaderSynchronizationErrorYesNoConfirmation(syncResultInfos);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Confirms for entries: true means drop local changes, false means solve conflicts.
        /// </summary>
        private static async Task<bool> ShowEntrySynchronizationErrorYesNoConfirmation(List<RecordSyncResultInfo> syncResultInfos)
        {
            if (Mvx.IoCProvider.Resolve<ISettings>().GetValueOrDefault(GlobalSettings.ServerSyncPriorityPreference, false))
            {
                UserDialogs.Instance.Toast(CoreResourceManager.GetResourceString("sync_ServerRewriteLocalChanges"));

                return true;
            }
            
            // Need to wrap in a task, or function will always return true;
            if (syncResultInfos == null)
            {
                return await UserDialogs.Instance.ConfirmAsync(CoreResourceManager.GetResourceString("sync_ShowSynchronizationErrorConfirmation"),
                okText: CoreResourceManager.GetResourceString("sync_DropChangesOption"),
                cancelText: CoreResourceManager.GetResourceString("sync_SolveConflictsOption"));
            }
            else
            {
                // Same as the null case but with the error count in the message.
                return await UserDialogs.Instance.ConfirmAsync(string.Format(CoreResourceManager.GetResourceString("sync_ShowSynchronizationErrorConfirmationWithInfos"),
                syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count()),
                okText: CoreResourceManager.GetResourceString("sync_DropChangesOption"),
                cancelText: CoreResourceManager.GetResourceString("sync_SolveConflictsOption"));
            }
        }

        /// <summary>
        /// Header variant; beyond the entry cases, it gives a single-record list its own dialogs
        /// for a non-working day and a user-locked day.
        /// </summary>
        private static async Task<bool> ShowHeaderSynchronizationErrorYesNoConfirmation(List<RecordSyncResultInfo> syncResultInfos)
        {
            if (Mvx.IoCProvider.Resolve<ISettings>().GetValueOrDefault(GlobalSettings.ServerSyncPriorityPreference, false))
            {
                UserDialogs.Instance.Toast(CoreResourceManager.GetResourceString("sync_ServerRewriteLocalChanges"));

                return true;
            }
            
            // Need to wrap in a task, or function will always return true;
            if (syncResultInfos == null)
            {
                return await UserDialogs.Instance.ConfirmAsync(CoreResourceManager.GetResourceString("sync_ShowSynchronizationErrorConfirmation"),
                okText: CoreResourceManager.GetResourceString("sync_DropChangesOption"),
                cancelText: CoreResourceManager.GetResourceString("sync_SolveConflictsOption"));
            }
            else if (syncResultInfos.Count == 1 && syncResultInfos.FirstOrDefault().ErrorType == SyncErrorType.DayNonWorking)
            {
                // Reached for exactly one info marked DayNonWorking: the message shows its date,
                // and the cancel button saves changes instead of solving conflicts.
                return await UserDialogs.Instance.ConfirmAsync(string.Format(CoreResourceManager.GetResourceString("sync_ShowHeaderNonWorkingSynchronizationErrorConfirmation"), syncResultInfos.FirstOrDefault().Date.ToShortDateString()),
                okText: CoreResourceManager.GetResourceString("sync_DropChangesOption"),
                cancelText: CoreResourceManager.GetResourceString("sync_SaveChangesOption"));
            }
            else if (syncResultInfos.Count == 1 && syncResultInfos.FirstOrDefault().ErrorType == SyncErrorType.DayUserLock)
            {
                // Reached for exactly one info marked DayUserLock: the message shows its date, and
                // the cancel button offers to unlock the day and save, so a false reply stands for
                // that choice.
                return await UserDialogs.Instance.ConfirmAsync(string.Format(CoreResourceManager.GetResourceString("sync_ShowUnlockUserLockQuery"), syncResultInfos.FirstOrDefault().Date.ToShortDateString()),
                okText: CoreResourceManager.GetResourceString("sync_DropChangesOption"),
                cancelText: CoreResourceManager.GetResourceString("sync_UnlockUserLockAndSaveQuery"));
            }
            else
            {
                // Any other list, including several records or one record with another error type,
                // gets the counting message.
                return await UserDialogs.Instance.ConfirmAsync(string.Format(CoreResourceManager.GetResourceString("sync_ShowSynchronizationErrorConfirmationWithInfos"),
                syncResultInfos.Where(p => p.ErrorType != SyncErrorType.None).Count()),
                okText: CoreResourceManager.GetResourceString("sync_DropChangesOption"),
                cancelText: CoreResourceManager.GetResourceString("sync_SolveConflictsOption"));
            }
        }

        /// <summary>
        /// Wraps one info in a one-element list, so the header variant's Count == 1 checks apply to
        /// it.
        /// </summary>
        internal static async Task<bool> ShowSynchronizationErrorYesNoConfirmation(RecordSyncResultInfo recordSyncResultInfos, SyncQueryType syncQueryType = SyncQueryType.entry)
        {
            return await SyncDialogHelper.ShowSynchronizationErrorYesNoConfirmation(new List<RecordSyncResultInfo> { recordSyncResultInfos }, syncQueryType);
        }
    }
}
