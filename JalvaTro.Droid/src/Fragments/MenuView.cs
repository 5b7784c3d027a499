/*
 * Navigation drawer fragment placed in MainViewModel's navigation frame. It inflates a bound menu
 * layout, sets localized item titles through MenuViewModel, and turns menu taps into view-model
 * commands. OnNavigationItemSelected tracks the checked item and hands its id to Navigate, which
 * closes the drawer, waits briefly, then runs the matching command. The offline toggle and the
 * diary item follow view-model state. The toggle's title and icon are refreshed after switching,
 * and the diary item's visibility follows SelectedDiary changes only between OnResume and OnPause.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using JalvaTro.Core;
using JalvaTro.Core.ViewModels;
using JalvaTro.Droid.Activities;
using Google.Android.Material.Navigation;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using System;
using System.Threading.Tasks;

namespace JalvaTro.Droid.Fragments
{
    [Register("MenuView")]
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.navigation_frame)]
    public class MenuView : MvxFragment<MenuViewModel>, NavigationView.IOnNavigationItemSelectedListener
    {        
        /// <summary>
        /// Kept from OnCreateView so that Navigate and OnPropertyChanged can look up menu items
        /// later.
        /// </summary>
        NavigationView _navigationView;
        /// <summary>
        /// Last item marked checked, used to uncheck it when a different item is chosen; null until
        /// the first selection.
        /// </summary>
        IMenuItem _previousMenuItem;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Inflated through the binding layer with no parent, so the layout's bindings attach
            // to MenuViewModel.
            View view = this.BindingInflate(Resource.Layout.fragment_menu, null);

            _navigationView = view.FindViewById<NavigationView>(Resource.Id.navigationView);

            _navigationView.SetNavigationItemSelectedListener(this);

            // Home, client, signature and diary are made non-checkable; the client item keeps the
            // title from the menu layout.
            var item = _navigationView.Menu.FindItem(Resource.Id.home);
            item.SetTitle(ViewModel.GetResourceString("project_SelectProject"));
            item.SetCheckable(false);

            item = _navigationView.Menu.FindItem(Resource.Id.client);
            item.SetCheckable(false);

            item = _navigationView.Menu.FindItem(Resource.Id.signature);
            item.SetTitle(ViewModel.GetResourceString("navdrawer_menu_signature"));
            item.SetCheckable(false);

            item = _navigationView.Menu.FindItem(Resource.Id.diary);
            item.SetTitle(ViewModel.GetResourceString("diary_DiaryDocuments"));
            item.SetCheckable(false);

            item = _navigationView.Menu.FindItem(Resource.Id.logout);
            item.SetTitle(ViewModel.GetResourceString("navdrawer_menu_logout"));

            item = _navigationView.Menu.FindItem(Resource.Id.log);
            item.SetTitle(ViewModel.GetResourceString("navdrawer_menu_send_log"));

            item = _navigationView.Menu.FindItem(Resource.Id.settings);
            item.SetTitle(ViewModel.GetResourceString("navdrawer_menu_settings"));

            item = _navigationView.Menu.FindItem(Resource.Id.tickets);
            item.SetTitle(ViewModel.GetResourceString("navdrawer_menu_tickets"));
            // The tickets item stays hidden unless the company setting turns that module on.
            if (!JalvaTroCompanySettings.TicketsModuleActive)
                item.SetVisible(false);

            item = _navigationView.Menu.FindItem(Resource.Id.help);
            item.SetTitle(ViewModel.GetResourceString("navdrawer_menu_help"));
            // The offline toggle's title, visibility and cloud icon all come from the view model;
            // Navigate repeats the title and icon update after switching.
            item = _navigationView.Menu.FindItem(Resource.Id.forceOffline);
            item.SetTitle(ViewModel.ForceOfflineText);
            item.SetVisible(ViewModel.ForceOfflineVisibility);

            if (ViewModel.ForceOffline)
                item.SetIcon(Resource.Drawable.ic_cloud_off);
            else
                item.SetIcon(Resource.Drawable.ic_cloud_done);

            // Diary shows only when the shared state holds a diary; OnPropertyChanged repeats this
            // check when SelectedDiary changes.
            item = _navigationView.Menu.FindItem(Resource.Id.diary);
            item.SetVisible(ViewModel.JalvaTroState.Diary != null);

            return view;
        }

        public bool OnNavigationItemSelected(IMenuItem item)
        {
            // The previous item is unchecked only when a different one is picked, and the new item
            // is then checked and remembered.
            if (item != _previousMenuItem)
                _previousMenuItem?.SetChecked(false);

            item.SetChecked(true);
            _previousMenuItem = item;

            // Navigate is started and the listener returns true at once, so the tapped item is
            // treated as selected.
            Navigate(item.ItemId);

            return true;
        }

        /// <summary>
        /// Closes the drawer first and waits 250 ms before running a command, so the close
        /// animation can play before another screen opens.
        /// </summary>
        private async Task Navigate(int itemId)
        {
            ((MainActivity)Activity).DrawerLayout.CloseDrawers();
            await Task.Delay(TimeSpan.FromMilliseconds(250));

            switch (itemId)
            {
                case Resource.Id.home:
                    ViewModel.ShowHomeCommand.Execute();
                    break;

                case Resource.Id.logout:
                    ViewModel.LogoutCommandAsync.Execute();
                    break;

                case Resource.Id.settings:
                    ViewModel.ShowSettingsCommand.Execute();
                    break;

                case Resource.Id.client:
                    // The about and diary commands are awaited; the other commands are started
                    // with Execute.
                    await ViewModel.ShowAboutCommand.ExecuteAsync();
                    break;

                case Resource.Id.signature:
                    ViewModel.SignatureManagerCommand.Execute();
                    break;

                case Resource.Id.tickets:
                    ViewModel.OpenTicketsCommand.Execute();
                    break;

                case Resource.Id.diary:
                    await ViewModel.DiaryDocumetsCommand.ExecuteAsync();
                    break;

                case Resource.Id.help:
                    ViewModel.ShowHelpCommand.Execute();
                    break;

                // After the switch, the title and icon are read back from the view model so the
                // menu shows the new offline state.
                case Resource.Id.forceOffline:
                    ViewModel.SwitchOfflineCommand.Execute();
                    var item = _navigationView.Menu.FindItem(Resource.Id.forceOffline);
                    item.SetTitle(ViewModel.ForceOfflineText);
                    if (ViewModel.ForceOffline)
                        item.SetIcon(Resource.Drawable.ic_cloud_off);
                    else
                        item.SetIcon(Resource.Drawable.ic_cloud_done);
                    break;
            }
        }
        
        /// <summary>
        /// Reacts only to SelectedDiary, and re-reads diary visibility from the shared state rather
        /// than from the event sender.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedDiary")
            {
                var item = _navigationView.Menu.FindItem(Resource.Id.diary);
                item.SetVisible(ViewModel.JalvaTroState.Diary != null);
            }
        }

        public override void OnResume()
        {
            // Subscribed here and removed in OnPause, so property updates reach the menu only
            // while the fragment is resumed.
            ViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnPropertyChanged);
            base.OnResume();
        }

        public override void OnPause()
        {
            base.OnPause();
            // A new delegate for the same method and instance compares equal, so this removes the
            // handler added in OnResume.
            ViewModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnPropertyChanged);
        }
    }
}
