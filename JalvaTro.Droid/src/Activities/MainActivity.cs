/*
 * Hosts MainViewModel as the app's main screen. On creation it sets up a toolbar with a navigation
 * drawer and a collapsing app bar whose two header buttons open the project and diary selectors.
 * Back presses close the drawer, go to the content fragment, or need a second press to exit; the
 * backPressedOnce flag set there is cleared by every touch in DispatchTouchEvent. While the
 * activity is resumed, the app bar's scrim colour follows the view model's connection state.
 * Methods marked Export are reachable from Java by name; they write settings and credentials,
 * switch connectivity, or publish messenger messages.
 */
using System;
using Android.App;
using Android.App.Admin;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Acr.UserDialogs;
using ActionBarDrawerEventArgs = MvvmCross.Platforms.Android.Views.AppCompat.ActionBarDrawerEventArgs;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using Java.Interop;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.AppCompat;
using MvvmCross.Plugin.Messenger;
using Xamarin.Essentials;
using Xamarin.Auth;
using Google.Android.Material.AppBar;
using Google.Android.Material.Navigation;
using JalvaTro.Core;
using JalvaTro.Core.ApiService.Auth;
using JalvaTro.Core.ViewModels;
using Mvx = MvvmCross.Mvx;
using DeltaDrawable = JalvaTro.Droid.Resource.Drawable;
using DeltaMenu = JalvaTro.Droid.Resource.Menu;
using Plugin.Settings.Abstractions;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Properties;
using JalvaTro.Core.ApiService;
using JalvaTro.Core.Utils;
using System.Diagnostics;
using JalvaTro.Core.Classes;

