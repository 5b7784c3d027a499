using Android.App;
using Android.Views;
using AndroidX.AppCompat.App;
using JalvaTro.Core.ViewModels;
using JalvaTro.Droid.AlbetiaControls;
using MvvmCross.Platforms.Android.Views;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace JalvaTro.Droid.Fragments.DailyLog
{
    /// <summary>
    /// Signature pad opened from the signature manager. OK hands the drawn signature back as a
    /// PNG stream (null when nothing was drawn); the up arrow cancels. Rotation would clear the
    /// pad, so it is handled in place.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class PadSignatureView : MvxActivity<PadSignatureViewModel>
    {
        private SignaturePadView SignaturePad;

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.camera_toolbar, menu);

            menu.FindItem(Resource.Id.action_ok).SetTitle(ViewModel.GetResourceString("button_ok"));

            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnViewModelSet()
        {
            this.SetContentView(Resource.Layout.activity_pad_signature);

            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            var navToolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (navToolbar != null)
            {
                SetSupportActionBar(navToolbar);

                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }

            SignaturePad = FindViewById<SignaturePadView>(Resource.Id.signaturePad);

            base.OnViewModelSet();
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
                case Resource.Id.action_ok:
                    {
                        // The view model returns whatever SignatureStream holds, so it is filled
                        // right before OK.
                        ViewModel.SignatureStream = SignaturePad.GetPngStream();
                        ViewModel.ButtonOKClick.Execute(null);
                        break;
                    }
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
