/*
 * Main shell view model that tracks connectivity, allows navigation to the project and diary lists
 * only after authentication, and opens the menu and home views on initialization. The constructor
 * stores two offline-sync settings, records them in an analytics event, and subscribes to
 * DeltaDataUpdatedMessage twice and to the connectivity plugin's ConnectivityChanged event. A
 * connectivity change updates Connected, raises ConnectionChange and publishes a
 * DeltaDataUpdatedMessage naming the new state for other subscribers. The shared JalvaTroState
 * supplies the selected project, and selection messages re-raise its PropertyChanged. Both
 * selector commands disable the two buttons while their navigation is awaited.
 */
using GalroVan.Core.ViewModels;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Core.Classes;
using JalvaTro.Core.DataProvider;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Properties;
using JalvaTro.Core.Utils;
using Microsoft.AppCenter.Analytics;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Plugin.Connectivity.Abstractions;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

namespace JalvaTro.Core.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Token for the OnDataUpdated subscription. The MvvmCross messenger drops a subscription
        /// once its token is collected, so the token is kept for the view model's lifetime.
        /// </summary>
        private readonly MvxSubscriptionToken _token;

        private JalvaTroState _jalvaTroState;
        private ConnectivityService ConnectivityService;
        private bool _selectProjectButtonEnabled;
        private IAuthCredential AuthCredential;
        private IDbContext _db;
        private IDbContextAsync _dbAsync;
        private ISettings Settings;
        private IAppGallery AppStore;
        private GalroVan.Core.Services.Interfaces.IUserService userService;
        private StartAppState startAppState;
        /// <summary>
        /// Token for the second DeltaDataUpdatedMessage subscription, which goes to
        /// OnMessageReceived.
        /// </summary>
        protected readonly MvxSubscriptionToken _SubscriptionToken;

        public bool SelectProjectButtonEnabled
        {
            get
            {
                return _selectProjectButtonEnabled;
            }
            set
            {
                SetProperty(ref _selectProjectButtonEnabled, value);
            }
        }

        private bool _selectDiaryButtonEnabled;

        public bool SelectDiaryButtonEnabled
        {
            get
            {
                return _selectDiaryButtonEnabled;
            }
            set
            {
                SetProperty(ref _selectDiaryButtonEnabled, value);
            }
        }

        public delegate void EventConnectionChange(object sender, EventArgs args);

        /// <summary>
        /// Starts true, so the UI shows the app as online until ViewAppeared or a connectivity
        /// event sets another value.
        /// </summary>
        private bool _Connected = true;

        /// <summary>
        /// Raised every time Connected is assigned, even when the value does not change, and also
        /// when OnMessageReceived refreshes the backing field.
        /// </summary>
        public event EventConnectionChange ConnectionChange;

        public MainViewModel(IMvxNavigationService navigationService, JalvaTroState jalvaTroState, ConnectivityService connectivityService, IMvxLogProvider logProvider, IAuthCredential authCredential, IDbContext dbContext, IDbContextAsync dbAsync, ISettings settings, IAppGallery appStore, StartAppState startAppState, GalroVan.Core.Services.Interfaces.IUserService userService) : base(navigationService, logProvider)
        {
            JalvaTroState = jalvaTroState;

            _token = MvxMessenger.Subscribe<DeltaDataUpdatedMessage>(OnDataUpdated);
            _db = dbContext;
            _dbAsync = dbAsync;
            ConnectivityService = connectivityService;
            SelectProjectButtonEnabled = true;
            SelectDiaryButtonEnabled = true;
            AuthCredential = authCredential;
            this.startAppState = startAppState;
            this.userService = userService;
            Settings = settings;
            AppStore = appStore;

            // Runs before the analytics event, so the event reports the values just stored rather
            // than its own fallback defaults.
            InitSettings();

            // Subscribes OnConnectivityChanged to the plugin's process-wide connectivity
            // notifications.
            Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged += OnConnectivityChanged;
            _SubscriptionToken = MvxMessenger.Subscribe<DeltaDataUpdatedMessage>(OnMessageReceived);

            //start of app diagnostics
            Analytics.TrackEvent("OfflineEventStart", new Dictionary<string, string> {
                {GalroVan.Core.Classes.GlobalSettings.NoOfflineEditingModeGlobal, settings.GetValueOrDefault(GalroVan.Core.Classes.GlobalSettings.NoOfflineEditingModeGlobal, false).ToString() },
                {GalroVan.Core.Classes.GlobalSettings.ServerSyncPriorityPreference, settings.GetValueOrDefault(GalroVan.Core.Classes.GlobalSettings.ServerSyncPriorityPreference, (false)).ToString() }
            });
        }

        /// <summary>
        /// Stores both offline settings so that later reads find stored values.
        /// NoOfflineEditingModeGlobal keeps its stored value or becomes false. If it is true,
        /// ServerSyncPriorityPreference is forced to true; otherwise that setting keeps its stored
        /// value or becomes true. Example: on a first run nothing is stored, so
        /// NoOfflineEditingModeGlobal ends up false and ServerSyncPriorityPreference ends up true.
        /// </summary>
        private void InitSettings()
        {
            Settings.AddOrUpdateValue(GalroVan.Core.Classes.GlobalSettings.NoOfflineEditingModeGlobal, Settings.GetValueOrDefault(GalroVan.Core.Classes.GlobalSettings.NoOfflineEditingModeGlobal, false));
            // The fallback true never applies here, because the previous line has just stored a
            // value.
            if (Settings.GetValueOrDefault(GalroVan.Core.Classes.GlobalSettings.NoOfflineEditingModeGlobal, true))
            {
                Settings.AddOrUpdateValue(GalroVan.Core.Classes.GlobalSettings.ServerSyncPriorityPreference, true);
            }
            else
            {
                Settings.AddOrUpdateValue(GalroVan.Core.Classes.GlobalSettings.ServerSyncPriorityPreference, Settings.GetValueOrDefault(GalroVan.Core.Classes.GlobalSettings.ServerSyncPriorityPreference, true));
            }

        }

        public override void ViewAppeared()
        {
            // Refreshes Connected whenever the view appears; the setter also raises
            // ConnectionChange.
            Connected = ConnectivityService.IsConnected(false);

            base.ViewAppeared();
        }

        /// <summary>
        /// Handles plugin connectivity events. It shows a toast, sets Connected, raises
        /// ConnectionChange again and publishes ConnectivityConnected or ConnectivityDisconnected.
        /// This class's own message handlers ignore both of these values.
        /// </summary>
        public void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.IsConnected)
            {
                DeltaUserDialogs.Toast(Resources.ResourceManager.GetString("sync_InternetConnected"));
                Connected = true;
                OnConnectionChange();
                DeltaDataUpdatedMessage updated = new DeltaDataUpdatedMessage(this, "ConnectivityConnected");
                MvxMessenger.Publish(updated);

                // On a reconnect, if the user check has not yet succeeded, it runs in the
                // background without being awaited. The flag becomes true only when the returned
                // UserId is nonzero, so a zero result lets the next reconnect run the check again.
                if (!startAppState.UserExistCalled)
                {
                    Task.Run(async () =>
                    {
                        var userTrial = await this.userService.GetTrialProjectState("");
                        startAppState.UserExistCalled = (userTrial.UserId != 0);
                    });

                }
            }
            else
            {
                //show alert - Neni pripojen k internetu
                DeltaUserDialogs.Toast(Resources.ResourceManager.GetString("sync_InternetDisconnected"));
                Connected = false;
                OnConnectionChange();
                DeltaDataUpdatedMessage updated = new DeltaDataUpdatedMessage(this, "ConnectivityDisconnected");
                MvxMessenger.Publish(updated);
            }
        }



        public JalvaTroState JalvaTroState
        {
            get
            {
                return _jalvaTroState;
            }
            set
            {
                SetProperty(ref _jalvaTroState, value);
            }
        }


        public bool Connected
        {
            get
            {
                return _Connected;
            }
            set
            {
                SetProperty(ref _Connected, value);
                // SetProperty raises PropertyChanged only when the value actually changes, but
                // ConnectionChange fires on every assignment.
                OnConnectionChange();
            }
        }

        public IMvxAsyncCommand ShowProjectSelector
        {
            get
            {
                // A new command is built each time this property is read.
                return new MvxAsyncCommand(async () => await DoShowProjectSelectorAsync());
            }
        }

        public async Task DoShowProjectSelectorAsync()
        {
            if (await AuthCredential.IsAuthenticated())
            {
                // Both buttons are disabled while the navigation is awaited and are enabled again
                // once the Navigate task completes.
                SelectProjectButtonEnabled = false;
                SelectDiaryButtonEnabled = false;
                await NavigationService.Navigate<ProjectsListViewModel>();
                SelectProjectButtonEnabled = true;
                SelectDiaryButtonEnabled = true;
            }
            else
            {
                await DeltaUserDialogs.ToastAsync(Resources.ResourceManager.GetString("common_NotLoggedIn"));
            }
        }
        public IMvxAsyncCommand ShowDiarySelector
        {
            get
            {
                return new MvxAsyncCommand(async () => await DoShowDiarySelector());
            }
        }

        public async Task DoShowDiarySelector()
        {
            if (await AuthCredential.IsAuthenticated())
            {
                // A diary list needs a selected project. Without one, the user gets an alert and
                // is sent to the project list instead, and the buttons are left unchanged.
                if (_jalvaTroState.Project != null)
                {
                    SelectProjectButtonEnabled = false;
                    SelectDiaryButtonEnabled = false;
                    // The selected project is passed to DiaryListViewModel inside DiaryListParams.
                    await NavigationService.Navigate<DiaryListViewModel, DiaryListParams>(new DiaryListParams(_jalvaTroState.Project));
                    SelectProjectButtonEnabled = true;
                    SelectDiaryButtonEnabled = true;
                }
                else
                {
                    await DeltaUserDialogs.AlertAsync(Resources.ResourceManager.GetString("project_NotSelected"));
                    await NavigationService.Navigate<ProjectsListViewModel>();
                }
            }
            else
            {
                await DeltaUserDialogs.ToastAsync(Resources.ResourceManager.GetString("common_NotLoggedIn"));
            }

        }

        public override async Task Initialize()
        {
            await base.Initialize();
            await InitViews();
        }

        public async Task InitViews()
        {
            try
            {
                // On Android, navigation waits one second before the menu and home views open.
                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
                {
                    await Task.Delay(1000);
                }
                await NavigationService.Navigate<MenuViewModel>();
                await NavigationService.Navigate<HomeViewModel>();
            }
            catch (Exception e)
            {
                await NavigationService.Navigate<MenuViewModel>();
                await NavigationService.Navigate<HomeViewModel>();
            }


        }

        public void ShowHome()
        {
            // The returned task is not awaited, so ShowHome returns before navigation completes
            // and navigation errors are not observed here.
            NavigationService.Navigate<HomeViewModel>();
        }

        public ICommand ShowAboutView
        {
            get
            {
                return new MvxAsyncCommand(async () => await DoShowAboutView());
            }
        }

        public async Task DoShowAboutView()
        {
            await NavigationService.Navigate<AboutViewModel>();
        }

        /// <summary>
        /// Re-raises PropertyChanged for JalvaTroState on SelectedProject or SelectedDiary
        /// messages, so bindings re-read the selection from the shared state object; all other
        /// values are ignored.
        /// </summary>
        public void OnDataUpdated(DeltaDataUpdatedMessage obj)
        {
            var whichData = obj.WhichData;

            switch (whichData)
            {
                case "SelectedProject":
                    RaisePropertyChanged(() => JalvaTroState);
                    break;
                case "SelectedDiary":
                    RaisePropertyChanged(() => JalvaTroState);
                    break;
                default:

                    break;
            }
        }

        protected virtual void OnConnectionChange()
        {
            // The null-conditional invoke means raising the event with no subscribers does
            // nothing.
            ConnectionChange?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnMessageReceived(DeltaDataUpdatedMessage obj)
        {
            // Reacts only to ConnectivityChanged; the ConnectivityConnected and
            // ConnectivityDisconnected messages that this class publishes do not match.
            if (obj.WhichData == "ConnectivityChanged")
            {
                // Writes the backing field directly, so only ConnectionChange is raised and
                // PropertyChanged for Connected is not.
                _Connected = ConnectivityService.IsConnected(false);
                OnConnectionChange();
            }
        }
    }
}