namespace JalvaTro.Droid.Activities
{
    /// <summary>
    /// SingleTop delivers a new intent for an instance already on top to that instance instead of
    /// stacking another. The intent filter answers view intents for https URLs with the given host.
    /// </summary>
    [Activity(Name = "delta.mobile.droid.activities.MainActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize, Theme = "@style/MyTheme",
          LaunchMode = LaunchMode.SingleTop, NoHistory = false)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryLauncher }, DataScheme = "https", DataHost = "com.elterel.buildary_onlinex")]
    [MvxActivityPresentation]
    public class MainActivity : MvxActivity<MainViewModel>, View.IOnClickListener
    {
        // Stays null when the layout has no drawer_layout; OnBackPressed checks for that.
        public DrawerLayout DrawerLayout;
        public MvvmCross.Platforms.Android.Views.AppCompat.MvxActionBarDrawerToggle DrawerToggle { get; private set; }
        public AndroidX.AppCompat.Widget.Toolbar Toolbar { get; private set; }
        public CollapsingToolbarLayout CollapsingToolbar { get; private set; }
        protected AppBarLayout AppBarLayout { get; private set; }
        protected IMenu ToolbarMenu { get; private set; }
        // Armed by the first back press that nothing else handles. A second back press while it is
        // set finishes the activity.
        protected bool backPressedOnce { get; private set; }
        static public int currentTheme = 2131820807;
        private bool _toolbarCollapsed;
        // DispatchTouchEvent reads this as the app bar's vertical offset.
        private int appBarY;

        protected override void OnCreate(Bundle bundle)
        {
            // GetInt returns -1 when the intent has no ProjectId extra.
            var extras = Intent.Extras;

            if (Intent.Extras != null)
            {
                int intProjectId = extras.GetInt("ProjectId", -1);
            }

            // The MvvmCross setup is initialized before base.OnCreate, so the framework is ready
            // when the Mvx base class builds the activity.
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();

            base.OnCreate(bundle);

            // Xamarin.Essentials needs the current activity and bundle before its APIs are used.
            Platform.Init(this, bundle);

            // The theme has to be set before SetContentView, because views take their styling from
            // the theme active when they are inflated.
            if (JalvaTroCompanySettings.IsDRALETOTestCompany)
            {
                // Set AppTheme
                SetTheme(Resource.Style.DRALETOTheme);
            }

            // Allows vector tools to be tinted and used in buttons and other controls
            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            SetContentView(Resource.Layout.activity_main);

            // FindViewById returns null for ids not in activity_main, which is why the blocks
            // below check each view first.
            DrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            Toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            CollapsingToolbar = FindViewById<CollapsingToolbarLayout>(Resource.Id.collapsing_toolbar);
            AppBarLayout = FindViewById<AppBarLayout>(Resource.Id.appBarLayout);

            // The two header buttons are wired only when the layout has an app bar.
            if (AppBarLayout != null)
            {
                FindViewById<Button>(Resource.Id.btnawq58wv3v3).SetOnClickListener(this);
                FindViewById<Button>(Resource.Id.btnbiooespe).SetOnClickListener(this);
            }

            if (Toolbar != null)
            {
                // The toolbar becomes the action bar. Enabling home-as-up shows the navigation
                // button, whose taps arrive in OnOptionsItemSelected as Android.Resource.Id.Home.
                SetSupportActionBar(Toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);

                if (CollapsingToolbar != null)
                {
                    // The collapsing title is a single space. The header texts come instead from
                    // the core resource manager, which returns null for a missing key.
                    CollapsingToolbar.SetTitle(" ");
                    FindViewById<TextView>(Resource.Id.txt1).Text = JalvaTro.Core.Properties.Resources.ResourceManager.GetString("navdrawer_Project");
                    FindViewById<TextView>(Resource.Id.txt2).Text = JalvaTro.Core.Properties.Resources.ResourceManager.GetString("navdrawer_Diary");
                }

                // The toggle ties the drawer to the toolbar's navigation button; the two string
                // resources describe the open and closed states.
                DrawerToggle = new MvxActionBarDrawerToggle(
                    this,
                    DrawerLayout,
                    Toolbar,
                    Resource.String.drawer_toggle_open,
                    Resource.String.drawer_toggle_close);

                DrawerToggle.DrawerOpened += (sender, e) =>
                {
                    HideSoftKeyboard();
                };

                // The toggle must be registered as a drawer listener to receive open and close
                // callbacks, including the keyboard hiding above.
                DrawerLayout.AddDrawerListener(DrawerToggle);
                // SyncState makes the toolbar indicator match the drawer's current state.
                DrawerToggle.SyncState();
            }

            // set up user dialogs
            UserDialogs.Init(() => Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity);

            CheckForUpdates();

            // The receiver is registered with this activity as context for broadcasts carrying
            // that action string.
            JalvaTroDroidProjectReciever reciever = new JalvaTroDroidProjectReciever();
            IntentFilter iF = new IntentFilter("BUILDARY_DIARY_SWITCH_PROJECT");
            RegisterReceiver(reciever, iF);

        }

        #region SetMovile Data        
        // Calls TelephonyManager.setDataEnabled(boolean) through Java reflection, finding the
        // method by name and by its boolean parameter type. Setting Accessible allows the call
        // even if the method is not public. A missing method or any other Java exception is
        // printed and swallowed, so the caller cannot tell whether it worked.
        public static void SetMobileDataEnabled(Context paramContext, bool on)
        {
            try
            {
                TelephonyManager TM = (TelephonyManager)paramContext.GetSystemService(Context.TelephonyService);
                Java.Lang.Class[] arBooleanClass = new Java.Lang.Class[1];
                arBooleanClass[0] = Java.Lang.Boolean.Type;
                Java.Lang.Reflect.Method method = TM.Class.GetMethod("setDataEnabled", arBooleanClass);
                method.Accessible = true;
                method.Invoke(TM, Java.Lang.Boolean.ValueOf(on));
                return;
            }
            catch (Java.Lang.NoSuchMethodException localNoSuchMethodException)
            {
                localNoSuchMethodException.PrintStackTrace();
                return;
            }
            catch (Java.Lang.Exception localException)
            {
                localException.PrintStackTrace();
            }
        }
        // Calls ConnectivityManager.getMobileDataEnabled() by reflection with an empty parameter
        // list and converts the Java result to bool. Any Java exception yields false, so false
        // means either disabled or lookup failed.
        public static bool GetMobileDataEnabled(Context paramContext)
        {
            try
            {
                ConnectivityManager CM = (ConnectivityManager)paramContext.GetSystemService(Context.ConnectivityService);
                Java.Lang.Class[] arTrueClass = new Java.Lang.Class[0];
                bool result = (Boolean)CM.Class.GetMethod("getMobileDataEnabled", arTrueClass).Invoke(CM);
                return result;
            }
            catch (Java.Lang.Exception localException)
            {
                localException.PrintStackTrace();
                return false;
            }
        }
        #endregion

        // The home (hamburger) button opens the start drawer and returns false. Every other item
        // is left to the base class.
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.DrawerLayout.OpenDrawer(GravityCompat.Start);

            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }
            return false;
        }

        // The order sets priority: an open drawer closes first, then a back-listening fragment
        // gets the press. Otherwise the first press warns with a toast and the next press exits.
        public override void OnBackPressed()
        {
            // if the top fragment on the stack is monitoring back presses then let it handle it
            var fragment = this.SupportFragmentManager.FindFragmentById(Resource.Id.frameLayout_content) as Fragments.IBackButtonListener;

            // The 'as' cast gives null when no fragment is in frameLayout_content or it does not
            // implement IBackButtonListener.
            if (DrawerLayout != null && DrawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                DrawerLayout.CloseDrawers();
            }
            else if (fragment != null)
            {
                // The returned Task is discarded, so this method does not wait for the fragment's
                // handling to finish.
                _ = fragment.OnBackPressed();
            }
            else if (backPressedOnce)
            {
                this.Finish();
            }
            else
            {
                // Any touch before the next back press clears this flag in DispatchTouchEvent, so
                // exiting needs two back presses with no touch in between.
                backPressedOnce = true;
                // pop a toast on the UI thread to warn the user to press back again to close the app
                Toast.MakeText(this, ViewModel.GetResourceString("home_CloseOnBackPressed"), ToastLength.Short).Show();
                return;
            }
        }

        // With no focused view there is no window token to hide the keyboard from. After hiding,
        // focus is cleared so the field does not reopen it.
        public void HideSoftKeyboard()
        {
            if (this.CurrentFocus == null)
            {
                return;
            }

            InputMethodManager inputMethodManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(this.CurrentFocus.WindowToken, HideSoftInputFlags.None);

            this.CurrentFocus.ClearFocus();
        }

        public void ChangeTheme(int newid)
        {
        }

        // Both buttons collapse the app bar before running their view-model command. Clicks from
        // any other view id fall through the switch and do nothing.
        public void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.btnawq58wv3v3:
                    {
                        AppBarLayout.SetExpanded(false);

                        ViewModel.ShowProjectSelector.Execute(null);
                        break;
                    }

                case Resource.Id.btnbiooespe:
                    {
                        AppBarLayout.SetExpanded(false);

                        ViewModel.ShowDiarySelector.Execute(null);
                        break;
                    }
            }
        }

        void CheckForUpdates()
        {

        }

        void UnregisterManagers()
        {

        }

        // The handler is attached here and detached in OnPause, so it is subscribed exactly once
        // per resume. It is also called once right away so the scrim colour shows the current
        // state before any change event.
        protected override void OnResume()
        {
            var extras = Intent.Extras;

            if (Intent.Extras != null)
            {
                int intProjectId = extras.GetInt("ProjectId", -1);
            }

            base.ViewModel.ConnectionChange += ConnectionChange;

            ConnectionChange(this, null);

            base.OnResume();

            // Xamarin.Essentials is told the activity resumed, with a null intent.
            Xamarin.Essentials.Platform.OnResume(null);
        }

        protected override void OnPause()
        {
            base.ViewModel.ConnectionChange -= ConnectionChange;

            base.OnPause();
        }

        // The base class is torn down before UnregisterManagers runs.
        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnregisterManagers();
        }

        // Saves an Account whose only property is the given access_token through the resolved
        // IAuthCredential. It then toasts the token and returns it unchanged.
        [Export("AuthBackdoor")]
        public string AuthBackdoor(string token)
        {
            IAuthCredential authCredential = Mvx.IoCProvider.Resolve<IAuthCredential>();
            // use default account instead of log in form
            Account auth = new Account();
            auth.Properties.Add("access_token", token);
            authCredential.Save(auth);

            DeltaUserDialogs.Toast(token);

            return token;
        }

        // Stores the string under pref_api_server_url in the resolved settings and echoes it back.
        [Export("ApiServerConfigBackdoor")]
        public string ApiServerConfigBackdoor(string apiUrl)
        {
            ISettings settings = Mvx.IoCProvider.Resolve<ISettings>();
            settings.AddOrUpdateValue("pref_api_server_url", apiUrl, null);

            return apiUrl;
        }

        // Stores the string under pref_auth_server_url in the resolved settings and echoes it
        // back.
        [Export("AuthServerConfigBackdoor")]
        public string AuthServerConfigBackdoor(string authUrl)
        {
            ISettings settings = Mvx.IoCProvider.Resolve<ISettings>();
            settings.AddOrUpdateValue("pref_auth_server_url", authUrl, null);

            return authUrl;
        }

        // Stores the string under pref_auth_server_access_token_url in the resolved settings and
        // echoes it back.
        [Export("AccesTokenServerConfigBackdoor")]
        public string AccesTokenServerConfigBackdoor(string accUrl)
        {
            ISettings settings = Mvx.IoCProvider.Resolve<ISettings>();
            settings.AddOrUpdateValue("pref_auth_server_access_token_url", accUrl, null);

            return accUrl;
        }

        // Does the same as the project header button: collapses the app bar, then runs
        // ShowProjectSelector.
        [Export("SelectProjectBackdoor")]
        public string SelectProjectBackdoor()
        {
            AppBarLayout.SetExpanded(false);
            ViewModel.ShowProjectSelector.Execute(null);
            return "select project";
        }

        [Export("LogPathBackdoor")]
        public string LogPathBackdoor()
        {
            return "select project";
        }

        // Looks the key up in the core resource manager, which returns null for an unknown key.
        [Export("GetResourceStringBackdoor")]
        public string GetResourceStringBackdoor(string resSring)
        {
            return JalvaTro.Core.Properties.Resources.ResourceManager.GetString(resSring);
        }

        // Sets ForceOffline first, then publishes a ConnectivityChanged message so subscribers
        // re-read the connectivity state. It returns an empty string.
        [Export("SwitchOfflineBackdoor")]
        public string SwitchOfflineBackdoor(bool offline)
        {
            ConnectivityService connectivityService = Mvx.IoCProvider.Resolve<ConnectivityService>();
            connectivityService.ForceOffline = offline;

            IMvxMessenger _messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
            DeltaDataUpdatedMessage deltaDataUpdatedMessage = new DeltaDataUpdatedMessage(this, "ConnectivityChanged");
            _messenger.Publish(deltaDataUpdatedMessage);

            return "";
        }

        [Export("GetLogBackdoor")]
        public string GetLogBackdoor()
        {
            ILog log = Mvx.IoCProvider.Resolve<ILog>();
            return log.GetLog();
        }

        // The value is stored as a bool. bool.Parse accepts "true" or "false" in any case, with
        // surrounding whitespace. Any other text throws FormatException and null throws
        // ArgumentNullException, and neither is caught here.
        [Export("SetPreferenceBackdoor")]
        public void SetPreferenceBackdoor(string key, string value)
        {
            ISettings settings = Mvx.IoCProvider.Resolve<ISettings>();
            settings.AddOrUpdateValue(key, bool.Parse(value), null);
            return;
        }

        // Turns Wi-Fi on, then calls ConnectivityManager.setMobileDataEnabled with false through
        // reflection. Any exception, including a missing method, is swallowed.
        [Export("ConnectionActivity")]
        public void ConnectionActivity(bool state)
        {
            try
            {
                // Turn Wi-Fi on first.
                Android.Net.Wifi.WifiManager WM = (Android.Net.Wifi.WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService);
                WM.SetWifiEnabled(true);

                Android.Content.Context paramContext = Android.App.Application.Context;
                ConnectivityManager CM = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
                Java.Lang.Class[] arBooleanClass = { null };
                arBooleanClass[0] = Java.Lang.Boolean.Type;
                Java.Lang.Reflect.Method method = CM.Class.GetMethod("setMobileDataEnabled", arBooleanClass);
                method.Accessible = true;
                method.Invoke(CM, new Java.Lang.Object[] { false });
                return;
            }
            catch (Exception)
            {
            }
        }

        // Publishes a msg_UpdateEntryOnServer message to messenger subscribers. Failures resolving
        // or publishing are swallowed and the result is always an empty string.
        [Export("UpdateServerEntryMessage")]
        public string UpdateServerEntryMessage(int index)
        {
            try
            {
                IMvxMessenger _messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
                DeltaDataUpdatedMessage deltaDataUpdatedMessage = new DeltaDataUpdatedMessage(this, "msg_UpdateEntryOnServer");
                _messenger.Publish(deltaDataUpdatedMessage);
            }
            catch
            {
                
            }

            return "";
        }

        // Publishes a msg_NonWorkingDay message. As above, errors are swallowed and an empty
        // string is returned.
        [Export("SetNonWorkingDayMessage")]
        public string SetNonWorkingDayMessage()
        {
            try
            {
                IMvxMessenger _messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
                DeltaDataUpdatedMessage deltaDataUpdatedMessage = new DeltaDataUpdatedMessage(this, "msg_NonWorkingDay");
                _messenger.Publish(deltaDataUpdatedMessage);
            }
            catch
            {

            }

            return "";
        }

        // Publishes a msg_SetDiaryDayUserLock message. Errors are swallowed and an empty string is
        // returned.
        [Export("SetUserLockMessage")]
        public string SetUserLockMessage()
        {
            try
            {
                IMvxMessenger _messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
                DeltaDataUpdatedMessage deltaDataUpdatedMessage = new DeltaDataUpdatedMessage(this, "msg_SetDiaryDayUserLock");
                _messenger.Publish(deltaDataUpdatedMessage);
            }
            catch
            {

            }

            return "";
        }

        // Publishes a msg_AddAttachment message. Errors are swallowed and an empty string is
        // returned.
        [Export("AddAttachmentMessage")]
        public string AddAttachmentMessage()
        {
            try
            {
                IMvxMessenger _messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
                DeltaDataUpdatedMessage deltaDataUpdatedMessage = new DeltaDataUpdatedMessage(this, "msg_AddAttachment");
                _messenger.Publish(deltaDataUpdatedMessage);
            }
            catch
            {

            }

            return "";
        }

        // Permission results go to Plugin.Permissions before the base class, so requests made
        // through that plugin can complete.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Resolves a theme colour attribute to tint the collapsed toolbar: colorAccent when
        // Connected is true, colorWarning otherwise. With reference resolution on, TypedValue.Data
        // holds the resolved colour value.
        void ConnectionChange(object sender, EventArgs e)
        {
            TypedValue typedValue;
            if (ViewModel.Connected == true)
            {
                typedValue = new TypedValue();
                Theme.ResolveAttribute(Resource.Attribute.colorAccent, typedValue, true);
                CollapsingToolbar.SetContentScrimColor(new Android.Graphics.Color(typedValue.Data));
            }
            else
            {
                typedValue = new TypedValue();
                Theme.ResolveAttribute(Resource.Attribute.colorWarning, typedValue, true);
                CollapsingToolbar.SetContentScrimColor(new Android.Graphics.Color(typedValue.Data));
            }

        }

        // Because of the declared ConfigurationChanges, rotation and keyboard changes arrive here
        // instead of recreating the activity.
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        // Every touch clears backPressedOnce. The visible display frame's top is subtracted from
        // RawY to measure from the window's visible top. The threshold is the toolbar height minus
        // the absolute app bar offset: with height 600 and appBarY -200 it is 400, so a finger
        // down at 450 collapses the app bar. The event is still dispatched normally.
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            Rect r = new Rect();
            this.Window.DecorView.GetWindowVisibleDisplayFrame(r);

            // if the user starts dragging then they've declared they're not leaving.
            backPressedOnce = false;

            var abs_y = Math.Abs(appBarY);
            var toolbarHeightTouchOff = CollapsingToolbar.Height - abs_y;

            if (ev.Action == MotionEventActions.Down && ev.RawY - r.Top > toolbarHeightTouchOff)
            {
                AppBarLayout.SetExpanded(false);
            }

            return base.DispatchTouchEvent(ev);
        }

        // Compares against the DevicePolicyManager encryption status values. Unsupported and
        // inactive return false; activating and every active status count as encrypted.
        public bool IsEncrypted(Context context)
        {
            DevicePolicyManager dpm = (DevicePolicyManager)context.GetSystemService(Context.DevicePolicyService);

            if (dpm.StorageEncryptionStatus > EncryptionStatus.Inactive)
            {
                return true;
            }

            return false;
        }
    }
}
