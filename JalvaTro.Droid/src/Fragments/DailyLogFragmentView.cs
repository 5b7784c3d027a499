/*
 * Builds the daily log screen as a tabbed pager with one page per diary section, plus a toolbar
 * menu and two floating buttons that follow the view model's state. OnCreateView sorts the view
 * model's sections by Order and maps each section type to a page view and view model type. The
 * pager adapter is built from that list, and the tab strip is bound to the pager. OnPageSelected
 * loads a page's view model the first time the page is shown and switches which page view model is
 * marked visible. Menu item fields are filled by FindMenuItems when the menu is created or
 * prepared, and the property handlers that touch them depend on that having run. The
 * PropertyChanged subscription is added in OnResume and removed in OnPause, so view model changes
 * only reach the menu and buttons while the fragment is resumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Google.Android.Material.FloatingActionButton;
using Android.OS;
using Android.Views;
using System.ComponentModel;
using Serilog;
using Android.Content;
using Plugin.CurrentActivity;
using Google.Android.Material.Tabs;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.Utils;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using AndroidX.ViewPager.Widget;
using JalvaTro.Droid.Activities;
using Android.Runtime;
using AndroidX.AppCompat.View.Menu;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using JalvaTro.Droid.Classes;
using JalvaTro.Core.Services;
using Microsoft.AppCenter.Crashes;

namespace JalvaTro.Droid.Fragments
{
    /// <summary>
    /// Shown inside content_frame of the activity that hosts MainViewModel; the Register attribute
    /// fixes the Java class name Android sees for this fragment.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, true)]
    [Register("delta.mobile.droid.fragments.DailyLogFragmentView")]
    public class DailyLogFragmentView : BaseFragment<DailyLogFragmentViewModel>, View.IOnClickListener, ViewPager.IOnPageChangeListener, IBackButtonListener
    {
        /// <summary>
        /// Holds the same list object as ViewModel.Sections, sorted in place in OnCreateView, so
        /// the view model's list is reordered too. SetupTabIcons and OnPageSelected index it by tab
        /// position.
        /// </summary>
        private List<Section> Sections;
        /// <summary>
        /// Same list as fragments once OnCreateView has built it. It is also handed to the pager
        /// adapter, and OnPageSelected fills each entry's ViewModel lazily.
        /// </summary>
        private List<DeltaMvxFragmentPagerAdapter.FragmentInfo> _fragments;
        private FloatingActionButton fab;
        private FloatingActionButton fabDescription;
        private ViewPager viewPager;        
        /// <summary>
        /// Built fresh on each OnCreateView when the pager exists; it stays empty if the view model
        /// has no sections.
        /// </summary>
        List<DeltaMvxFragmentPagerAdapter.FragmentInfo> fragments;
        /// <summary>
        /// Last page reported by OnPageSelected. DecorateFAB uses it to index ViewModel.Sections,
        /// which is the same sorted list as Sections.
        /// </summary>
        int currentTab;
        /// <summary>
        /// These menu item fields stay null until FindMenuItems runs from OnCreateOptionsMenu or
        /// OnPrepareOptionsMenu.
        /// </summary>
        private IMenuItem MenuDayNoteItem;
        private IMenuItem MenuCopyIcon;
        IMenuItem MenuItemSearch;
        IMenuItem MenuItemCopyAll;
        private IMenuItem MenuItemNonWorkingDay;
        private IMenuItem MenuItemUserLock;
        private IMenuItem MenuCustom1Item;
        private IMenuItem MenuCustom2Item;
        private IMenuItem offlineMenuItem;
        /// <summary>
        /// Kept from OnCreateOptionsMenu so DownloadDayVisibility, SigningMenuItemsSetup and the
        /// toolbar-collapsed message can reach items outside the menu callbacks.
        /// </summary>
        private IMenu OptionsMenu;
        /// <summary>
        /// Resolved from the IoC container when the fragment is constructed; used to publish search
        /// messages from the search view.
        /// </summary>
        IMvxMessenger mvxMessenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

        /// <summary>
        /// Only logs; all setup happens in OnCreateView and the menu callbacks.
        /// </summary>
        public override void OnViewModelSet()
        {            
            Log.Debug("DailyLogFragmentView.OnViewModelSet #1");
        }

        /// <summary>
        /// Lets OnPageScrolled treat the first settled scroll report as a selection of page 0,
        /// because ViewPager does not call OnPageSelected for the page it starts on.
        /// </summary>
        private bool firstRun = true;

        /// <summary>
        /// Inflates the layout through the base class, then wires up the pager, tabs and both
        /// floating buttons. When the view model has no section list, a toast is shown and the
        /// pager and tabs are left unset, but the button listeners are still attached.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Log.Debug("DailyLogFragmentView.OnCreateView #1");
            View view = null;
            try
            {
                 view = base.OnCreateView(inflater, container, savedInstanceState);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "DailyLogFragmentView.OnCreateView #2");
                Crashes.TrackError(ex);
                // A single retry after logging and reporting the first failure. A second exception
                // is not caught and leaves OnCreateView.
                view = base.OnCreateView(inflater, container, savedInstanceState);
            }
            // Without this flag Android never calls the options menu callbacks below, and the menu
            // item fields stay null.
            HasOptionsMenu = true;

            viewPager = view.FindViewById<ViewPager>(Resource.Id.viewpager);
            Log.Debug("DailyLogFragmentView.OnCreateView #3");
            fab = view.FindViewById<FloatingActionButton>(Resource.Id.fab);
            Log.Debug("DailyLogFragmentView.OnCreateView #4");
            fabDescription = view.FindViewById<FloatingActionButton>(Resource.Id.fab_description);
            Log.Debug("DailyLogFragmentView.OnCreateView #5");
            if (viewPager != null)
            {
                fragments = new List<DeltaMvxFragmentPagerAdapter.FragmentInfo>();
                if(ViewModel?.Sections == null)
                {
                    Log.Debug("DailyLogFragmentView.OnCreateView #7");
                    Crashes.TrackError(new Exception("DailyLogFragmentView.OnCreateView section null"));
                    DeltaUserDialogs.Toast("Download section list error*");
                }
                else
                {
                    Sections = ViewModel.Sections;
                    Log.Debug("DailyLogFragmentView.OnCreateView #6");
                    // Re-sort the sections just in case it has been messed up somewhere
                    if (Sections != null)
                    {
                        // Ascending by Order; for example, sections with Order 3, 1, 2 become 1,
                        // 2, 3, and tab 0 then shows the Order 1 section.
                        Sections.Sort((c1, c2) => c1.Order.CompareTo(c2.Order));
                    }
                    // Each of the six handled section types gets a page with its own view and view
                    // model type, the section's ShortName as title, and this parent view model. A
                    // section of any other type gets no page.
                    foreach (Section section in Sections)
                    {
                        if(section.Type == SectionType.Weather)
                        {
                            fragments.Add(new DeltaMvxFragmentPagerAdapter.FragmentInfo(section.ShortName, typeof(DailyLog.WeatherDailyLogView), typeof(WeatherDailyLogViewModel), section, ViewModel));
                        }
                        else if (section.Type == SectionType.Labour)
                        {
                            fragments.Add(new DeltaMvxFragmentPagerAdapter.FragmentInfo(section.ShortName, typeof(DailyLog.LabourDailyLogView), typeof(LabourDailyLogViewModel), section, ViewModel));
                        }
                        else if (section.Type == SectionType.Plant)
                        {
                            fragments.Add(new DeltaMvxFragmentPagerAdapter.FragmentInfo(section.ShortName, typeof(DailyLog.PlantDailyLogView), typeof(PlantDailyLogViewModel), section, ViewModel));
                        }
                        else if (section.Type == SectionType.Material)
                        {
                            fragments.Add(new DeltaMvxFragmentPagerAdapter.FragmentInfo(section.ShortName, typeof(DailyLog.MaterialDailyLogView), typeof(MaterialDailyLogViewModel), section, ViewModel));
                        }
                        else if (section.Type == SectionType.Work)
                        {
                            fragments.Add(new DeltaMvxFragmentPagerAdapter.FragmentInfo(section.ShortName, typeof(DailyLog.WorkDailyLogView), typeof(WorkDailyLogViewModel), section, ViewModel));
                        }
                        else if (section.Type == SectionType.Other)
                        {
                            fragments.Add(new DeltaMvxFragmentPagerAdapter.FragmentInfo(section.ShortName, typeof(DailyLog.OtherDailyLogView), typeof(OtherDailyLogViewModel), section, ViewModel));
                        }
                    }

                    Log.Debug("DailyLogFragmentView.OnCreateView #8");
                    _fragments = fragments;
                    // The adapter creates page fragments through the child fragment manager, so
                    // the pages belong to this fragment rather than to the activity.
                    viewPager.Adapter = new DeltaMvxFragmentPagerAdapter(Activity, ChildFragmentManager, fragments);
                    Log.Debug("DailyLogFragmentView.OnCreateView #9");
                    // Registers this class so the pager reports scroll states and selections to
                    // OnPageScrollStateChanged, OnPageScrolled and OnPageSelected.
                    viewPager.AddOnPageChangeListener(this);
                    Log.Debug("DailyLogFragmentView.OnCreateView #10");
                    // Keeps up to eight pages on each side of the current one alive. With nine or
                    // fewer tabs, no page fragment is destroyed while swiping.
                    viewPager.OffscreenPageLimit = 8;
                    TabLayout tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabs);
                    Log.Debug("DailyLogFragmentView.OnCreateView #11");
                    if (tabLayout != null)
                    {
                        // Creates one tab per adapter page, so tab i matches page i and
                        // Sections[i]. SetupTabIcons must run after this, because TabCount is zero
                        // before.
                        tabLayout.SetupWithViewPager(viewPager);
                        Log.Debug("DailyLogFragmentView.OnCreateView #12");
                        SetupTabIcons(tabLayout, Sections);
                        Log.Debug("DailyLogFragmentView.OnCreateView #13");
                    }
                }
                if (fab != null)
                {
                    Log.Debug("DailyLogFragmentView.OnCreateView #14");
                    // A tap on the main button runs OnClick, which starts the active page's base
                    // action.
                    fab.SetOnClickListener(this);
                }
                if (fabDescription != null)
                {
                    Log.Debug("DailyLogFragmentView.OnCreateView #15");
                    // Casts the active page view model to the description type. OnResume sets
                    // DescriptionFabVisibility to true only when the active view model is of that
                    // type.
                    fabDescription.Click += async (s, e) =>
                    {
                        // handles the click listener
                        await (ViewModel.ActiveViewModel as DailyLogBaseViewModelWithDescription).ShowDescriptionViewModelAsync.ExecuteAsync();
                    };
                    Log.Debug("DailyLogFragmentView.OnCreateView #16");
                }
            }
            ShowHamburgerMenu = true;
            return view;
            
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            //Do not call anything but super.onViewCreated() here.
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
        }

        /// <summary>
        /// Gives each tab an icon by the type of the section at the same index. A type missing from
        /// the map leaves icon at its default of 0. The loop runs to TabCount and reads
        /// sections[i], so the list needs at least that many entries.
        /// </summary>
        private void SetupTabIcons(TabLayout tabLayout, List<Section> sections) {

            Dictionary<int, int> sectionTypeResourceDictionary = new Dictionary<int, int>
            {
                { (int)SectionType.Labour, Resource.Mipmap.ic_tab_people },
                { (int)SectionType.Material, Resource.Mipmap.ic_tab_items },
                { (int)SectionType.Other, Resource.Mipmap.ic_tab_info },
                { (int)SectionType.Plant, Resource.Mipmap.ic_tab_plant },
                { (int)SectionType.Weather, Resource.Mipmap.ic_tab_weather },
                { (int)SectionType.Work, Resource.Mipmap.ic_tab_location_icon }
            };
            for (int i = 0; i < tabLayout.TabCount; i++)
            {
                int icon;
                sectionTypeResourceDictionary.TryGetValue((int)sections[i].Type, out icon);
                tabLayout.GetTabAt(i).SetIcon(icon);
            }
        }

        /// <summary>
        /// Sets the main button's icon for the current tab: the weather add icon when the section
        /// at currentTab is a Weather section, the plain add icon otherwise. Nothing changes when
        /// there are no sections.
        /// </summary>
        private void DecorateFAB()
        {
            if (fab != null)
            {
                if (ViewModel?.Sections?.Count > 0)
                {
                    if (ViewModel.Sections[currentTab].Type == SectionType.Weather)
                    {
                        fab.SetImageResource(Resource.Mipmap.ic_add_weather);
                    }
                    else
                    {
                        fab.SetImageResource(Resource.Mipmap.ic_add);
                    }
                }
            }
        }
        /// <summary>
        /// Shows the empty description icon when the view model reports DescriptionFabEmpty, and
        /// the filled icon otherwise, as long as there is at least one section.
        /// </summary>
        private void DecorateDescriptionFAB()
        {
            if (fabDescription != null)
            {
                if (ViewModel?.Sections?.Count > 0)
                {
                    if (ViewModel.DescriptionFabEmpty)
                    {
                        fabDescription.SetImageResource(Resource.Mipmap.ic_description_empty);
                    }
                    else
                    {
                        fabDescription.SetImageResource(Resource.Mipmap.ic_description);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the toolbar title to the diary name and subscribes to view model changes. It then
        /// hides both buttons and recomputes their visibility from the active page view model. Any
        /// exception in that block is swallowed; for example, a null ActiveViewModel skips the rest
        /// of the block, but base.OnResume still runs.
        /// </summary>
        public override void OnResume()
        {
            (Activity as MainActivity)?.CollapsingToolbar?.SetTitle(ViewModel.JalvaTroState?.Diary?.Name);
            ViewModel.PropertyChanged += OnPropertyChanged;
            try
            {
                fab.Hide();
                fabDescription.Hide();
                DecorateFAB();
                // The handler subscribed just above reacts to FabVisibility and
                // DescriptionFabVisibility changes through FABSetup and DescriptionFabSetup, which
                // show the buttons again when wanted.
                ViewModel.FabVisibility = ViewModel.ActiveViewModel.GetFabVisibility();
                ViewModel.DescriptionFabVisibility = ViewModel.ActiveViewModel is DailyLogBaseViewModelWithDescription && (ViewModel.ActiveViewModel as DailyLogBaseViewModelWithDescription).GetDescriptionVisibility();
                
                // Sends MenuItemsVisibility through the handler by hand, which refreshes the
                // non-working day, download, signing, copy-all and search items in one call.
                OnPropertyChanged(this, new PropertyChangedEventArgs(nameof(ViewModel.MenuItemsVisibility)));
                SetNonWorkingDayTitle();
                SetUserLockTitle();

            }
            catch (Exception)
            {
                
            }
            base.OnResume();
        }

        public override void OnPause()
        {
            // Removing the handler here pairs with the subscription in OnResume. Without it, each
            // resume would add another copy and every change would be handled several times.
            base.OnPause();
            //Unregister PropertyChanged events
            ViewModel.PropertyChanged -= OnPropertyChanged;
        }

        /// <summary>
        /// Routes each view model property change to the matching menu or button update.
        /// MenuItemsVisibility falls through to the last branch and triggers all five refreshes
        /// there, while each specific visibility name triggers only its own refresh. A change to
        /// Day refreshes both titles and the day note icon.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DailyLogFragmentViewModel.CopyVisibility))
            {
                ToolbaMenuCopyIconSetup();
            }
            else if (e.PropertyName == nameof(DailyLogFragmentViewModel.ToolBarMenuItem1))
            {
                ToolbarMenuItem1Setup();
            }
            else if (e.PropertyName == nameof(DailyLogFragmentViewModel.ToolBarMenuItem2))
            {
              ToolbarMenuItem2Setup();
            }
            else if (e.PropertyName == nameof(ViewModel.FabVisibility))
            {
                FABSetup();
            }
            else if (e.PropertyName == nameof(ViewModel.DescriptionFabVisibility))
            {
                DescriptionFabSetup();
            }
            else if (e.PropertyName == nameof(ViewModel.UserLockVisibility))
            {
                UserLockVisibility();
            }
            else if (e.PropertyName == nameof(ViewModel.Day))
            {
                SetNonWorkingDayTitle();
                SetUserLockTitle();
                DayNoteIconSetup();
            }
            else if (e.PropertyName == nameof(ViewModel.ForceOffline))
            {
                // Depends on offlineMenuItem, so it only works after the options menu has been
                // created.
                offlineMenuItem.SetVisible(ViewModel.ForceOffline);
            }
            else 
            {
                if (e.PropertyName == nameof(ViewModel.NonWorkingDayVisibility) || e.PropertyName == nameof(ViewModel.MenuItemsVisibility))
                {
                  NonWorkingDayVisibility();
                }
                if (e.PropertyName == nameof(ViewModel.DownloadDayVisibility) || e.PropertyName == nameof(ViewModel.MenuItemsVisibility))
                {
                  DownloadDayVisibility();
                }
                if (e.PropertyName == nameof(ViewModel.DownloadForDigitalSignatureVisibility) ||
                    e.PropertyName == nameof(ViewModel.SignDayVisibility) || e.PropertyName == nameof(ViewModel.MenuItemsVisibility))
                {
                  SigningMenuItemsSetup();
                }
                if (e.PropertyName == nameof(ViewModel.CopyAllVisibility) || e.PropertyName == nameof(ViewModel.MenuItemsVisibility))
                {
                  CopyMenuItemVisibility();
                }
                if (e.PropertyName == nameof(ViewModel.MenuItemsVisibility))
                {
                  SearchMenuItemVisibility();
                }
            }
        }

        /// <summary>
        /// Shows the search item only when the active page allows searching. When it does not, the
        /// query is cleared, the view is iconified and the action view is collapsed, so no open
        /// search is left on a page that cannot search.
        /// </summary>
        private void SearchMenuItemVisibility()
        {
            if (ViewModel != null && ViewModel.ActiveViewModel != null && MenuItemSearch != null)
            {
                MenuItemSearch.SetVisible(ViewModel.ActiveViewModel.CanSearch);
                if(!ViewModel.ActiveViewModel.CanSearch)
                {
                    MenuItemSearch.ActionView.JavaCast<SearchView>().SetQuery("", false);
                    MenuItemSearch.ActionView.JavaCast<SearchView>().Iconified = true;
                    MenuItemSearch.CollapseActionView();
                }
            }
        }

        private void DownloadDayVisibility()
        {
            // Uses the stored OptionsMenu, so it needs OnCreateOptionsMenu to have run first.
            OptionsMenu.FindItem(Resource.Id.Download_Day).SetVisible(ViewModel.DownloadDayVisibility);
        }

        /// <summary>
        /// The item offers the opposite of the day's current state: on a non-working day it reads
        /// as the working-day action, and otherwise as the non-working-day action.
        /// </summary>
        private void SetNonWorkingDayTitle()
        {
            if (ViewModel != null && ViewModel.Day != null)
            {
                if (ViewModel.Day.NonWorkingDay)
                {
                    MenuItemNonWorkingDay.SetTitle(ViewModel["dailyLog_WorkingDay"]);
                }
                else
                {
                    MenuItemNonWorkingDay.SetTitle(ViewModel["dailyLog_NonWorkingDay"]);
                }
            }
        }

        /// <summary>
        /// Swaps both the title and the padlock icon to match ViewModel.UserLock, so the item
        /// always offers to unlock a locked day and to lock an unlocked one.
        /// </summary>
        private void SetUserLockTitle()
        {
            if (ViewModel != null)
            {
                if (ViewModel.UserLock)
                {
                    MenuItemUserLock.SetTitle(ViewModel["dailyLog_UnlockUserLock"]);
                    MenuItemUserLock.SetIcon(Resource.Mipmap.iconmonstrpadlock55422_96);
                }
                else
                {
                    MenuItemUserLock.SetTitle(ViewModel["dailyLog_LockUserLock"]);
                    MenuItemUserLock.SetIcon(Resource.Mipmap.iconmonstrpadlock55320_96);
                }
            }
        }

        /// <summary>
        /// Uses the empty edit icon only when both the public and the private note are null or
        /// empty; one filled note is enough for the normal icon.
        /// </summary>
        private void DayNoteIconSetup()
        {
            if (ViewModel != null && ViewModel.Day != null)
            {
                if (string.IsNullOrEmpty(ViewModel.Day.PublicNote) && string.IsNullOrEmpty(ViewModel.Day.PrivateNote))
                {
                    MenuDayNoteItem.SetIcon(Resource.Mipmap.ic_edit_empty);
                }
                else {
                    MenuDayNoteItem.SetIcon(Resource.Mipmap.ic_edit);
                }
            }
        }

        private void NonWorkingDayVisibility()
        {
            if (ViewModel != null)
            {
                MenuItemNonWorkingDay.SetVisible(ViewModel.NonWorkingDayVisibility);
            }
        }

        private void UserLockVisibility()
        {
            if (ViewModel != null)
            {
                MenuItemUserLock.SetVisible(ViewModel.UserLockVisibility);
            }
        }

        /// <summary>
        /// When the button is wanted, it is hidden, its icon is updated for the current tab, and it
        /// is shown again, so the icon changes between the two animations. When it is not wanted,
        /// it is hidden only if it is currently visible.
        /// </summary>
        private void FABSetup()
        {
            if (ViewModel.FabVisibility)
            {
                fab.Hide();
                DecorateFAB();
                fab.Show();
            }
            else if (fab.Visibility == ViewStates.Visible)
            {
                fab.Hide();
            }
        }
        /// <summary>
        /// Same hide, decorate and show sequence as FABSetup, applied to the description button and
        /// driven by DescriptionFabVisibility.
        /// </summary>
        private void DescriptionFabSetup()
        {

            if (ViewModel.DescriptionFabVisibility)
            {
                fabDescription.Hide();
                DecorateDescriptionFAB();
                fabDescription.Show();
            }
            else if (fabDescription.Visibility == ViewStates.Visible)
            {
                fabDescription.Hide();
            }
        }

        /// <summary>
        /// Enabled and visible always change together, so a hidden copy item cannot still be
        /// triggered.
        /// </summary>
        private void ToolbaMenuCopyIconSetup()
        {
            if (ViewModel != null)
            {
                if (ViewModel.CopyVisibility)
                {
                    MenuCopyIcon.SetEnabled(true);
                    MenuCopyIcon.SetVisible(true);
                }
                else
                {
                    MenuCopyIcon.SetEnabled(false);
                    MenuCopyIcon.SetVisible(false);
                }
            }
        }
        
        void CopyMenuItemVisibility() {
            if (ViewModel != null) {
                MenuItemCopyAll.SetVisible(ViewModel.CopyAllVisibility);
            }
        }

        /// <summary>
        /// A null ToolBarMenuItem1 gives a hidden, disabled item with an empty title. The icon is
        /// only replaced when a name is given, so an item with no icon name keeps whatever icon it
        /// had before. This item is shown in the toolbar when there is room.
        /// </summary>
        private void ToolbarMenuItem1Setup()
        {
            if (ViewModel != null)
            {
                MenuCustom1Item.SetVisible(ViewModel.ToolBarMenuItem1 != null && ViewModel.ToolBarMenuItem1.Visible);
                MenuCustom1Item.SetTitle(ViewModel.ToolBarMenuItem1 == null ? "" : ViewModel.ToolBarMenuItem1.Caption);
                MenuCustom1Item.SetEnabled(ViewModel.ToolBarMenuItem1 != null && ViewModel.ToolBarMenuItem1.Enabled);
                // Null or empty means no icon. If GetIdentifier finds
                // no drawable with that name it returns 0, and the item ends up with no icon.
                if (ViewModel.ToolBarMenuItem1 != null && !string.IsNullOrEmpty(ViewModel.ToolBarMenuItem1.Icon) && Context != null)
                {
                    int resourceId = Context.Resources.GetIdentifier(ViewModel.ToolBarMenuItem1.Icon, "drawable", Activity.PackageName);
                    MenuCustom1Item.SetIcon(resourceId);
                    MenuCustom1Item.SetShowAsAction(ShowAsAction.IfRoom);
                }
            }
        }

        /// <summary>
        /// Same rules as ToolbarMenuItem1Setup, except that an item with an icon is always kept in
        /// the overflow menu.
        /// </summary>
        private void ToolbarMenuItem2Setup()
        {
            if (ViewModel != null)
            {
                MenuCustom2Item.SetVisible(ViewModel.ToolBarMenuItem2 != null && ViewModel.ToolBarMenuItem2.Visible);
                MenuCustom2Item.SetTitle(ViewModel.ToolBarMenuItem2 == null ? "" : ViewModel.ToolBarMenuItem2.Caption);
                MenuCustom2Item.SetEnabled(ViewModel.ToolBarMenuItem2 != null && ViewModel.ToolBarMenuItem2.Enabled);

                if (ViewModel.ToolBarMenuItem2 != null && !string.IsNullOrEmpty(ViewModel.ToolBarMenuItem2.Icon) && Context != null)
                {
                    int resourceId = Context.Resources.GetIdentifier(ViewModel.ToolBarMenuItem2.Icon, "drawable", Activity.PackageName);
                    MenuCustom2Item.SetIcon(resourceId);
                    MenuCustom2Item.SetShowAsAction(ShowAsAction.Never);
                }
            }
        }

        /// <summary>
        /// Both the download-for-signature item and the upload-signed item follow
        /// DownloadForDigitalSignatureVisibility; Sign_Day follows SignDayVisibility on its own.
        /// </summary>
        void SigningMenuItemsSetup()
        {
            if (ViewModel != null)
            {
                OptionsMenu.FindItem(Resource.Id.Download_For_Digital_Signature_Day).SetVisible(ViewModel.DownloadForDigitalSignatureVisibility);
                OptionsMenu.FindItem(Resource.Id.Upload_Signed_Diary_Day).SetVisible(ViewModel.DownloadForDigitalSignatureVisibility);
                OptionsMenu.FindItem(Resource.Id.Sign_Day).SetVisible(ViewModel.SignDayVisibility);
            }
        }

        /// <summary>
        /// Looks up the item fields again in the menu being prepared, then refreshes titles, icons
        /// and the custom items. A null menu is skipped; this happens when the toolbar-collapsed
        /// message arrives before any menu has been created.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            if (menu != null)
            {
                base.OnPrepareOptionsMenu(menu);
                FindMenuItems(menu);
                SetNonWorkingDayTitle();
                SetUserLockTitle();
                DayNoteIconSetup();
                ToolbaMenuCopyIconSetup();
                ToolbarMenuItem1Setup();
                ToolbarMenuItem2Setup();
            }
        }

        /// <summary>
        /// Inflates the menu, shows icons in the overflow when the menu is a MenuBuilder, and
        /// stores the menu. It then sets localized titles, applies the initial visibility and
        /// attaches search handlers. Each call attaches new handlers to the search view of the
        /// newly inflated menu.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.dailylogitemmenu, menu);
            try {
                if (menu is MenuBuilder)
                {
                    (menu as MenuBuilder).SetOptionalIconsVisible(true);
                }    
            } catch (System.Exception) {
            }
            OptionsMenu = menu;

            new LayoutFieldsDictionary();

            FindMenuItems(menu);

            // Titles come from the view model's resource strings, so these lines replace any title
            // set in the menu resource.
            menu.FindItem(Resource.Id.Download_Day).SetTitle(ViewModel.GetResourceString("dailyLog_DownloadDayToPDF"));
            menu.FindItem(Resource.Id.Copy_Details).SetTitle(ViewModel.GetResourceString("dailyLog_Copy"));
            menu.FindItem(Resource.Id.Copy_Day_Details).SetTitle(ViewModel.GetResourceString("dailyLog_CopyAllDay"));
            menu.FindItem(Resource.Id.Search).SetTitle(ViewModel.GetResourceString("dailyLog_Search"));

            //Digital Signatures menus
            menu.FindItem(Resource.Id.Download_For_Digital_Signature_Day).SetTitle(ViewModel.GetResourceString("dailyLog_DownloadDayToPDFForDigitalSignature"));
            menu.FindItem(Resource.Id.Upload_Signed_Diary_Day).SetTitle(ViewModel.GetResourceString("dailyLog_UploadSignedPDF"));
            menu.FindItem(Resource.Id.Sign_Day).SetTitle(ViewModel.GetResourceString("dailyLog_SignDay"));

            SetNonWorkingDayTitle();
            SetUserLockTitle();
            NonWorkingDayVisibility();
            DownloadDayVisibility();
            SigningMenuItemsSetup();

            ViewModel.RaisePropertyChanged("CustomCommand1Visible");
            
            View actionView = MenuItemSearch.ActionView;
            var actualSearchView = actionView.JavaCast<SearchView>();
            // A submit publishes the query text to messenger subscribers as
            // SearchViewQuerySubmitted and hides the soft keyboard.
            actualSearchView.QueryTextSubmit += (sender, args) =>
            {
                var message = new DeltaDataUpdatedMessage(this, "SearchViewQuerySubmitted", actualSearchView.Query);
                mvxMessenger.Publish(message);
                (Activity as MainActivity)?.HideSoftKeyboard();

            };
            // Text edits publish nothing until the query becomes empty. At that point the same
            // message kind as a submit is published, carrying an empty string.
            actualSearchView.QueryTextChange += (sender, args) =>
            {
                if (actualSearchView.Query.Equals(""))
                {
                    var message = new DeltaDataUpdatedMessage(this, "SearchViewQuerySubmitted", "");
                    mvxMessenger.Publish(message);
                }
            };
            
            base.OnCreateOptionsMenu(menu, inflater);
        }
        /// <summary>
        /// Reacts to toolbar collapse and expand messages by adjusting the copy item, as the
        /// comments in each case describe.
        /// </summary>
        protected override void OnDeltaDataUpdatedMessage(DeltaDataUpdatedMessage obj)
        {
            switch (obj.WhichData)
            {
                case "ToolbarCollapsed":
                    // Here is to prevent the Copy Icon to appear when the toolbar is collapsed and we are in Weather Screen
                    OnPrepareOptionsMenu(OptionsMenu);
                    break;
                case "ToolbarExpanded":
                    //Here is to make sure that the Copy Icon is null when the toolbar is expanded and we are in Weather Screen
                    MenuCopyIcon.SetVisible(false);
                    break;
            }
        }

        /// <summary>
        /// Forwards each known menu item to its view model command. The result always comes from
        /// the base class, including for the items handled here.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.Day_Note_menu:
                    ViewModel.DayNoteCommand.Execute();
                    break;

                case Resource.Id.Copy_Details:
                    ViewModel.CopyClick.Execute();
                    break;

                case Resource.Id.Copy_Day_Details:
                    ViewModel.CopyAllClick.Execute();
                    break;

                case Resource.Id.Non_Working_Day_menu:
                    ViewModel.NonWorkingDayCommand.Execute();
                    break;

                case Resource.Id.User_Lock_menu:
                    ViewModel.UserLockCommand.Execute();
                    break;

                case Resource.Id.Download_Day:
                    ViewModel.DownloadDayClick.Execute();
                    break;

                case Resource.Id.Download_For_Digital_Signature_Day:
                    ViewModel.DownloadForDigitalSignatureCommand.Execute();
                    break;

                case Resource.Id.Upload_Signed_Diary_Day:
                    ViewModel.UploadSignedDiaryDayCommand.Execute();
                    break;

                case Resource.Id.Sign_Day:
                    ViewModel.SignDiaryDayCommand.Execute();
                    break;

                // Runs the command held by the custom item, the same object whose caption, icon
                // and state ToolbarMenuItem1Setup applied.
                case Resource.Id.Custom_Command_1:
                    ViewModel.ToolBarMenuItem1.Command.Execute();
                    break;

                case Resource.Id.Custom_Command_2:
                    ViewModel.ToolBarMenuItem2.Command.Execute();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// While the pager is dragged or settling, only the main button is hidden. Once it is idle
        /// again, both buttons are set up only if the main button is wanted, while the copy item is
        /// refreshed every time.
        /// </summary>
        public void OnPageScrollStateChanged(int state)
        {
            switch (state)
            {
                case ViewPager.ScrollStateIdle:
                    if (ViewModel.FabVisibility)
                    {
                        FABSetup();
                        DescriptionFabSetup();
                    }
                    ToolbaMenuCopyIconSetup();
                    break;
                case ViewPager.ScrollStateDragging:
                case ViewPager.ScrollStateSettling:
                    fab.Hide();
                    break;
            }
        }

        /// <summary>
        /// The first report with zero offset is taken as the initial page coming to rest, and it
        /// selects page 0 once. The selection clears firstRun, so later scrolls do nothing here.
        /// </summary>
        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
            if (firstRun && positionOffset == 0 && positionOffsetPixels == 0)
            {
                OnPageSelected(0);
                firstRun = false;
            }
        }

        /// <summary>
        /// Records the tab, updates the main button icon and marks the previous active page view
        /// model as not visible. The first time a page is shown, its view model is loaded by type
        /// through the MvvmCross loader and linked back to this parent view model. Then the page
        /// gets its section and is marked visible; for example, swiping to tab 2 sets currentTab to
        /// 2 and gives that page Sections[2].
        /// </summary>
        public void OnPageSelected(int position)
        {
            firstRun = false;
            currentTab = position;
            fab.Enabled = true;
            DecorateFAB();
            if (ViewModel.ActiveViewModel != null)
            {
                ViewModel.ActiveViewModel.VisibleToUser = false;
            }
            viewPager.SetCurrentItem(position, true);
            if (_fragments[position].ViewModel == null)
            {
                var request = new MvxViewModelRequest(_fragments[position].ViewModelType, null, null);
                _fragments[position].ViewModel = (DailyLogBaseViewModel) Mvx.IoCProvider.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null, null);
                _fragments[position].ViewModel.DailyLogFragmentViewModel = ViewModel;
                if (fab != null)
                {
                    fab.SetOnClickListener(this);
                }
            }
            _fragments[position].ViewModel.Section = Sections[position];
            _fragments[position].ViewModel.VisibleToUser = true;
        }

        /// <summary>
        /// Clears FABEnabled on the view model before running the active page's base action.
        /// </summary>
        public void OnClick(View v)
        {
            ViewModel.FABEnabled = false;
            ViewModel.ActiveViewModel.BaseActionCommand.Execute();
        }

        /// <summary>
        /// Layout resource this fragment supplies to its base class; OnCreateView looks up the
        /// pager, buttons and tabs in it.
        /// </summary>
        protected override int FragmentId => Resource.Layout.main_daily_log_view;

        /// <summary>
        /// Caches the menu items into fields for the other setup methods and immediately applies
        /// the offline item's visibility. It always returns true.
        /// </summary>
        protected bool FindMenuItems(IMenu menu)
        {
            MenuDayNoteItem = menu.FindItem(Resource.Id.Day_Note_menu);
            MenuCopyIcon = menu.FindItem(Resource.Id.Copy_Details);
            MenuItemCopyAll = menu.FindItem(Resource.Id.Copy_Day_Details);
            MenuItemSearch = menu.FindItem(Resource.Id.Search);
            MenuItemNonWorkingDay = menu.FindItem(Resource.Id.Non_Working_Day_menu);
            MenuItemUserLock = menu.FindItem(Resource.Id.User_Lock_menu);
            MenuDayNoteItem = menu.FindItem(Resource.Id.Day_Note_menu);
            MenuCustom1Item = menu.FindItem(Resource.Id.Custom_Command_1);
            MenuCustom2Item = menu.FindItem(Resource.Id.Custom_Command_2);
            offlineMenuItem = menu.FindItem(Resource.Id.Offline_Mode);
            offlineMenuItem.SetVisible(ViewModel.ForceOffline);
            return true;
        }


        /// <summary>
        /// Awaits navigation to HomeViewModel through the view model's navigation service.
        /// </summary>
        public async Task OnBackPressed()
        {
            // Backbutton pressed, do the same that when the user click on the arrow from the main toolbar
            await ViewModel.navigationService.Navigate<HomeViewModel>();
        }
    }
}
