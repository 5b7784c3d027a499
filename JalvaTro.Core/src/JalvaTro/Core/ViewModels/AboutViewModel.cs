/*
 * A view model that adds nothing to its base class: it only passes the navigation service and log
 * provider to the BaseViewModel constructor.
 */
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Data;
using JalvaTro.Data.Models.Domain;
using Microsoft.AppCenter.Analytics;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace JalvaTro.Core.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel(IMvxNavigationService navigationService, 
                              IMvxLogProvider logProvider) : base(navigationService, logProvider)
        {
        }
    }
}
