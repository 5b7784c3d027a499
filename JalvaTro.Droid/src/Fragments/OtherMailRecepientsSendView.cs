/*
 * Activity for sending notifications to extra mail recipients, with a list and a send item in the
 * toolbar. It works like the recipient list screen but uses its own layout and menu, and it keeps
 * the platform's default divider. The toolbar title and the send item's title come from the view
 * model, and send starts SendMailNotificationsCommand.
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
    public class OtherMailRecepientsSendView : BaseView<OtherMailRecepientsSendViewModel>
    {
        protected override int LayoutResource => Resource.Layout.other_recipients_send_view;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // No custom drawable is set here, so the divider uses the theme's default list
            // divider.
            DividerItemDecoration divider = new DividerItemDecoration(_view.Context, DividerItemDecoration.Vertical);
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.RESOURCE_REPORT_RECYCLERVIEW);
            recyclerView.AddItemDecoration(divider);
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            // The title is applied each time the options menu is created.
            Toolbar.Title = ViewModel.ViewTitle;

            MenuInflater.Inflate(Resource.Menu.other_send_menu, menu);
            menu.FindItem(Resource.Id.mnuSend).SetTitle(ViewModel.SendMenuItemTitle);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.mnuSend:
                    {
                        // Not awaited; the send continues after this method returns.
                        ViewModel.SendMailNotificationsCommand.ExecuteAsync();
                        break;
                    }
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
