/*
 * Lets the user view and edit a free-text description for a daily-log section, then saves it with
 * retries. The command opens DailyLogDescriptionViewModel with this instance as its parameter and
 * waits for a TextObject. A null result means nothing needs saving. Otherwise the text goes to the
 * subclass's SaveDescription inside a loop that repeats while the user accepts a "try again"
 * prompt. After a successful save a DeltaDataUpdatedMessage is published, and the toolbar icon's
 * empty or filled state is refreshed from Description.
 */
using Acr.UserDialogs;
using GalroVan.Core.Classes;
using GalroVan.Core.Helpers;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Properties;
using JalvaTro.Core.Utils;
using JalvaTro.Core.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// A specialisation of <see cref="DailyLogBaseViewModel"/> that allows the user to add a message that will appear as part of that section of the form.
    /// </summary>
    public abstract class DailyLogBaseViewModelWithDescription : DailyLogBaseViewModel
    {
        public DailyLogBaseViewModelWithDescription(IMvxNavigationService navigationService, IMvxLogProvider logProvider, IDeltaUserDialogService deltaUserDialogService, JalvaTroState jalvaTroState, ISettings settings) : base(navigationService, logProvider, deltaUserDialogService, jalvaTroState, settings) { }

        public override Task Initialize()
        {
            return base.Initialize();
        }

        IMvxAsyncCommand _ShowDescriptionViewModelAsync;

        public IMvxAsyncCommand ShowDescriptionViewModelAsync
        {
            get
            {
                // The command is built on first access and cached in the field, so later reads
                // return the same instance.
                _ShowDescriptionViewModelAsync = _ShowDescriptionViewModelAsync ?? new MvxAsyncCommand(async (x) =>
                {
                    try
                    {
                        // The editor returns null when it is cancelled or when the text is
                        // unchanged, so only real edits reach the save loop.
                        var result = await NavigationService
                            .Navigate<DailyLogDescriptionViewModel, DailyLogBaseViewModelWithDescription, TextObject>(this);

                        if (result != null)
                        {
                            var saved = false;
                            bool tryAgain = false;
                            do
                            {
                                // Reset on every pass so that only a confirmed prompt from this
                                // attempt causes another one.
                                tryAgain = false;
                                try
                                {
                                    DeltaUserDialogs.ShowLoading(GetResourceString("common_SendData"));

                                    // A ServerException is not caught inside the loop; it leaves
                                    // the loop and is handled by the outer catch.
                                    saved = await SaveDescription(result.Text);
                                }
                                catch (NotResponseException e)
                                {
                                    tryAgain = await DeltaUserDialogs.ConfirmAsync(GetResourceString("sync_TaskCancelledException"), GetResourceString("sync_ServerError"), GetResourceString("common_TryAgain"));
                                    // In a do-while, continue jumps to the loop condition, so the
                                    // loop repeats only if the user chose to try again.
                                    continue;
                                }
                                catch (NotConnectedException e)
                                {
                                    // Raised before the offline prompt so that bindings reflect
                                    // the current state while the user decides.
                                    await RaiseAllPropertiesChanged();

                                    tryAgain = await DeltaUserDialogs.ConfirmAsync(GetResourceString("sync_CanNotSendDataInOffline"), GetResourceString("sync_ServerError"), GetResourceString("common_TryAgain"));
                                    continue;
                                }
                                finally
                                {
                                    // Runs after every attempt, whether it succeeded, failed or is
                                    // about to be retried.
                                    DeltaUserDialogs.HideLoading();
                                }
                            } while (tryAgain == true);

                            // This stays false if the user declines to retry, so no update message
                            // goes out for an unsaved description.
                            if (saved)
                            {
                                MvxMessenger.Publish(new DeltaDataUpdatedMessage(this, "DataInserted"));
                            }

                            // Called whenever the editor returned text, even if the save failed,
                            // so the icon tracks the current Description.
                            RefreshDescriptionToolBarIcon();
                        }
                    }
                    catch (ServerException s)
                    {
                        _log.Error($"{GetType().ToString()} : _ShowDescriptionViewModelAsync : {s.Message}");
                        var alertHelper = new ExceptionAlertHelper(DeltaUserDialogService, SendCrashLogLevel.BaseException);
                        await alertHelper.ShowAlertAsync(s);

                        // After a server error the data is reloaded so the form shows what the
                        // server actually holds.
                        await RefreshDataRequestAsync(true);
                    }
                });

                return _ShowDescriptionViewModelAsync;
            }
        }

        public abstract string Description { get; }
        protected abstract Task<bool> SaveDescription(string description);

        public virtual bool GetDescriptionVisibility()
        {
            // Example: ReadOnly with an empty Description gives false. ReadOnly with text gives
            // true, unless MultiselectMode is set, which always gives false.
            return (!ReadOnly || !string.IsNullOrEmpty(Description)) && !MultiselectMode;
        }

        public override void RefreshToolBar()
        {
            base.RefreshToolBar();
            // The description icon is updated only for a section currently visible to the user.
            if (VisibleToUser)
            {
                RefreshDescriptionToolBarIcon();
            }
        }

        public virtual void RefreshDescriptionToolBarIcon()
        {
            DailyLogFragmentViewModel.DescriptionFabEmpty = string.IsNullOrEmpty(Description);
            // The visibility property is raised by name after its input flag changes, so bindings
            // re-read it.
            DailyLogFragmentViewModel.RaisePropertyChanged("DescriptionFabVisibility");
        }
    }
}
