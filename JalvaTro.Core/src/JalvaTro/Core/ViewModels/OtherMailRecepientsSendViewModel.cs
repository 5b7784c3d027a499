/*
 * Lets the user pick authorized persons of the current diary and send them a mail notification
 * about one other-section entry. Prepare stores the entry. Initialize wraps each of the diary's
 * authorized persons in an unchecked view item. The send command collects the ids of the checked
 * items and passes them to the other-data service. The view closes with a BoolWrapper result:
 * false from Back, and true once the send loop ends. The caller uses this result to decide whether
 * to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GalroVan.Core.Helpers;
using GalroVan.Core.Services.Interfaces;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using JalvaTro.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// Other single entry - mail recepients notification management class
    /// </summary>
    public class OtherMailRecepientsSendViewModel :
        BaseViewModel<OtherEntry, BoolWrapper>, IMvxNotifyPropertyChanged
    {
        /// <summary>
        /// Assigned in Prepare. The send command reads its header section, so Prepare must run
        /// before sending.
        /// </summary>
        private OtherEntry entry = null;
        private IOtherService otherDataService;
        private IDeltaUserDialogService deltaUserDialogService;
        private JalvaTroState jalvaTroState;

        /// <summary>
        /// Other entry notification collection
        /// </summary>
        public MvxObservableCollection<AuthorizedPersonViewItem> AuthorizedPeople { get; set; }

        /// <summary>
        /// View title
        /// </summary>
        public string ViewTitle
        {
            get { return GetResourceString("other_MailRecepientSendViewTitle"); }
        }

        /// <summary>
        /// Send menu item title
        /// </summary>
        public string SendMenuItemTitle
        {
            get { return GetResourceString("other_MailRecepientSendMenu"); }
        }

        public OtherMailRecepientsSendViewModel(IMvxNavigationService navigationService,
            IMvxLogProvider logProvider,
            IOtherService otherDataService,
            IDeltaUserDialogService deltaUserDialogService,
            JalvaTroState jalvaTroState) :
            base(navigationService, logProvider)
        {
            this.otherDataService = otherDataService;
            this.deltaUserDialogService = deltaUserDialogService;
            this.jalvaTroState = jalvaTroState;

            SendMailNotificationsCommand = new MvxAsyncCommand(SendMailNotifications);
            BackCommand = new MvvmCross.Commands.MvxAsyncCommand(Back);
        }

        /// <summary>
        /// Prepare
        /// </summary>
        /// <param name="parameter">Other entry</param>
        public override void Prepare(OtherEntry parameter)
        {
            base.Prepare(parameter);
            entry = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // A new collection is built on each Initialize. Every item starts unchecked because
            // AuthorizedPersonViewItem defaults Checked to false.
            AuthorizedPeople = new MvxObservableCollection<AuthorizedPersonViewItem>();
            foreach (AuthorizedPerson ap in jalvaTroState.Diary.AuthorizedPersons)
            {
                AuthorizedPeople.Add(new AuthorizedPersonViewItem(ap));
            }

            await RaisePropertyChanged(() => AuthorizedPeople);
        }

        /// <summary>
        /// Back command
        /// </summary>
        public IMvxAsyncCommand BackCommand { get; private set; }

        private async Task Back()
        {
            // False tells the caller that nothing was sent, so it skips its refresh.
            await navigationService.Close(this, new BoolWrapper(false));
        }

        /// <summary>
        /// SendMailNotifications command
        /// </summary>
        public IMvxAsyncCommand SendMailNotificationsCommand { get; private set; }

        private async Task SendMailNotifications()
        {
            // Becomes true only when the user chooses to retry after a server non-response.
            bool tryAgain = false;
            do
            {
                try
                {
                    // Shown at the start of every attempt, including retries.
                    deltaUserDialogService.ShowLoading(null, MaskType.Black);
                    tryAgain = false;

                    List<int> authorizedPersonsId = new List<int>();
                    // Only checked items count. With none checked, an empty array is still passed
                    // to the service.
                    foreach (AuthorizedPersonViewItem person in AuthorizedPeople.Where(p => p.Checked == true))
                    {
                        authorizedPersonsId.Add(person.Id);
                    }

                    // The entry's header section is passed along with the entry and the selected
                    // ids.
                    await otherDataService.SendOtherEntryNotificationAsync(entry.Header.Section, entry, authorizedPersonsId.ToArray());
                }
                catch (NotConnectedException)
                {
                    // Offline sends get an alert and are not retried; the loading dialog is hidden
                    // after the loop.
                    await deltaUserDialogService.AlertAsync(GetResourceString("sync_CanNotInOffline"));
                }
                catch (NotResponseException)
                {
                    deltaUserDialogService.HideLoading();
                    // Accepting repeats the whole attempt, including reading the checked items
                    // again.
                    tryAgain = await deltaUserDialogService.ConfirmAsync(GetResourceString("sync_NotResponseException"), GetResourceString("sync_ServerError"), GetResourceString("common_TryAgain"));
                }
                catch (UnauthorizedException e)
                {
                    deltaUserDialogService.HideLoading();
                    // Unauthorized and all other errors show an alert and end the loop without a
                    // retry.
                    await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(e);
                }
                catch (Exception e)
                {
                    deltaUserDialogService.HideLoading();
                    await new ExceptionAlertHelper(deltaUserDialogService, SendCrashLogLevel.BaseException).ShowAlertAsync(e);
                }
            } while (tryAgain);
            deltaUserDialogService.HideLoading();

            // The result is true whenever the loop ends, whether or not the service call
            // succeeded, and the caller refreshes on true.
            await navigationService.Close(this, new BoolWrapper(true));
        }
    }
}
