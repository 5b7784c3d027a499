/*
 * Editor screen for a section description, opened by DailyLogBaseViewModelWithDescription. Prepare
 * copies the current text, remembers it as the original and decides ReadOnly. OK returns a
 * TextObject only when the text differs from the original, otherwise null. Connectivity is read
 * when the view appears and then kept current through messenger messages, and each change raises
 * ConnectionChange.
 */
using Acr.UserDialogs;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Classes;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Utils;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;

namespace JalvaTro.Core.ViewModels
{
    public class DailyLogDescriptionViewModel : BaseViewModel<DailyLogBaseViewModelWithDescription, TextObject>
    {
        protected readonly MvxSubscriptionToken _SubscriptionToken;

        private ConnectivityService ConnectivityService { get; set; }

        protected JalvaTroState JalvaTroState { get; set; }
        string description;
        string orginalDescription;

        public bool ReadOnly { get; protected set; }
        public bool CanEdit { get { return !ReadOnly; } }

        public DailyLogDescriptionViewModel(IMvxNavigationService navigationService, ConnectivityService connectivityService, JalvaTroState jalvaTroState, IMvxLogProvider logProvider) : base(navigationService, logProvider)
        {
            _log.Warn("DescriptionDailyLogViewModel.Constructor");

            ConnectivityService = connectivityService;
            JalvaTroState = jalvaTroState;

            // The token is stored in a field because MvxMessenger subscriptions last only as long
            // as their token is referenced.
            _SubscriptionToken = MvxMessenger.Subscribe<DeltaDataUpdatedMessage>(OnMessageReceived);
        }

        public override void Prepare()
        {
        }

        public override void Prepare(DailyLogBaseViewModelWithDescription parameter)
        {
            Description = parameter.Description;
            // Kept for the OK command, which compares against it to detect a change.
            orginalDescription = Description;

            // Read-only if the day has any lock, the section cannot make data, or the parent view
            // model is itself read-only.
            ReadOnly = JalvaTroState.Day.LockInfo.Lock != Data.Lock.None || !parameter.Section.CanMakeData || parameter.ReadOnly;
        }

        public override void ViewAppeared()
        {
            // The starting state is read directly because the messages below only report later
            // changes.
            Connected = ConnectivityService.IsConnected(false);
            base.ViewAppeared();
        }

        bool _Connected;
        public bool Connected
        {
            get { return _Connected; }
            set
            {
                SetProperty(ref _Connected, value);
                // This runs on every assignment, even if the value did not change, so handlers may
                // receive repeated notifications.
                OnConnectionChange();
            }
        }

        protected virtual void OnMessageReceived(DeltaDataUpdatedMessage obj)
        {
            // Any other WhichData value is ignored, including "DataInserted", which the caller
            // publishes after a save.
            switch (obj.WhichData)
            {
                case "ConnectivityConnected":
                    {
                        Connected = true;
                        break;
                    }
                case "ConnectivityDisconnected":
                    {
                        Connected = false;
                        break;
                    }
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                SetProperty(ref description, value);
            }
        }

        public IMvxAsyncCommand ButtonOKClick => new MvxAsyncCommand(async () =>
        {
            // The static string.Equals treats two nulls as equal. Example: an original "abc"
            // edited and then typed back to "abc" returns null, so the caller saves nothing.
            if (string.Equals(Description, orginalDescription))
                await _navigationService.Close(this, null);
            else
                await _navigationService.Close(this, new TextObject(Description));
        });

        public IMvxCommand ButtonCancelClick => new MvxCommand(() =>
        {
            _navigationService.Close(this, null);
        });

        public delegate void EventConnectionChange(object sender, EventArgs args);

        public event EventConnectionChange ConnectionChange;

        protected virtual void OnConnectionChange()
        {
            ConnectionChange?.Invoke(this, EventArgs.Empty);
        }
    }
}
