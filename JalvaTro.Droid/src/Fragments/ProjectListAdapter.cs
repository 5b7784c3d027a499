/*
 * Recycler adapter for project rows that shows a placeholder while a project's preview loads
 * asynchronously, then decodes the preview bytes into the row's image view. OnBindViewHolder
 * records which item each ImageView currently shows. LoadingImg checks that record after loading,
 * so a recycled view is not given the picture of an item it no longer shows.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GalroVan.Core.Services.Interfaces;
using GalroVan.Core.ViewModels;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using MvvmCross.DroidX.RecyclerView;
using AndroidX.RecyclerView.Widget;
using GalroVan.Core.ViewModels.Projects;

namespace JalvaTro.Droid.Fragments
{
    // Page Adapter override for recyclerview
    public class ProjectListAdapter : MvxRecyclerAdapter
    {
        protected Context _context;
        protected IMvxAndroidBindingContext _bindingContext;
        /// <summary>
        /// Maps each image view to the item last bound to it; weak keys let views be collected
        /// without removing their entries.
        /// </summary>
        private readonly ConditionalWeakTable<ImageView, ProjectViewItem> _boundItems = new ConditionalWeakTable<ImageView, ProjectViewItem>();

        public ProjectListAdapter(Context context, IMvxAndroidBindingContext bindingContext) :
            base(bindingContext)
        {
            _context = context;
            _bindingContext = bindingContext;

        }

        // Loading Image Asynchronously
        private async Task LoadingImg(ImageView img, ProjectViewItem item)
        {
            await item.LoadPreview();

            // If the view was rebound to another item while the preview loaded, the result is
            // dropped.
            if (!_boundItems.TryGetValue(img, out var current) || current != item)
                return;

            img.SetScaleType(ImageView.ScaleType.CenterCrop);                
            img.SetImageBitmap(BitmapFactory.DecodeByteArray(item.PreviewData, 0, item.PreviewData.Length));

            img.Invalidate();
        }

        // Overrider for Placeholder Image and Asynchronous Loading Call
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = (ProjectViewItem)GetItem(position);
            var boundImg = holder.ItemView.FindViewById<ImageView>(Resource.Id.imageView);
            if (boundImg != null)
            {
                // Remove before Add replaces any earlier mapping, because Add throws when the key
                // already exists.
                _boundItems.Remove(boundImg);
                _boundItems.Add(boundImg, item);
            }
            // Only items that have a picture but no loaded preview start a load; items whose
            // preview is already present get no placeholder here.
            if (item.HasPicture && item.PreviewData == null)
            {
                var img = holder.ItemView.FindViewById<ImageView>(Resource.Id.imageView);

                // Started without awaiting; the placeholder set below shows until LoadingImg puts
                // the decoded bitmap in place.
                LoadingImg(img, item);

                img.SetScaleType(ImageView.ScaleType.FitCenter);
                img.SetImageResource(Resource.Drawable.no_pic);
            }

            // The base binding runs after the image handling for each row.
            base.OnBindViewHolder(holder, position);
        }
    }
}
