/*
 * Maps a theme name to a style resource and applies it through the main activity, which must be
 * the current top activity or the cast throws.
 */
using Android.App;
using JalvaTro.Core.Utils;
using MvvmCross;
using MvvmCross.Platforms.Android;

namespace JalvaTro.Droid.PlatformServices
{
    public class DroidThemeChanger: IThemeChanger
    {
        public void ChangeTheme(string newTheme)
        {
         
            // Any name other than the three listed keeps AppTheme.
            int themeResourceId = Resource.Style.AppTheme;

            switch (newTheme)
            {
                case "Default":
                    themeResourceId = Resource.Style.AppTheme;
                    
                    break;
                case "Gray":
                    themeResourceId = Resource.Style.AppTheme_Orange;
                    break;
                case "Orange":
                    themeResourceId = Resource.Style.AppTheme_Yellow;
                    break;

            }

            JalvaTro.Droid.Activities.MainActivity mContext = (Activities.MainActivity) Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            mContext.ChangeTheme(themeResourceId);
        }
    }
}
