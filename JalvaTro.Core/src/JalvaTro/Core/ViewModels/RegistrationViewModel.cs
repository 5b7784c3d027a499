/*
 * Registration screen view model that exposes a registration URL from JalvaTroCompanySettings and
 * a cancel command that closes this view model through the navigation service.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;

namespace JalvaTro.Core.ViewModels
{
    public class RegistrationViewModel : BaseViewModel
    {
        public string RegistrationUrl
        {
            get
            {
                // Read from JalvaTroCompanySettings on each access; the value is not cached.
                return JalvaTroCompanySettings.RegistrationUrl;
            }
        }

        public RegistrationViewModel(IMvxNavigationService navigationService, IMvxLogProvider logProvider) : base(navigationService, logProvider)
        {
        }

        public IMvxCommand ButtonCancelClick
        {
            get
            {
                // MvxCommand discards the Task<bool> returned by DoButtonCancelClick, so the
                // command does not wait for the close or check whether it succeeded.
                return new MvxCommand(() => DoButtonCancelClick());
            }
        }

        public async Task<bool> DoButtonCancelClick()
        {
            return await NavigationService.Close(this);
        }
    }
}
