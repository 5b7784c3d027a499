/*
 * Serves as the base for edit screens that are opened from a DailyLogBaseViewModel parent. Prepare
 * takes the parent's Section and keeps the parent so the screen can refresh it later. The OK
 * command locks the fields and runs validation. It refuses to send while offline when the global
 * no-offline-editing setting is on; otherwise it calls the abstract SaveData, closes the screen
 * and publishes a DataInserted message on success. Each failure type from the save is mapped to
 * its own alert or recovery step. A messenger subscription made in the constructor keeps the
 * Connected flag in step with connectivity messages and sends the user home when the logged-in
 * user changes.
 */
using GalroVan.Core;
using GalroVan.Core.Classes;
using GalroVan.Core.Helpers;
using GalroVan.Data;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Properties;
using JalvaTro.Core.Services;
using JalvaTro.Core.Utils;
using JalvaTro.Data;
using JalvaTro.Data.Classes;
using JalvaTro.Core.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmValidation;
using Plugin.Settings.Abstractions;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;


namespace JalvaTro.Core.ViewModels
{
    /// <summary>
    /// T is both the navigation parameter and the parent screen; the result type is fixed to
    /// BaseModel.
    /// </summary>
    public abstract class DetailBaseViewModel<T> : BaseViewModel<T, BaseModel>, IHaveSection where T : DailyLogBaseViewModel
    {
        protected T ParentDailyLogViewModel;

        /// <summary>
        /// Kept in a field so the DeltaDataUpdatedMessage subscription stays referenced for as long
        /// as the view model lives.
        /// </summary>
        protected readonly MvxSubscriptionToken _SubscriptionToken;

        /// <summary>
        /// Set after the first ViewAppeared and never reset here. The derived entry class reads it
        /// in HistoryIsInitialized.
        /// </summary>
        protected bool viewIsAppereaded = false;

        protected IDeltaUserDialogService deltaUserDialogService;

        protected ISettings settings;

        protected bool _ReadOnly;

        /// <summary>
        /// Starts as true and is overwritten by the real connectivity state on ViewAppeared or by a
        /// connectivity message.
        /// </summary>
        bool _Connected = true;
        string _validationError;
        ValidationResult _validationResult;
        Section _section;


        /// <summary>
        /// Created in Prepare, so it is null until then. Subclasses have to call base.Prepare
        /// before they register validation rules.
        /// </summary>
        protected ValidationHelper Validator { get; private set; }


        private ConnectivityService ConnectivityService { get; set; }


        public delegate void EventConnectionChange(object sender, EventArgs args);

        public event EventConnectionChange ConnectionChange;



        protected abstract Task<bool> SaveData();

        public DetailBaseViewModel(IMvxNavigationService navigationService,
                                   ConnectivityService connectivityService,
                                   IMvxLogProvider logProvider,
                                   IDeltaUserDialogService deltaUserDialogService,
                                   ISettings settings): base(navigationService, logProvider)
        {
            // Subscribing in the constructor means messages can arrive before Prepare has set
            // Section or the parent.
            _SubscriptionToken = MvxMessenger.Subscribe<DeltaDataUpdatedMessage>(OnMessageReceived);
            ConnectivityService = connectivityService;
            this.deltaUserDialogService = deltaUserDialogService;
            this.settings = settings;
        }


        public override Task Initialize()
        {
            _log.Warn("Initialize : " + this.GetType().ToString());
            return base.Initialize();
        }


        public override void Prepare(T parameter)
        {
            _log.Warn("Initialize : " + this.GetType().ToString());
            // A fresh validator on each Prepare drops any rules registered earlier.
            Validator = new MvvmValidation.ValidationHelper();
            Section = parameter.Section;
            ParentDailyLogViewModel = parameter;
        }

        public override void ViewAppeared()
        {
            // Queries connectivity on every appearance, so a change missed while the screen was
            // hidden is picked up here.
            Connected = ConnectivityService.IsConnected(false);
            base.ViewAppeared();
            viewIsAppereaded = true;
        }


