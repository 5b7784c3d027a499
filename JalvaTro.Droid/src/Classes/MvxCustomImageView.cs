/*
 * Image view whose picture can be set by drawable name, looked up by reflection over the generated
 * Resource.Drawable class.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

namespace JalvaTro.Droid.Classes
{
    public class MvxCustomImageView : ImageView
    {
        private string _imageResource;

        public MvxCustomImageView(Context context) : base(context)
        {
        }

        public MvxCustomImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
        public string ImageResource
        {
            get { return _imageResource; }
            set
            {
                _imageResource = value;
                if (value != null)
                {
                    // The name must match a static field of Resource.Drawable exactly; with no
                    // such field GetField returns null and this line throws. A null name is stored
                    // but leaves the current image unchanged.
                    int resourceId = (int)typeof(Resource.Drawable).GetField(_imageResource).GetValue(null);
                    SetImageResource(resourceId);
                }
            }
        }
    }
}
