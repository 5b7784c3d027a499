/*
 * Hosts the Android screens for editing a daily-log section. Once its view model is set, the
 * generic base activity titles the toolbar with the section name and collects the layout's field
 * view ids into _fieldsDictionary. It then hides, captions and vertically orders those views to
 * follow the section's field list. While resumed it listens to the view model, so the toolbar
 * colour tracks the connection state and the save item tracks ReadOnly, and OnPause removes both
 * handlers. DailyLogDescriptionView is a separate activity on BaseView that repeats the same
 * toolbar, menu and connection handling for its own layout.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using GalroVan.Data.Models;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using JalvaTro.Droid.Classes;
using JalvaTro.Droid.Views;
using Google.Android.Material.TextField;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Binding;
using MvvmCross.Commands;
using MvvmCross.DroidX.Material;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Plugin.Permissions;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using static Android.Views.View;
using View = Android.Views.View;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace JalvaTro.Droid.Fragments.DailyLog
{
    /// <summary>
    /// Base for section activities. OnViewModelSet needs ViewModel.Section to be loaded, because
    /// both the toolbar title and the field sorting read it.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation)]
    public abstract class BaseSectionSortedActivity<TViewModel, TDailyLogVievModel> : MvxActivity<TViewModel>
        where TViewModel : DetailBaseViewModel<TDailyLogVievModel>
        where TDailyLogVievModel : DailyLogBaseViewModel
    {
        /// <summary>
        /// Maps layout names to view ids: a field name alone, or that name with a Description or
        /// EditText suffix. It is built once in OnViewModelSet and reused on later calls and in
        /// OnResume.
        /// </summary>
        protected LayoutFieldsDictionary _fieldsDictionary = null;
        /// <summary>
        /// Save action from the options menu. It stays null until OnCreateOptionsMenu finds it, and
        /// OnPropertyChanged checks for null before using it.
        /// </summary>
        IMenuItem SaveMenuItem;
        protected abstract int LayoutResource { get; }
        public Toolbar Toolbar { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Xamarin.Essentials is given the activity and saved state here, before its APIs are
            // used on this screen.
            Xamarin.Essentials.Platform.Init(this, bundle);
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwards the permission result to both the Permissions plugin and
            // Xamarin.Essentials, so requests made through either one complete, then passes it to
            // the base activity.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        protected override void OnViewModelSet()
        {
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
                SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.abc_ic_ab_back_material);

                // A missing section or name is reported to App Center instead of stopping the rest
                // of the setup.
                try
                {
                    SupportActionBar.Title = ViewModel.Section.Name;
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }

            try
            {
                // The lookup table is built only the first time, from the view with id LayoutRoot
                // in the current content view.
                if (_fieldsDictionary == null)
                {
                    ViewModel.ViewModelLog.Trace("BaseSectionSortedActivity.OnViewModelSet _fieldsDictionary == null");
                    _fieldsDictionary = new LayoutFieldsDictionary();
                    _fieldsDictionary.FromLayout(FindViewById(Resource.Id.LayoutRoot));
                }

                // Field layout runs on every call, so hiding and ordering always follow the
                // current Section.Fields.
                if (_fieldsDictionary != null && ViewModel.Section.Fields != null)
                {
                    ViewModel.ViewModelLog.Trace("BaseSectionSortedActivity.OnViewModelSet SortLayoutFields");
                    SortLayoutFields(ViewModel.Section, _fieldsDictionary, this, 0);
                }
            }
            catch (Exception ex)
            {
                // Failures while building or sorting are reported with the activity and method
                // name as properties, and base.OnViewModelSet still runs afterwards.
                Dictionary<string, string> properties = new Dictionary<string, string> {
                    { $"{nameof(BaseSectionSortedActivity<TViewModel, TDailyLogVievModel>)}", $"{nameof(OnViewModelSet)}" }
                };
                Crashes.TrackError(ex, properties);
            }

            base.OnViewModelSet();
        }
        /// <summary>
        /// Walks section.Fields in order and applies each field to the views found under its name.
        /// Hidden fields lose their element and caption; the others get their caption text and are
        /// chained in a RelativeLayout column. Example: fields A (Hidden), B and C, all present,
        /// give A gone, B aligned to the parent top and C placed below B. A field whose name has no
        /// entry in the dictionary is skipped, leaving its caption and position untouched.
        /// </summary>
        protected void SortLayoutFields(Section section, Dictionary<string, int> fieldsDictionary, BaseSectionSortedActivity<TViewModel, TDailyLogVievModel> view, int parentWidth = 0)
        {
            // Id of the last visible field placed. A value of 0 means none has been placed yet, so
            // the next visible field goes to the top.
            int viewTopElemIDSort = 0;

            int captionID = 0;
            int elementID = 0;

            int prevElemIDSort = 0;

            foreach (SectionField field in section.Fields)
            {
                // captionID is reset to 0 when no Description view exists, and the later checks
                // use that 0 to skip caption work.
                if (!fieldsDictionary.TryGetValue($"{field.Name}Description", out captionID))
                {
                    captionID = 0;
                }
                if (fieldsDictionary.TryGetValue(field.Name, out elementID))
                {
                    if (field.Mode == SectionFieldMode.Hidden)
                    {
                        if (captionID != 0)
                        {
                            view.FindViewById(captionID).Visibility = ViewStates.Gone;
                        }
                        view.FindViewById(elementID).Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        if (fieldsDictionary.TryGetValue($"{field.Name}EditText", out var editTextID))
                        {
                            // The length filter, the ReadOnly-driven Enabled state and the Samsung
                            // input type are applied only when MaxLength is set.
                            if (field.MaxLength != null)
                            {
                                view.FindViewById<EditText>(editTextID).SetFilters(new Android.Text.IInputFilter[]{
                                    new Android.Text.InputFilterLengthFilter((int)field.MaxLength)
                                });
                                view.FindViewById<EditText>(editTextID).Enabled = !ViewModel.ReadOnly;
                                View preElement = view.FindViewById(editTextID);
                                // On Samsung devices, an MvxAutoCompleteTextView also gets the
                                // visible-password variation ORed into its existing input type.
                                if (preElement is MvxAutoCompleteTextView element && DeviceInfo.Manufacturer.ToUpper() == "SAMSUNG")
                                {
                                    element.InputType = element.InputType | Android.Text.InputTypes.TextVariationVisiblePassword;
                                }
                            }
                        }
                        // The first visible field is pinned to the parent top instead of being
                        // placed below another view.
                        if (viewTopElemIDSort == 0)
                        {
                            viewTopElemIDSort = elementID;

                            RelativeLayout.LayoutParams fieldParams = CopyLayoutParams(view.FindViewById(elementID).LayoutParameters);
                            fieldParams.AddRule(LayoutRules.AlignParentTop, viewTopElemIDSort);
                            view.FindViewById(elementID).LayoutParameters = fieldParams;

                            if (captionID != 0)
                            {
                                // Hint animation is switched off while the caption is set as a
                                // TextInputLayout hint; OnResume switches it back on.
                                if (view.FindViewById(captionID).GetType() == typeof(TextInputLayout))
                                {
                                    view.FindViewById<TextInputLayout>(captionID).HintAnimationEnabled = false;
                                    view.FindViewById<TextInputLayout>(captionID).Hint = field.Caption;
                                }
                                else
                                {
                                    view.FindViewById<TextView>(captionID).Text = field.Caption;
                                }
                            }
                        }
                        else
                        {
                            prevElemIDSort = elementID;
                            if (captionID != 0)
                            {
                                if (view.FindViewById(captionID).GetType() == typeof(TextInputLayout))
                                {
                                    view.FindViewById<TextInputLayout>(captionID).HintAnimationEnabled = false;
                                    view.FindViewById<TextInputLayout>(captionID).Hint = field.Caption;
                                }
                                else
                                {
                                    view.FindViewById<TextView>(captionID).Text = field.Caption;
                                }
                            }
                            // Anchors this field below the previously placed visible field, then
                            // makes it the anchor for the next one.
                            RelativeLayout.LayoutParams fieldParams = CopyLayoutParams(view.FindViewById(prevElemIDSort).LayoutParameters);
                            fieldParams.AddRule(LayoutRules.Below, viewTopElemIDSort);
                            view.FindViewById(prevElemIDSort).LayoutParameters = fieldParams;

                            viewTopElemIDSort = prevElemIDSort;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds new RelativeLayout params from the view's current ones, keeping the margins when
        /// the source has them, so a rule can be added and assigned back.
        /// </summary>
        private static RelativeLayout.LayoutParams CopyLayoutParams(ViewGroup.LayoutParams source)
        {
            if (source is ViewGroup.MarginLayoutParams margins)
            {
                return new RelativeLayout.LayoutParams(margins);
            }
            return new RelativeLayout.LayoutParams(source);
        }
        protected override void OnResume()
        {
            base.OnResume();

            // Handlers are added here and removed in OnPause, so events only reach a resumed
            // activity. Calling ConnectionChange directly applies the current connection state at
            // once.
            ViewModel.PropertyChanged += OnPropertyChanged;
            ViewModel.ConnectionChange += ConnectionChange;

            ConnectionChange(this, null);

            // Restores the hint animation that SortLayoutFields switched off for TextInputLayout
            // captions.
            foreach (var item in _fieldsDictionary)
            {
                if (FindViewById(item.Value) != null && FindViewById(item.Value).GetType() == typeof(TextInputLayout))
                {
                    FindViewById<TextInputLayout>(item.Value).HintAnimationEnabled = true;
                }
            }
        }

        protected override void OnPause()
        {
            ViewModel.PropertyChanged -= OnPropertyChanged;
            ViewModel.ConnectionChange -= ConnectionChange;

            base.OnPause();
        }

        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The save item is shown only while the view model is not ReadOnly.
            if (e.PropertyName == nameof(ViewModel.ReadOnly) && SaveMenuItem != null)
            {
                SaveMenuItem.SetVisible(ViewModel.ReadOnly == false);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            SaveMenuItem = menu.FindItem(Resource.Id.action_save);

            // Replays a ReadOnly change so the item just found starts with the right visibility.
            OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ViewModel.ReadOnly)));

            return base.OnCreateOptionsMenu(menu);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home runs the cancel command and save runs the OK command. Every item, handled or
            // not, still goes to the base handler.
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    {
                        ViewModel.ButtonCancelClick.Execute(null);
                        break;
                    }
                case Resource.Id.action_save:
                    {
                        ViewModel.ButtonOKClick.Execute(null);
                        break;
                    }
            }
            return base.OnOptionsItemSelected(item);
        }

        void ConnectionChange(object sender, EventArgs e)
        {
            // When connected the toolbar shows the theme's colorPrimary, otherwise
            // colorPrimaryDark; both are resolved from theme attributes at the time of the call.
            if (ViewModel.Connected)
            {
                TypedValue color = new TypedValue();
                this.Theme.ResolveAttribute(Resource.Attribute.colorPrimary, color, true);
                Toolbar.SetBackgroundColor(new Android.Graphics.Color(color.Data));
            }
            else
            {
                TypedValue color = new TypedValue();
                this.Theme.ResolveAttribute(Resource.Attribute.colorPrimaryDark, color, true);
                Toolbar.SetBackgroundColor(new Android.Graphics.Color(color.Data));
            }
        }
    }

    /// <summary>
    /// Description screen built on BaseView. It inflates its own menu and sets its own content view
    /// instead of using the sorted-field logic above.
    /// </summary>
    [Activity]
    public class DailyLogDescriptionView : BaseView<DailyLogDescriptionViewModel>
    {
        protected override int LayoutResource => Resource.Layout.DailyLogDescriptionView;
        IMenuItem SaveMenuItem;

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_new, menu);

            SaveMenuItem = menu.FindItem(Resource.Id.action_save);

            // Replays ReadOnly so the save item's initial visibility matches the view model.
            OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ViewModel.ReadOnly)));
            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnViewModelSet()
        {
            // The content view is set here, before the toolbar lookup, so FindViewById can find
            // the toolbar.
            SetContentView(Resource.Layout.DailyLogDescriptionView);
            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
                // A close icon replaces the back arrow; Home still runs the cancel command.
                SupportActionBar.SetHomeAsUpIndicator(Android.Resource.Drawable.IcMenuCloseClearCancel);
            }

            base.OnViewModelSet();
        }
        protected override void OnResume()
        {
            // Subscribes before base.OnResume and re-applies the connection colour at once.
            // OnPause removes the same handlers.
            ViewModel.ConnectionChange += ConnectionChange;
            ViewModel.PropertyChanged += OnPropertyChanged;

            ConnectionChange(this, null);

            base.OnResume();
        }

        protected override void OnPause()
        {
            ViewModel.ConnectionChange -= ConnectionChange;
            ViewModel.PropertyChanged -= OnPropertyChanged;

            base.OnPause();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
            case Android.Resource.Id.Home:
                {
                    ViewModel.ButtonCancelClick.Execute(null);
                    break;
                }
            case Resource.Id.action_save:
                {
                    ViewModel.ButtonOKClick.Execute(null);
                    break;
                }
            }

            return base.OnOptionsItemSelected(item);
        }

        void ConnectionChange(object sender, EventArgs e)
        {
            if (ViewModel.Connected)
            {
                TypedValue color = new TypedValue();
                this.Theme.ResolveAttribute(Resource.Attribute.colorPrimary, color, true);
                Toolbar.SetBackgroundColor(new Android.Graphics.Color(color.Data));
            }
            else
            {
                TypedValue color = new TypedValue();
                this.Theme.ResolveAttribute(Resource.Attribute.colorPrimaryDark, color, true);
                Toolbar.SetBackgroundColor(new Android.Graphics.Color(color.Data));
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Same rule as in the base activity: the save item is visible only when ReadOnly is
            // false.
            if (e.PropertyName == nameof(ViewModel.ReadOnly) && SaveMenuItem != null)
            {
                SaveMenuItem.SetVisible(ViewModel.ReadOnly == false);
            }
        }
    }
}
