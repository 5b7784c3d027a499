/*
 * Lets the user pay for a project through the platform app store and reports the payment to the
 * server. Prepare stores the project. Initialize then reads the store price for a fixed product id
 * and fetches the project's first invoice, and the purchase button shows only when both succeed.
 * MakePurchase buys that id as a subscription and sends the purchase token, the stored project and
 * the invoice to the project service. It then closes the view and returns the project, and
 * cancelling closes it the same way. WasItemPurchased checks separately whether existing in-app
 * purchases or subscriptions contain a given product id.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Data;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Plugin.InAppBilling;
using JalvaTro.Data.Models.Domain;
using JalvaTro.Core.ApiService;
using Plugin.Settings.Abstractions;
using System.Linq;
using JalvaTro.Core.Services;
using GalroVan.Core.Services.Interfaces;

namespace JalvaTro.Core.ViewModels
{
    public class BillingViewModel : BaseViewModel<Data.Project, Data.Project>
    {
        private IAuthCredential AuthCredential;
        private ISettings AppSettings;
        IProjectService projectService;
        IDeltaUserDialogService deltaUserDialogService;

        public string PurchaseString { get; set; }
        public bool PurchaseVisibility { get; set; }
        Data.Project project;
        InvoiceViewModel invoice;
        /// <summary>
        /// Used as the product id for the price lookup, as an in-app item, and for the purchase, as
        /// a subscription.
        /// </summary>
        private readonly string currentSubscription = "sytaliaDiaryiOS";

        public BillingViewModel(IMvxNavigationService navigationService,
            IMvxLogProvider logProvider, IAuthCredential authCredential, ISettings appSettings, IProjectService projectService, IDeltaUserDialogService deltaUserDialogService) : base(navigationService, logProvider)
        {
            AuthCredential = authCredential;
            AppSettings = appSettings;
            MakePurchaseCommand = new MvxAsyncCommand(MakePurchase);
            this.projectService = projectService;
            this.deltaUserDialogService = deltaUserDialogService;
        }

        /// <summary>
        /// Returning early when billing is unsupported also skips the invoice lookup and the base
        /// initialization.
        /// </summary>
        public override async Task Initialize()
        {
            // Configure purchase text
            PurchaseVisibility = false;
            if (!CrossInAppBilling.IsSupported)
                return;
            var billing = CrossInAppBilling.Current;
            // Any store failure is swallowed, which leaves the button hidden; execution then goes
            // on to the invoice lookup.
            try
            {
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                    return;
                var productIds = new[] { this.currentSubscription };

                var items = await billing.GetProductInfoAsync(ItemType.InAppPurchase, productIds);

                // Inserts the first returned product's localized price into the common_Pay format
                // string used as the button text.
                PurchaseString = String.Format(GetResourceString("common_Pay"), items.FirstOrDefault().LocalizedPrice);
                PurchaseVisibility = true; // Show Purchase Button
                await RaisePropertyChanged(nameof(PurchaseString));
                await RaisePropertyChanged(nameof(PurchaseVisibility));
            }
            catch (Exception exMobilePay)
            {

            }
            // Configure invoce
            invoice = await GetInvoice(project);
            // With no invoice there is nothing to pay against, so the button is hidden even if a
            // price was loaded.
            if (invoice == null)
            {
                PurchaseVisibility = false; // Hide Purchase Button
                await RaisePropertyChanged(nameof(PurchaseVisibility));
            }
            await base.Initialize();
        }
        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so the project is set before GetInvoice uses
        /// it.
        /// </summary>
        public override void Prepare(Data.Project parameter)
        {
            base.Prepare(parameter);
            project = parameter;
        }
        public IMvxAsyncCommand MakePurchaseCommand { get; private set; }

        /// <summary>
        /// Purchase Click
        /// </summary>
        /// <returns>Success</returns>
        private async Task<bool> MakePurchase()
        {
            // The bool is only informative: true after a purchase, even when reporting it to the
            // server failed, and false when not connected or on any exception.
            try
            {
                if (!CrossInAppBilling.IsSupported)
                    return false;

                deltaUserDialogService.ShowLoading(maskType: MaskType.Gradient);
                var billing = CrossInAppBilling.Current;

                try
                {
                    var connected = await billing.ConnectAsync(true);
                    if (!connected)
                    {
                        return false;
                    }

                    // Perform Purchase
                    var purchase = await billing.PurchaseAsync(currentSubscription, ItemType.Subscription);
                    // A server error while reporting the payment is tracked and shown to the user,
                    // but it does not cancel the purchase or the close below.
                    try
                    {
                        await projectService.SendMobilePaymentAsync(project, invoice, purchase.PurchaseToken);
                    }
                    catch (ServerException serverException)
                    {
                        Crashes.TrackError(serverException);
                        await deltaUserDialogService.AlertAsync(GetResourceString("billing_SendMobilePaymentError"));
                    }
                }
                finally
                {
                    // Disconnects and hides the loading mask even when connection fails or the
                    // purchase throws.
                    await billing.DisconnectAsync();
                    deltaUserDialogService.HideLoading();
                }

                // Hides the mask again after the finally block, then closes the view with the
                // project as the result.
                deltaUserDialogService.HideLoading();
                await base.NavigationService.Close(this, project);
                return true;
            }
            catch (Exception ex)
            {
                // Catches every exception, including one from PurchaseAsync, shows a generic
                // error, and closes the view with the project.
                await deltaUserDialogService.AlertAsync(GetResourceString("common_Error"));
                deltaUserDialogService.HideLoading();
                await base.NavigationService.Close(this, project);
                return false;
            }
        }

        private async Task<InvoiceViewModel> GetInvoice(Data.Project project)
        {
            // Only the first invoice is used; an empty array alerts the user and returns null,
            // which Initialize uses to hide the button.
            var invoices = await projectService.GetProjectInvoicesAsync(project);
            if (invoices.Length == 0)
            {
                await deltaUserDialogService.AlertAsync(GetResourceString("billing_CantFindInvoice"));
                return null;
            }
            else
            {
                return invoices[0];
            }
        }
        /// <summary>
        /// Forwards directly to SendMobilePaymentAsync, which is the same call MakePurchase makes.
        /// </summary>
        private async Task SebSytaliaPayment(Data.Project project, InvoiceViewModel invoice, string token)
        {
            await projectService.SendMobilePaymentAsync(project, invoice, token);
        }

        /// <summary>
        /// Purchase Status
        /// </summary>
        /// <param name="productId">ProductId</param>
        /// <returns>true if purchased, or false if unpurchased or if error</returns>
        public async Task<bool> WasItemPurchased(string productId)
        {
            // Checks in-app purchases first and subscriptions only if no match is found; a null
            // list counts as not purchased.
            bool purchased = false;
            var billing = CrossInAppBilling.Current;

            try
            {
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    return false;
                }

                //check purchases
                var subscriptions = await billing.GetPurchasesAsync(ItemType.Subscription);
                var purchase = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

                //check for null if non-consumable
                purchased = purchase?.Any(p => p.ProductId == productId) ?? false;

                if (!purchased)
                {
                    // Example: an id present only among subscriptions fails the first check, then
                    // sets purchased to true here.
                    purchased = subscriptions?.Any(p => p.ProductId == productId) ?? false;
                }


            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Always disconnects, and any exception above is swallowed, so failures return
                // false unless a match was already found.
                await billing.DisconnectAsync();
            }

            return purchased;
        }
        /// <summary>
        /// A new command is created each time the property is read.
        /// </summary>
        public IMvxCommand ButtonCancelClick => new MvxAsyncCommand(async () => await DoButtonCancelClick());
        public async Task<bool> DoButtonCancelClick()
        {
            // Returns the project unchanged as the close result, the same value that MakePurchase
            // returns on close.
            return await base.NavigationService.Close(this, project);
        }
    }
}