        /// <summary>
        /// Raises CanEditFields as well, because that property is derived from _ReadOnly and would
        /// not notify on its own.
        /// </summary>
        public bool ReadOnly { get => _ReadOnly; set { SetProperty(ref _ReadOnly, value); RaisePropertyChanged(nameof(CanEditFields)); } }

        public bool CanEditFields => !_ReadOnly;

        public Section Section { get => _section; set => SetProperty(ref _section, value); }


        /// <summary>
        /// Výsledky validace
        /// </summary>
        public string ValidationError
        {
            get { return _validationError; }
            set { SetProperty(ref _validationError, value); }
        }

        public ValidationResult ValidationResult
        {
            get { return _validationResult; }
            set { SetProperty(ref _validationResult, value); }
        }


        /// <summary>
        /// Click : Potvrdit změny
        /// </summary>
        public ICommand ButtonOKClick =>new MvxAsyncCommand(async () => 
            {
                await DoButtonOKClick();
            }, allowConcurrentExecutions: false);

        /// <summary>
        /// Click : Zrušit odeslání
        /// </summary>
        public ICommand ButtonCancelClick => new MvxAsyncCommand(async () =>
        {
            await DoButtonCancelClick();
        }, allowConcurrentExecutions: false);

        

        /// <summary>
        /// Locks the fields while it runs and unlocks them at the end on every path that returns
        /// normally. All rules are validated before the offline check, so ValidationResult is
        /// filled even when the send is refused.
        /// </summary>
        public async Task DoButtonOKClick()
        {
            ReadOnly = true;

            ValidationResult = Validator.ValidateAll();


            // When the setting is missing it counts as off. If the setting is on and Connected is
            // false, nothing is saved, even when the form is valid.
            if (settings.GetValueOrDefault(GlobalSettings.NoOfflineEditingModeGlobal, false) && !Connected)
            {
                await DeltaUserDialogs.AlertAsync(Resources.sync_CanNotSendDataInOffline);
            }
            else if (ValidationResult.IsValid)
            {
                try
                {
                    DeltaUserDialogs.ShowLoading(Resources.common_SendData);
                    bool saveResult = await SaveData();
                    // A false result leaves the screen open with no message, and the fields are
                    // unlocked again below.
                    if (saveResult)
                    {
                        // Closes first and then publishes, so listeners such as the parent refresh
                        // after this screen is gone.
                        await this.NavigationService.Close(this, null);
                        MvxMessenger.Publish(new DeltaDataUpdatedMessage(this, "DataInserted"));
                    }
                }
                catch (NotResponseException e)
                {
                    _log.Error($"{this.GetType().ToString()} : DoButtonOKClick : {e.Message}");
                    await DeltaUserDialogs.AlertAsync(GetResourceString("sync_NotResponseExceptionTryLater"));
                }
                catch (NotConnectedException e)
                {
                    _log.Error($"{this.GetType().ToString()} : DoButtonOKClick : {e.Message}");
                    await DeltaUserDialogs.AlertAsync(GetResourceString("sync_CanNotSendDataInOffline"));
                }
                catch (InvalidRequestException e)
                {
                    _log.Error($"{this.GetType().ToString()} : DoButtonOKClick : {e.Message}");
                    // The user chooses between dropping the local changes, which reloads the
                    // parent and closes this screen, and staying on the screen to keep editing.
                    var confirmRetval = await new ExceptionAlertHelper(deltaUserDialogService).ShowConfirmAlertAsync(e, GetResourceString("sync_DropChangesOption"));
                    if (confirmRetval)
                    {
                        await ParentDailyLogViewModel.RefreshDataRequestAsync(true);
                        await this.NavigationService.Close(this, null);
                    }
                }
                catch (NotFoundException e)
                {
                    // The entry no longer exists on the server, so after the alert the parent is
                    // always reloaded and the screen closed, with no choice for the user.
                    await new ExceptionAlertHelper(deltaUserDialogService, true).ShowAlertAsync(e);
                    await ParentDailyLogViewModel.RefreshDataRequestAsync(true);
                    await this.NavigationService.Close(this, null);
                }

                catch (GalroVan.Core.RequireClientTimeForOfflineException)
                {
                    
                }
                catch (Exception e)
                {
                    _log.Error($"{this.GetType().ToString()} : DoButtonOKClick Exception : {e.Message}");
                    await new ExceptionAlertHelper(deltaUserDialogService).ShowAlertAsync(e);
                }
                finally
                {
                    // Runs for every outcome of the try, including the offline-time exception that
                    // is caught above without any alert, so the loading indicator never stays on
                    // screen.
                    DeltaUserDialogs.HideLoading();
                }
            }
            else if (!Validator.Validate("All").IsValid)
            {
                // Rules registered under the "All" target show only the first error text, as an
                // alert.
                await DeltaUserDialogs.AlertAsync(Validator.GetResult("All").ErrorList.First().ErrorText);
            }
            else
            {
                // Reached when validation failed only on per-property rules. Subclasses can
                // override this hook to react; the base does nothing.
                ProcessValidationError();
            }

            ReadOnly = false;
        }


