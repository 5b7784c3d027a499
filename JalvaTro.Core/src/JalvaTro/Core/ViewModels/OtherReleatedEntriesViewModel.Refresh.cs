using MvvmCross.ViewModels;

namespace JalvaTro.Core.ViewModels
{
    public partial class OtherReleatedEntriesViewModel
    {
        /// <summary>
        /// Pull to refresh: loads the related entries again through InitializeAsync, whose finally
        /// block raises SwipeRefreshing and RefreshDataTask.
        /// </summary>
        private void RefreshData()
        {
            RefreshDataTask = MvxNotifyTask.Create(InitializeAsync);
            RaisePropertyChanged(() => RefreshDataTask);
        }
    }
}
