/*
 * Activity for the sign-day view model. OnViewModelSet sets the layout and a toolbar titled from
 * the view model's resources, and OnCreate then finds the signature image view. Toolbar clicks run
 * the view model's OK and cancel commands, and permission results are passed on to
 * Plugin.Permissions. While the screen is resumed it listens for "SignatureImage" changes and
 * shows that stream as a scaled bitmap.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using JalvaTro.Core.ViewModels;
using MvvmCross.Platforms.Android.Views;
using Plugin.Permissions;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace JalvaTro.Droid.Fragments.DailyLog
{
    /// <summary>
    /// Signs a diary day: shows the certificate and the signature image, takes the signer's name,
    /// reason, location and contact, and previews the PDF. OK signs and returns the signed PDF,
    /// the up arrow cancels. Rotation is handled in place, so typed values are kept.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class SignDayView : MvxActivity<SignDayViewModel>
    {
        /// <summary>
        /// Set in OnCreate and read only by OnPropertyChanged, which writes the scaled bitmap into
        /// it.
        /// </summary>
        private ImageView SignatureImageView;

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.camera_toolbar, menu);

            // The camera toolbar menu is reused; its OK item is retitled so it reads as the sign
            // action.
            menu.FindItem(Resource.Id.action_ok).SetTitle(ViewModel.GetResourceString("dailyLog_SignDay"));

            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnViewModelSet()
        {
            this.SetContentView(Resource.Layout.activity_sign_day);

            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            var navToolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (navToolbar != null)
            {
                SetSupportActionBar(navToolbar);

                // The up arrow comes back as Android.Resource.Id.Home, which OnOptionsItemSelected
                // turns into the cancel command.
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
                SupportActionBar.Title = ViewModel.GetResourceString("dailyLog_SignDay");
            }

            base.OnViewModelSet();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The lookup comes after base.OnCreate, since FindViewById finds views only once a
            // content view has been set.
            SignatureImageView = FindViewById<ImageView>(Resource.Id.imageSignature);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // The plugin must see the result so that its pending permission request can complete.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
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
                        ViewModel.ButtonOKClick.Execute(null);
                        break;
                    }
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnResume()
        {
            // The handler is attached on resume and removed on pause, so it is attached at most
            // once and only while the screen is in front.
            ViewModel.PropertyChanged += OnPropertyChanged;

            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();

            ViewModel.PropertyChanged -= OnPropertyChanged;
        }

        /// <summary>
        /// The view model raises "SignatureImage" on every appearance; the image is fitted into
        /// 300 x 100 as in SignatureManagerView.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SignatureImage")
            {
                var stream = ViewModel.SignatureImageStream;

                if (stream != null)
                {
                    try
                    {
                        var bitmap = BitmapFactory.DecodeStream(stream);
                        // The larger of the two ratios to 100 high and 300 wide wins, compared in
                        // whole numbers. For example, 600 x 400 gives 4 against 2, so the scale is
                        // 4.0 and the result is 150 x 100; 150 x 50 gives 0 against 0, so the
                        // scale is 0.5 and the result is 300 x 100.
                        var scale = bitmap.Height / 100 > bitmap.Width / 300 ? bitmap.Height / 100F : bitmap.Width / 300F;

                        // The stream is closed once the bitmap has been decoded from it, before
                        // the scaling.
                        stream.Close();

                        SignatureImageView.SetImageBitmap(Android.Graphics.Bitmap.CreateScaledBitmap(bitmap, (int)(bitmap.Width / scale), (int)(bitmap.Height / scale), false));
                    }
                    catch { }
                }
            }
        }
    }
}