        /// <summary>
        /// Click : Zrušit odeslání
        /// </summary>
        public virtual async Task<bool> DoButtonCancelClick()
        {
            // If CancelData returns false, the && short-circuits: the screen stays open and the
            // method returns false.
            return CancelData() && await this.NavigationService.Close(this, null);
        }

        protected virtual bool CancelData()
        {
            _log.Info("CancelData : " + this.GetType().ToString());
            return true;
        }

        protected virtual void ProcessValidationError()
        {

        }


        /// <summary>
        /// Validation
        /// </summary>
        public virtual bool PropertyIsValid(Expression<Func<object>> propertyExpression)
        {
            // Before the first OK click ValidationResult is null, so every property reports valid
            // and a fresh form shows no errors. After validation, each property's own result is
            // checked.
            if (ValidationResult != null)
            {
                if (!Validator.GetResult(propertyExpression).IsValid)
                {
                    return false;
                }
            }
            return true;
        }




        /// <summary>
        /// Validation
        /// </summary>
        public virtual string PropertyIsValidText(Expression<Func<object>> propertyExpression)
        {
            // Returns an empty string when the property is valid, and otherwise the one generic
            // required-field text, whichever rule failed.
            if (PropertyIsValid(propertyExpression))
            {
                return "";
            }
            return Resources.common_RequiredText;
        }


        /// <summary>
        /// Declared async void to match the messenger callback, so callers cannot await it. Any
        /// other WhichData value, including the DataInserted message this class publishes itself,
        /// is ignored.
        /// </summary>
        protected virtual async void OnMessageReceived(DeltaDataUpdatedMessage obj)
        {
            switch (obj.WhichData)
            {
                case "msg_LogedUserChange":
                    _log.Trace("AppMessages.LogedUserChange");
                    await deltaUserDialogService.AlertAsync(Resources.alert_LoggedUserChanged);
                    await navigationService.Navigate<HomeViewModel>();
                    break; 
                case "ConnectivityConnected":
                    Connected = true;
                    break;
                case "ConnectivityDisconnected":
                    Connected = false;
                    break;
            }
        }

        public bool Connected
        {
            get { return _Connected; }
            // The return value of SetProperty is ignored, so ConnectionChange fires on every
            // assignment, including the one on each ViewAppeared, even when the value has not
            // changed.
            set { SetProperty(ref _Connected, value); OnConnectionChange(); RaisePropertyChanged(nameof(CanEditFields)); }
        }

        protected virtual void OnConnectionChange()
        {
            try
            {
                // When one handler throws, the handlers after it in the invocation list are
                // skipped; the exception is only logged.
                ConnectionChange?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                _log.Error(e, e.Message);
            }

        }


    }
}
