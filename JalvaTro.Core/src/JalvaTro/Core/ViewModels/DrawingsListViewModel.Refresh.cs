using MvvmCross.ViewModels;

namespace JalvaTro.Core.ViewModels
{
    public partial class DrawingsListViewModel
    {
        /// <summary>
        /// Pull to refresh: loads the drawings and their previews again through Initialize.
        /// </summary>
        private void RefreshDrawings()
        {
            LoadDrawingsTask = MvxNotifyTask.Create(Initialize);
            RaisePropertyChanged(() => LoadDrawingsTask);
        }
    }
}
