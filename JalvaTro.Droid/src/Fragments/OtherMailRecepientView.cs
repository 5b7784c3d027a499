/*
 * Activity that lists extra mail recipients with a custom divider drawable and a send item in the
 * toolbar. OnCreate adds the divider after the base has set up the view. OnCreateOptionsMenu sets
 * the toolbar title and the send item's title from the view model. Choosing send starts
 * SendMailNotificationsCommand.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using JalvaTro.Core;
using JalvaTro.Core.ViewModels;
using JalvaTro.Droid.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;

namespace JalvaTro.Droid.Fragments
{
    [Activity]
    public class OtherMailRecepientView : BaseView<OtherMailRecepientViewModel>
    {
        protected override int LayoutResource => Resource.Layout.other_recipients_view;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Uses the context of _view, which the base class must have set during base.OnCreate.
            DividerItemDecoration divider = new DividerItemDecoration(_view.Context, DividerItemDecoration.Vertical);
            divider.Drawable = GetDrawable(Resource.Drawable.divider);
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.RESOURCE_REPORT_RECYCLERVIEW);
            recyclerView.AddItemDecoration(divider);
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            // The title is applied each time the options menu is created, not in OnCreate.
            Toolbar.Title = ViewModel.ViewTitle;

            MenuInflater.Inflate(Resource.Menu.other_recipients_menu, menu);
            menu.FindItem(Resource.Id.mnuSend).SetTitle(ViewModel.SendMenuItemTitle);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.mnuSend:
                    {
                        // ExecuteAsync is not awaited, so the menu handler returns while the send
                        // is still running.
                        ViewModel.SendMailNotificationsCommand.ExecuteAsync();
                        break;
                    }
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
