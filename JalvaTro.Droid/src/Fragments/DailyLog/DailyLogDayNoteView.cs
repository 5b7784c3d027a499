/*
 * Activity for viewing and editing a daily log day note, with a close icon and a save item in the
 * toolbar. OnViewModelSet sets the content view and toolbar before calling the base
 * implementation. OnCreateOptionsMenu shows the save item only when ViewModel.CanEditNotes is true
 * at the moment the menu is built. The close icon runs ButtonCancelClick and save runs
 * ButtonOKClick, and both items are then passed on to the base handler. OnResume and OnPause only
 * call their base versions.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.ViewModels;
using JalvaTro.Droid.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using System.Runtime;
using static AndroidX.AppCompat.App.AppCompatDelegate;

namespace JalvaTro.Droid.Fragments.DailyLog
{
    [Activity]
    public class DailyLogDayNoteView : BaseView<DailyLogDayNoteViewModel>
    {
        /// <summary>
        /// Kept after the menu is inflated; null until OnCreateOptionsMenu has run.
        /// </summary>
        private Android.Views.IMenuItem SaveMenuItem;
        protected override int LayoutResource => Resource.Layout.dailylog_day_note;

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.dailylog_day_note_menu, menu);

            SaveMenuItem = menu.FindItem(Resource.Id.mnuSave);
            // Visibility is read once here, so a later change to CanEditNotes only shows up when
            // the menu is rebuilt.
            SaveMenuItem.SetVisible(ViewModel.CanEditNotes);
            // The local handler is called directly with "ReadOnly" rather than through a view
            // model event.
            OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ReadOnly"));

            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnViewModelSet()
        {
            SetContentView(Resource.Layout.dailylog_day_note_view);
            // This is a process-wide AppCompat flag and is set before the toolbar icons are
            // loaded.
            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (toolbar != null)
            {
                this.SetSupportActionBar(toolbar);
                this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                this.SupportActionBar.SetHomeButtonEnabled(true);
                this.SupportActionBar.SetHomeAsUpIndicator(Android.Resource.Drawable.IcMenuCloseClearCancel);
            }

            base.OnViewModelSet();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    {
                        ViewModel.ButtonCancelClick.Execute();
                    }
                    break;
                case Resource.Id.mnuSave:
                    {
                        ViewModel.ButtonOKClick.Execute();
                    }
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Handles only "ReadOnly", and that branch takes no action.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ReadOnly")
            {
            }
        }
    }
}
