/*
 * Base view model for comparing one sync result entry: it takes a RecordSyncResultInfo as its
 * navigation parameter, returns one as its result, and keeps the dialog service for subclasses.
 */
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Core.DataProvider;
using JalvaTro.Core.Helpers.PlatformInterfaces;
using JalvaTro.Data.Models.Sync;
using JalvaTro.Core.Helpers;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace JalvaTro.Core.ViewModels
{
    public class BaseSyncCompareEntryViewModel : BaseViewModel<RecordSyncResultInfo, RecordSyncResultInfo>
    {
        /// <summary>
        /// Protected so derived compare views can show dialogs; the constructor sets it once.
        /// </summary>
        protected JalvaTro.Core.Services.IDeltaUserDialogService dialogService;
        public BaseSyncCompareEntryViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider, JalvaTro.Core.Services.IDeltaUserDialogService dialogService) : base(navigationService, logProvider)
        {
            this.dialogService = dialogService;
        }
    }
}
