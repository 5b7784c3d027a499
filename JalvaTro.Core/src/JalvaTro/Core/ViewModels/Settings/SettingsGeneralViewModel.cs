/*
 * View model holding one bindable text value; SetProperty stores it in _editText and raises a
 * change notification only when the value differs.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace JalvaTro.Core.ViewModels.Settings
{
    public class SettingsGeneralViewModel : BaseViewModel
    {
        private string _editText;

        public SettingsGeneralViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider) : base(navigationService, logProvider)
		{
		}

		public string Text
        {
            get { return _editText; }
            set { SetProperty(ref _editText, value); }
        }
	}
}
