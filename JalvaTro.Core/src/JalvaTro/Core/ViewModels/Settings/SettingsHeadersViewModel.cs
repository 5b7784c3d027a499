/*
 * Builds the list of settings sections each time the view appears and navigates to a section's
 * view model when one is chosen. Section Id 0 leads to signature settings and Id 1 to server
 * settings. The server section is left out for the DRALETO companies, which see the ForReview
 * switch instead.
 */
using GalroVan.Core.Classes;
using JalvaTro.Core.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;

namespace JalvaTro.Core.ViewModels.Settings
{
    public class SettingsHeadersViewModel : BaseViewModel
    {
        private List<Header> _headers;

        ISettings appSettings;
        IDeltaUserDialogService deltaUserDialogService;

        /// <summary>
        /// Stored in the injected ISettings; false when nothing is stored.
        /// </summary>
        public bool ForReview
        {
            get { return appSettings.GetValueOrDefault(GlobalSettings.ForReviewPreference, false); }
            set { appSettings.AddOrUpdateValue(GlobalSettings.ForReviewPreference, value); }
        }

        public bool ForReviewVisibility
        {
            get { return JalvaTroCompanySettings.IsDRALETOCompany || JalvaTroCompanySettings.IsDRALETOTestCompany; }
        }

        public List<Header> Headers
        {
            get { return _headers; }
            set { SetProperty(ref _headers, value); }
        }

        /// <summary>
        /// The list is rebuilt on every appearance and assigned as a new instance, so bound views
        /// get a change notification.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            var headers = new List<Header>();
            // The signature section uses the same resource text as both title and summary.
            var signatureHeader = new Header { Title = GetResourceString("navdrawer_menu_signature"), Summary = GetResourceString("navdrawer_menu_signature"), Id = 0};
            headers.Add(signatureHeader);
            if (!JalvaTroCompanySettings.IsDRALETOCompany && !JalvaTroCompanySettings.IsDRALETOTestCompany)
            {
                var serverHeader = new Header { Title = GetResourceString("settings_ServerHeader"), Summary = GetResourceString("settings_ServerHeaderDescription"), Id = 1};
                headers.Add(serverHeader);
            }

            Headers = headers;
        }

	    public SettingsHeadersViewModel(IMvxNavigationService navigationService, 
            IMvxLogProvider logProvider, 
            ISettings appSettings, 
            IDeltaUserDialogService deltaUserDialogService) : base(navigationService, logProvider)
		{
            this.appSettings = appSettings;
            this.deltaUserDialogService = deltaUserDialogService;
		}

        private MvxCommand<Header> _HeadersClickCommand;
        /// <summary>
        /// Built on first access and reused; the async lambda is passed as an Action, so the
        /// command returns before navigation finishes.
        /// </summary>
        public IMvxCommand HeadersClickCommand => _HeadersClickCommand = _HeadersClickCommand ?? new MvxCommand<Header>(async (header) =>
        {
            // The Id set in ViewAppeared selects the target; any other Id does nothing.
            switch (header.Id)
            {
                case 0:
                    try
                    {
                        await NavigationService.Navigate<SignatureManagerViewModel>();
                    }
                    catch (Exception)
                    {
                        // No view found, nothing to do
                    }
                    break;
                case 1:
                    try
                    {
                        await NavigationService.Navigate<SettingsDatasyncViewModel>();
                    }
                    catch (Exception)
                    {
                        // No view found, nothing to do
                    }
                    break;
            }
        });
    }

    /// <summary>
    /// One settings section: Id selects the navigation target in HeadersClickCommand, while Title
    /// and Summary are display text.
    /// </summary>
    public class Header
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Summary { get; set; }
    }
}
