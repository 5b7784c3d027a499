/*
 * MvvmCross value converters that turn stored image bytes into Android bitmaps for binding. Null
 * bytes give a bundled fallback image, and the company setting picks which icon the first
 * converter uses; any other value is decoded as-is.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Graphics;
using JalvaTro.Core;
using MvvmCross.Converters;

namespace JalvaTro.Droid.Converters
{
    public class DroidByteArrayToBitmapConverter : MvxValueConverter<byte[], Bitmap>
    {
        protected override Bitmap Convert(byte[] value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            var bytes = value;
            if (bytes == null)
            {
                // The company setting chooses between two bundled fallback icons.
                if (JalvaTroCompanySettings.IsLPCompany)
                {
                    return BitmapFactory.DecodeResource(Application.Context.Resources,
                    Resource.Drawable.appIcon_LP);
                }

                return BitmapFactory.DecodeResource(Application.Context.Resources,
                Resource.Drawable.NewPhoto);
            }
            else
            {
                // BitmapFactory returns null when the bytes are not a decodable image, so the
                // bound view then receives null.
                return BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
            }
        }
    }

    /// <summary>
    /// Same conversion with the project drawable as the fallback for missing previews.
    /// </summary>
    public class ProjectPreviewToBitmapConverter : MvxValueConverter<byte[], Bitmap>
    {
        protected override Bitmap Convert(byte[] value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            var bytes = value;
            if (bytes == null)
            {
                return BitmapFactory.DecodeResource(Application.Context.Resources,
                    Resource.Drawable.project);
            }
            else
            {
                return BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
            }
        }
    }
}
