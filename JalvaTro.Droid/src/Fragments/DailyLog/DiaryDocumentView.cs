/*
 * Shows one diary document in an activity whose layout depends on the document type, with toolbar
 * items that forward cancel and OK to view model commands. While the screen is resumed it listens
 * to view model property changes: a CanEdit change toggles the OK item, and an AttachmentsPreview
 * change with NeedRefreshPreviewsView set rebuilds the attachment tiles in code. Each tile passes
 * its attachment to a view model command on tap or long press. The layout must be set in
 * OnViewModelSet before the toolbar and base binding run, and the menu must exist before a CanEdit
 * change can reach the OK item.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using GalroVan.Data.Models;
using JalvaTro.Core.Converters;
using JalvaTro.Core.ViewModels;
using JalvaTro.Droid.Classes;
using JalvaTro.Droid.Converters;
using JalvaTro.Droid.CustomBindings;
using Google.Android.Material.Button;
using MvvmCross;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Color.Platforms.Android;
using MvvmCross.ViewModels;
using Plugin.CurrentActivity;
using System;
using System.ComponentModel;
using MimeMapping;
using static Android.Views.View;
using Plugin.Permissions;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace JalvaTro.Droid.Fragments.DailyLog
{
    // The ConfigChanges is a safeguard for avoiding onDestroy call in rotations.
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class DiaryDocumentView : MvxActivity<DiaryDocumentViewModel>
    {
        /// <summary>
        /// Set once the options menu is inflated and null before that, which is why
        /// OnPropertyChanged uses a null-conditional call on it.
        /// </summary>
        IMenuItem OkMenuItem;

        /// <summary>
        /// Assigned only in OnCreate. OnViewModelSet looks the toolbar up again on its own to set
        /// the action bar.
        /// </summary>
        public Toolbar Toolbar { get; private set; }


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_bottom_checkmark, menu);

            OkMenuItem = menu.FindItem(Resource.Id.action_ok);
            // Made visible first, then hidden by CanEdit below.
            OkMenuItem.SetVisible(true);

            // The title text comes from the view model under the key "button_ok", not from the
            // menu resource.
            OkMenuItem.SetTitle(ViewModel.GetResourceString("button_ok"));

            OkMenuItem.SetVisible(ViewModel.CanEdit);

            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnViewModelSet()
        {
            // Single-line documents use their own layout, and every other type uses the text
            // layout.
            switch (ViewModel.Type)
            {
                case DocumentType.BasicDocument:
                    {
                        SetContentView(Resource.Layout.DiaryDocumentView);
                        break;
                    }
                default:
                    {
                        SetContentView(Resource.Layout.DiaryDocumentTextView);
                        break;
                    }
            }

            // Enabled before the toolbar is set up, so vector icons it references from resources
            // can load.
            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            // Looked up after SetContentView has run. If the chosen layout has no toolbar, no
            // support action bar is set.
            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }

            // Base runs last, so binding works against the layout chosen above.
            base.OnViewModelSet();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // This is null if no content view exists yet, because the layout is only set in
            // OnViewModelSet.
            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
        }

        /// <summary>
        /// The permissions plugin gets the result first, then the base activity.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    {
                        // Home is the up arrow, and it maps to cancel. The base call below still
                        // runs for both handled items.
                        ViewModel.ButtonCancelCommand.Execute();
                        break;
                    }
                case Resource.Id.action_ok:
                {
                    ViewModel.ButtonOKCommand.Execute();
                    break;
                }
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnResume()
        {
            // Paired with the unsubscribe in OnPause, so the handler is attached once for each
            // time the screen is in the foreground.
            ViewModel.PropertyChanged += OnPropertyChanged;
            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Removed after base.OnPause, so a change raised during the base pause still reaches
            // the handler.
            ViewModel.PropertyChanged -= OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A preview change alone does not rebuild the tiles. The view model must also have set
            // the flag.
            if(e.PropertyName == nameof(ViewModel.AttachmentsPreview)&& ViewModel.NeedRefreshPreviewsView)
            {
                RefreshAttachmentsPreviewsView();
            }
            if(e.PropertyName == nameof(ViewModel.CanEdit))
            {
                // OkMenuItem is null until the options menu is created, which then applies CanEdit
                // itself.
                OkMenuItem?.SetVisible(ViewModel.CanEdit);
            }
        }

        /// <summary>
        /// Rebuilds every preview tile from ViewModel.Attachments. Attachments marked Deleted are
        /// skipped. Each tile is a 385×350 pixel container holding a 340×340 image, with a 42×42
        /// corner icon.
        /// </summary>
        private void RefreshAttachmentsPreviewsView()
        {
            // The flag is cleared first, so a preview change raised during the rebuild does not
            // start a second rebuild.
            ViewModel.NeedRefreshPreviewsView = false;
            LinearLayout previews = FindViewById<LinearLayout>(Resource.Id.AttachmentsPreviews);
            // Old tiles are removed first, so a rebuild never duplicates them. An empty
            // Attachments list leaves the row empty.
            previews.RemoveAllViews();
            foreach(var attachment in ViewModel.Attachments)
            {
                if(attachment.EditState != GalroVan.Data.Classes.EditState.Deleted)
                {
                    // LayoutParams sizes are in raw pixels. The container is 385 wide and the
                    // image 340, which leaves a 45 pixel strip on the right.
                    LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(385, 350);

                    RelativeLayout imageContainer = new RelativeLayout(previews.Context);
                    param.SetMargins(8, 0, 0, 4);
                    imageContainer.LayoutParameters = param;

                    RelativeLayout.LayoutParams paramImage = new RelativeLayout.LayoutParams(340, 340);
                    paramImage.AddRule(LayoutRules.AlignParentLeft);
                    paramImage.AddRule(LayoutRules.AlignParentTop);

                    ImageView imageView = new ImageView(previews.Context);
                    imageView.LayoutParameters = paramImage;
                    imageView.SetScaleType(ImageView.ScaleType.FitCenter);

                    // The stored preview is used first. Without one, the full data is decoded as
                    // the image. Otherwise a MIME-type icon chosen from the file name is shown.
                    if (attachment.PreviewAvailable && attachment.PreviewData != null)
                    {
                        // DecodeByteArray returns null for bytes it cannot decode, and the tile
                        // then shows no picture.
                        Bitmap bitmap = BitmapFactory.DecodeByteArray(attachment.PreviewData, 0, attachment.PreviewData.Length);
                        imageView.SetImageBitmap(bitmap);
                    }
                    else if (attachment.PreviewAvailable && attachment.Data != null && attachment.PreviewData == null)
                    {
                        Bitmap bitmap = BitmapFactory.DecodeByteArray(attachment.Data, 0, attachment.Data.Length);
                        imageView.SetImageBitmap(bitmap);
                    }
                    else
                    {
                        // The MIME type is resolved from the extension in the attachment name.
                        string mimeType = MimeUtility.GetMimeMapping(attachment.Name);
                        imageView.SetImageResource(new DroidMimeTypeToDrawableIconConverter().Convert(mimeType));
                    }

                    RelativeLayout.LayoutParams paramIcon = new RelativeLayout.LayoutParams(42, 42);
                    paramIcon.AddRule(LayoutRules.AlignParentBottom);
                    paramIcon.AddRule(LayoutRules.AlignParentRight);
                    // Traced: aligned bottom-right with right margin 2 and bottom margin 8, the 42
                    // pixel icon spans x 341–383 and y 300–342. So it sits just right of the 340
                    // wide image, near the tile's bottom.
                    paramIcon.SetMargins(18, 18, 2, 8);

                    // No image is set for this icon view in this method.
                    ImageView iconView = new ImageView(imageView.Context);
                    iconView.LayoutParameters = paramIcon;

                    // The image is added before the icon, so the icon draws on top wherever the
                    // two overlap.
                    imageContainer.AddView(imageView);
                    imageContainer.AddView(iconView);
                    previews.AddView(imageContainer);

                    imageView.Clickable = true;
                    // The lambda captures this loop's attachment, so each tile acts on its own
                    // item.
                    imageView.Click += async (object s, EventArgs args) => {
                        // The handler is async void, and the command receives the tapped
                        // attachment as its parameter.
                        await ViewModel.ShowAttachmentCommand.ExecuteAsync(attachment);
                    };
                    imageView.LongClickable = true;
                    // A long press runs a separate command with the same attachment.
                    imageView.LongClick += async (object s, LongClickEventArgs args) => {
                        await ViewModel.ActionAttachmentCommand.ExecuteAsync(attachment);
                    };
                }
            }
            // The flag is cleared again once all tiles are built.
            ViewModel.NeedRefreshPreviewsView = false;
            // Raised after the rebuild, because visibility bound to HasAttachments may depend on
            // the new preview views.
            ViewModel.RaisePropertyChanged(nameof(ViewModel.HasAttachments));
        }
    }
}
