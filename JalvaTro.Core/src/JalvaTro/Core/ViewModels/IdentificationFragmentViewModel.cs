/*
 * View model with no members of its own; it only hands the navigation service and log provider to
 * BaseViewModel.
 */
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace JalvaTro.Core.ViewModels
{
    public class IdentificationFragmentViewModel : BaseViewModel
    {
        public IdentificationFragmentViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider) : base(navigationService, logProvider)
        {
        }
    }
}
