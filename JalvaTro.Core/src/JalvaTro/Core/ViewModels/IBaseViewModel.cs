/*
 * Declares what each view model exposes: a Loaded flag, the MvvmCross navigation service, and a
 * log.
 */
using MvvmCross.ViewModels;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace JalvaTro.Core.ViewModels
{
    public interface IBaseViewModel
    {
        bool Loaded { get; }

        IMvxNavigationService navigationService { get; }
        IMvxLog ViewModelLog { get; }
    }
}
