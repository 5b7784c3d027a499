/*
 * Shows who has already been notified by mail about one other-section entry, and lets the user
 * send the notification again. Prepare takes the entry from the parent daily log view model's
 * selected item. Initialize then loads that entry's notification records from the other-data
 * service and pairs each record with a picture from the diary's authorized persons. The send
 * command opens the send view model with the same entry and calls RefreshMailRecepients when that
 * view closes with true. Loading runs under a blocking loading dialog and repeats only while the
 * user chooses to retry after a server non-response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GalroVan.Core.Helpers;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using JalvaTro.Data.Models.Day.Other;
using JalvaTro.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using static Microsoft.AppCenter.Analytics.Analytics;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// Other single entry - mail recepients notification management class
    /// </summary>
    public partial class OtherMailRecepientViewModel : 
        BaseViewModel<OtherDailyLogViewModel>
    {
        /// <summary>
        /// Set in Prepare from the parent's selected item. Both Initialize and the send command
        /// read it, so they depend on Prepare having run first.
        /// </summary>
        private OtherEntry entry = null;
        private IOtherService otherDataService;
        private IDeltaUserDialogService deltaUserDialogService;
        private JalvaTroState jalvaTroState;

        /// <summary>
        /// Other entry notification collection
        /// </summary>
        public MvxObservableCollection<OtherEntryNotificationViewItem> OtherEntryNotifications { get; set; }

        /// <summary>
        /// View title
        /// </summary>
        public string ViewTitle
        {
            get { return GetResourceString("other_MailRecepientViewTitle"); }
        }

        /// <summary>
        /// Send menu item title
        /// </summary>
        public string SendMenuItemTitle
        {
            get { return GetResourceString("other_MailRecepientSendAgainMenu"); }
        }

        /// <summary>
        /// Pull to refresh status
        /// </summary>
        public bool SwipeRefreshing
        {
            // Always false, so raising this property change after a load clears any
            // pull-to-refresh indicator bound to it.
            get { return false; }
        }

        public OtherMailRecepientViewModel(IMvxNavigationService navigationService,
            IMvxLogProvider logProvider,
            IOtherService otherDataService,
            IDeltaUserDialogService deltaUserDialogService,
            JalvaTroState jalvaTroState) :
            base(navigationService, logProvider)
        {
            this.otherDataService = otherDataService;
            this.deltaUserDialogService = deltaUserDialogService;
            this.jalvaTroState = jalvaTroState;

            RefreshMailRecepientsCommand = new MvvmCross.Commands.MvxCommand(RefreshMailRecepients);

            SendMailNotificationsCommand = new MvxAsyncCommand(SendMailNotifications);
            BackCommand = new MvvmCross.Commands.MvxAsyncCommand(Back);
        }

        /// <summary>
        /// Prepare
        /// </summary>
        /// <param name="parameter">Other entry</param>
        public override void Prepare(OtherDailyLogViewModel parameter)
        {
            base.Prepare(parameter);
            // The cast requires the parent's selected item to be an OtherEntry; any other type
            // throws InvalidCastException here.
            entry = (OtherEntry)parameter.SelectedItem;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Base initialization finishes before the notification list is loaded.
            await InitializeAsync();
        }

        private async Task InitializeAsync()
        {
            // Set to true only by the retry prompt in the NotResponseException handler; every
            // other path leaves it false and ends the loop.
            bool tryAgain = false;
            try
            {
                do
                {
                    // Shown again on every pass, because the NotResponseException handler hides it
                    // before asking the user.
                    deltaUserDialogService.ShowLoading(null, MaskType.Black);
                    tryAgain = false;
                    try
                    {
                        // The entry's header section goes with the entry. If this call throws, the
                        // collection below is not rebuilt and OtherEntryNotifications keeps its
                        // previous value, which is null on the first load.
                        List<OtherEntryNotificationModel> entryNotifications = await otherDataService.GetOtherEntryNotificationsListAsync(entry.Header.Section, entry);
                        // A new collection replaces the old one on each successful fetch, so the
                        // view learns of it from the property change raised after the loop, not
                        // from collection events.
                        OtherEntryNotifications = new MvxObservableCollection<OtherEntryNotificationViewItem>();

                        foreach (OtherEntryNotificationModel item in entryNotifications)
                        {
                            // A failure on one record is reported to App Center Crashes and that
                            // record is skipped, so the remaining records still appear.
                            try
                            {
                                OtherEntryNotificationViewItem otherEntryNotificationViewItem = new OtherEntryNotificationViewItem(item);
                                // Matches on AuthorizedPersonId and takes the first hit. If the
                                // diary has no authorized persons list or no match is found, the
                                // item's picture stays null.
                                AuthorizedPerson authorizedPerson = jalvaTroState.Diary.AuthorizedPersons?.FirstOrDefault(p => p.Id == item.AuthorizedPersonId);
                                if (authorizedPerson != null)
                                {
                                    otherEntryNotificationViewItem.PictureData = authorizedPerson.PictureData;
                                }

                                OtherEntryNotifications.Add(otherEntryNotificationViewItem);
                            }
                            catch (Exception e)
                            {
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                            }
                        }
                        await RaisePropertyChanged(() => OtherEntryNotifications);
                    }
                    catch (NotResponseException)
                    {
                        deltaUserDialogService.HideLoading();
                        // The user's answer decides whether the do-while loop fetches again;
                        // declining leaves the list as it was.
                        tryAgain = await deltaUserDialogService.ConfirmAsync(GetResourceString("sync_NotResponseException"), GetResourceString("sync_ServerError"), GetResourceString("common_TryAgain"));
                    }
                    catch (UnauthorizedException e)
                    {
                        deltaUserDialogService.HideLoading();
                        // Unauthorized and all other errors show the same alert and end the loop
                        // without a retry.
                        await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(e);
                    }
                    catch (Exception e)
                    {
                        deltaUserDialogService.HideLoading();
                        await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(e);
                    }
                } while (tryAgain);
            }
            finally
            {
                // This finally block runs once after the loop ends, so the loading dialog is
                // hidden after success as well, and the bound refresh and task properties are
                // re-raised.
                deltaUserDialogService.HideLoading();
                await RaisePropertyChanged(() => SwipeRefreshing);
                await RaisePropertyChanged(() => LoadMailRecepientsTask);
            }
        }

        /// <summary>
        /// Returns a task that when completed will refresh the data.  This task is observeable 
        /// and will trigger property changed notifications locally
        /// </summary>
        public MvvmCross.ViewModels.MvxNotifyTask LoadMailRecepientsTask { get; private set; }

        /// <summary>
        /// RefreshShow
        /// </summary>
        public bool RefreshShow { get; set; }

        /// <summary>
        /// Refresh email recepients notifications command
        /// </summary>
        public MvvmCross.Commands.IMvxCommand RefreshMailRecepientsCommand { get; private set; }

        /// <summary>
        /// Send email recepients notification command
        /// </summary>
        public IMvxAsyncCommand SendMailNotificationsCommand { get; private set; }

        private async Task SendMailNotifications()
        {
            // Waits for the send view to close. Back there closes with false, so cancelling skips
            // the refresh, and a null result is also ignored.
            BoolWrapper result = await navigationService.Navigate<OtherMailRecepientsSendViewModel, OtherEntry, BoolWrapper>(entry);
            if (result != null && result.Value)
            {
                RefreshMailRecepients();
            }
        }

        /// <summary>
        /// Back command
        /// </summary>
        public IMvxAsyncCommand BackCommand { get; private set; }

        private async Task Back()
        {
            await navigationService.Close(this);
        }
    }
}
