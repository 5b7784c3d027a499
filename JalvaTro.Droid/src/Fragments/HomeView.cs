/*
 * Home screen fragment in the main activity's content frame, with a hamburger menu and a site
 * photo and welcome text that are hidden in landscape. Their visibility is set when the view is
 * created and again on orientation changes. On returning to portrait, the two views are made
 * visible again only while the view model reports NotAuthenticated.
 */
using System.ComponentModel;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using JalvaTro.Core.ViewModels;
using JalvaTro.Droid.Activities;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace JalvaTro.Droid.Fragments
{
    /// <summary>
    /// The third argument adds this fragment to the back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel),
      Resource.Id.content_frame, true)]
	[Register("delta.mobile.droid.fragments.HomeView")]
	public class HomeView : BaseFragment<HomeViewModel>
    {
        ImageView background;
        TextView homeTextView;
        TextView LocalChangesCountTextView;
        View menu_sync;

        protected override int FragmentId => Resource.Layout.home_layout;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
            // Both flags are set before the base creates the view.
            ShowHamburgerMenu = true;
            HasOptionsMenu = true;
            View view = base.OnCreateView(inflater, container, savedInstanceState);
            background = view.FindViewById<ImageView>(Resource.Id.sitePhoto);
            homeTextView = view.FindViewById<TextView>(Resource.Id.tvWelcomeUser);
            // At creation, only landscape changes the visibility; in portrait the layout's own
            // visibility applies.
            if (this.Context.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
            {
                background.Visibility = ViewStates.Gone;
                homeTextView.Visibility = ViewStates.Gone;
            }
            return view;
		}

        /// <summary>
        /// Adds no items, although HasOptionsMenu is set.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {

        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

		public override void OnResume()
		{
			base.OnResume();
		}

		public override void OnPause()
		{
			base.OnPause();
			ViewModel.PropertyChanged -= OnPropertyChanged;
		}

        public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int id = item.ItemId;

			return base.OnOptionsItemSelected(item);
		}

        /// <summary>
        /// Reached when the host handles configuration changes itself, so the views from
        /// OnCreateView are still the current ones.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            switch (newConfig.Orientation)
            {
                case Android.Content.Res.Orientation.Portrait:
                    {
                        // When authenticated, portrait leaves the photo and text as they were,
                        // which is hidden if the screen was in landscape before.
                        if (ViewModel.NotAuthenticated)
                        {
                            background.Visibility = ViewStates.Visible;
                            homeTextView.Visibility = ViewStates.Visible;
                        }

                    }
                    break;
                case Android.Content.Res.Orientation.Landscape:
                    {
                        background.Visibility = ViewStates.Gone;
                        homeTextView.Visibility = ViewStates.Gone;
                    }
                    break;
            }

        }
    }
}
