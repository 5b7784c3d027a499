/*
 * Activity for the registration page: after the base setup it loads the view model's
 * RegistrationUrl into the layout's web view.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using JalvaTro.Core.ViewModels;

namespace JalvaTro.Droid.Views
{
    [Activity(Label = "View for RegistrationViewModel")]

    public class RegistrationView : BaseView
    {
        protected override int LayoutResource => Resource.Layout.RegistrationView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.RegistrationView);

            // The URL is loaded only when the view model is a RegistrationViewModel; otherwise the
            // web view stays empty.
            if (ViewModel != null && ViewModel is RegistrationViewModel)
            {
                var vm = (RegistrationViewModel)ViewModel;

                var registrationWebView = FindViewById<WebView>(Resource.Id.registrationView);

                registrationWebView.LoadUrl(vm.RegistrationUrl);
            }
        }
    }
}
