/*
 * Binds work entries to recycler rows. On every bind it rebuilds a strip of attachment thumbnails
 * in the row's container, then lets the base adapter bind the row's data. A thumbnail shows the
 * cached preview bitmap when one is present; otherwise it shows a MIME-type icon. When a preview
 * is available but not yet loaded, LoadingImg fetches it and replaces the icon once it arrives. A
 * tap runs the owning view model's ShowAttachmentCommand for that attachment, and a long press
 * runs ActionAttachmentCommand.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using JalvaTro.Core.ViewModels;
using JalvaTro.Data;
using JalvaTro.Data.Models;
using MimeMapping;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using System.Threading.Tasks;

namespace JalvaTro.Droid.Fragments
{
    public class WorkDailyLogAdapter : MvxRecyclerAdapter
    {
        protected Context _context;

        protected IMvxAndroidBindingContext _bindingContext;

        public WorkDailyLogAdapter(Context context, IMvxAndroidBindingContext bindingContext, Section section) : base(bindingContext)
        {
            this._context = context;
            this._bindingContext = bindingContext;
        }

        /// <summary>
        /// Waits for the entry to load the preview. It then decodes attachment.Preview.Data into a
        /// bitmap on the given ImageView, cropped to fill it.
        /// </summary>
        private async Task LoadingImg(ImageView img, WorkEntryViewItem entry, EntryAttachment attachment)
        {
            await entry.LoadPreview(attachment);
            img.SetScaleType(ImageView.ScaleType.CenterCrop);
            img.SetImageBitmap(BitmapFactory.DecodeByteArray(attachment.Preview.Data, 0, attachment.Preview.Data.Length));
            img.Invalidate();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var datacontext = this.GetItem(position);            

            var container = holder.ItemView.FindViewById<LinearLayout>(Resource.Id.container);
            // A recycled holder still carries the previous entry's thumbnails, so they are cleared
            // before new ones are added.
            container.RemoveAllViews();

            // Every item is cast to WorkEntryViewItem. Any other item type throws
            // InvalidCastException.
            if (((WorkEntryViewItem)datacontext).AttachmentsCount > 0)
            {
                foreach (var attachment in ((WorkEntryViewItem)datacontext).Attachments)
                {
                    // Sizes are raw pixels, not dp: a 340x340 cell with margins holding a 300x300
                    // image pinned to its top-left.
                    LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(340, 340);
                    RelativeLayout relativeLayout = new RelativeLayout(container.Context);
                    lp.SetMargins(4, 4, 8, 4);
                    relativeLayout.LayoutParameters = lp;

                    RelativeLayout.LayoutParams rp = new RelativeLayout.LayoutParams(300, 300);
                    rp.AddRule(LayoutRules.AlignParentLeft);
                    rp.AddRule(LayoutRules.AlignParentTop);

                    ImageView thumbnail = new ImageView(holder.ItemView.Context);
                    thumbnail.Id = View.GenerateViewId();
                    thumbnail.LayoutParameters = rp;
                    thumbnail.SetBackgroundResource(Resource.Drawable.attachments_thumbnail_background);
                    // Clips the image to the outline of the thumbnail background drawable.
                    thumbnail.ClipToOutline = true;

                    if (attachment.Preview != null && attachment.Preview.Data != null)
                    {
                        thumbnail.SetScaleType(ImageView.ScaleType.CenterCrop);
                        thumbnail.SetImageBitmap(BitmapFactory.DecodeByteArray(attachment.Preview.Data, 0, attachment.Preview.Data.Length));
                    }
                    else if (attachment.PreviewAvailable)
                    {
                        // Not awaited. The icon set below appears at once, and LoadingImg swaps in
                        // the preview when loading completes.
                        LoadingImg(thumbnail, (WorkEntryViewItem)datacontext, attachment);
                        thumbnail.SetScaleType(ImageView.ScaleType.FitCenter);
                        // GetMimeMapping picks a MIME type from the attachment's file name. The
                        // converter turns that type into a drawable id.
                        thumbnail.SetImageResource(new DroidMimeTypeToDrawableIconConverter().Convert(MimeUtility.GetMimeMapping(attachment.Name)));
                    }
                    else
                    {
                        thumbnail.SetScaleType(ImageView.ScaleType.FitCenter);
                        thumbnail.SetImageResource(new DroidMimeTypeToDrawableIconConverter().Convert(MimeUtility.GetMimeMapping(attachment.Name)));
                    }

                    thumbnail.Clickable = true;
                    // Each bind creates a new ImageView, so handlers do not accumulate. Each
                    // handler captures this bind's entry and attachment.
                    thumbnail.Click += async (s, args) =>
                    {
                        await ((WorkEntryViewItem)datacontext).OwnerViewModel.ShowAttachmentCommand.ExecuteAsync(attachment);
                    };

                    thumbnail.LongClick += async (s, args) =>
                    {
                        await ((WorkEntryViewItem)datacontext).OwnerViewModel.ActionAttachmentCommand.ExecuteAsync(attachment);
                    };

                    relativeLayout.AddView(thumbnail);
                    container.AddView(relativeLayout);
                }
            }

            // Base binding runs after the thumbnails are rebuilt.
            base.OnBindViewHolder(holder, position);
        }
    }
}
