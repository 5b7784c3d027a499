using MvvmCross.ViewModels;

namespace JalvaTro.Core.ViewModels
{
    public partial class OtherMailRecepientViewModel
    {
        /// <summary>
        /// Pull to refresh and reload after sending: loads the notifications again through
        /// InitializeAsync, whose finally block raises SwipeRefreshing and LoadMailRecepientsTask.
        /// </summary>
        private void RefreshMailRecepients()
        {
            LoadMailRecepientsTask = MvxNotifyTask.Create(InitializeAsync);
            RaisePropertyChanged(() => LoadMailRecepientsTask);
        }
    }
}
