using MvvmCross.ViewModels;

namespace JalvaTro.Core.ViewModels
{
    public partial class DiaryListViewModel
    {
        /// <summary>
        /// Pull to refresh: loads the diaries again through Initialize, whose finally block raises
        /// LoadDiariesTask and RefreshShow, which stops the spinner.
        /// </summary>
        private void RefreshDiaries()
        {
            LoadDiariesTask = MvxNotifyTask.Create(Initialize);
            RaisePropertyChanged(() => LoadDiariesTask);
        }
    }
}
