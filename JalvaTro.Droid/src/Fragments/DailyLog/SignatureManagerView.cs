/*
 * Signature screen activity that shows a captured signature image and routes toolbar actions to
 * its view model. When the view model is attached, it inflates the layout, sets up the toolbar
 * with an up button, and checks one of two radio buttons from DefaultCertificateMode. While the
 * activity is resumed, it listens for the view model's SignatureImage change and decodes
 * SignatureImageStream into a bitmap scaled to fit the image view. The home button runs
 * ButtonCancelClick and the OK item runs ButtonOKClick.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using JalvaTro.Core.ViewModels;
using MvvmCross.Platforms.Android.Views;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using System.ComponentModel;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;


namespace JalvaTro.Droid.Fragments.DailyLog
{
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class SignatureManagerView : MvxActivity<SignatureManagerViewModel>
    {
        public Toolbar Toolbar { get; private set; }

        private IMenuItem OkMenuItem;
        private ImageView SignatureImageView;

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.camera_toolbar, menu);

            OkMenuItem = menu.FindItem(Resource.Id.action_ok);
            // OK starts hidden, and its title comes from the view model's "button_ok" resource
            // string rather than from the menu resource.
            OkMenuItem.SetVisible(false);
            OkMenuItem.SetTitle(ViewModel.GetResourceString("button_ok"));

            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnViewModelSet()
        {
            this.SetContentView(Resource.Layout.activity_signaturemanager);

            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            var navToolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if(navToolbar != null)
            {
                SetSupportActionBar(navToolbar);

                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }

            // Only the initial checked state is set here from the view model; the other radio
            // button is left to the group.
            if (ViewModel.DefaultCertificateMode)
            {
                FindViewById<RadioButton>(Resource.Id.lockedRadio).Checked = true;
            }
            else
            {
                FindViewById<RadioButton>(Resource.Id.unlockedRadio).Checked = true;
            }

            base.OnViewModelSet();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SignatureImageView = FindViewById<ImageView>(Resource.Id.imageSignature);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Results are forwarded to Plugin.Permissions first, so permission requests awaited
            // through that plugin can complete.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    {
                        // Both cases still fall through to the base handler after running their
                        // command.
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
            // Subscribing only between resume and pause keeps the handler from touching views
            // while the activity is not in the foreground; image changes raised while paused are
            // not applied.
            ViewModel.PropertyChanged += OnPropertyChanged;

            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();

            ViewModel.PropertyChanged -= OnPropertyChanged;
        }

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
                        var scale = 0f;

                        // The integer comparison picks the scale that fits a 300 by 100 box. A
                        // 300x400 bitmap gives 4 > 1, so the scale is 4.0 and the result is
                        // 75x100. A 600x200 bitmap gives 2 vs 2, so the width scale is 2.0 and the
                        // result is 300x100. A smaller bitmap is enlarged: 150x50 scales by 0.5 to
                        // 300x100.
                        if (bitmap.Height / 100 > bitmap.Width / 300)
                        {
                            scale = bitmap.Height / 100F;
                        }
                        else
                        {
                            scale = bitmap.Width / 300F;
                        }

                        stream.Close();

                        SignatureImageView.SetImageBitmap(Android.Graphics.Bitmap.CreateScaledBitmap(bitmap, (int)(bitmap.Width / scale), (int)(bitmap.Height / scale), false));
                    }
                    catch { }
                }
            }
        }
    }
}
