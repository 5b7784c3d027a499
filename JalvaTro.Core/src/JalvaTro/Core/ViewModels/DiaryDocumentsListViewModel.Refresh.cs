using MvvmCross.ViewModels;

namespace JalvaTro.Core.ViewModels
{
    public partial class DiaryDocumentsListViewModel
    {
        /// <summary>
        /// Pull to refresh and reload after a save or delete: loads the documents again through
        /// Initialize, whose finally block raises LoadDiaryDocumentsTask and RefreshShow, which
        /// stops the spinner.
        /// </summary>
        private void RefreshDiaryDocuments()
        {
            LoadDiaryDocumentsTask = MvxNotifyTask.Create(Initialize);
            RaisePropertyChanged(() => LoadDiaryDocumentsTask);
        }
    }
}
