/*
 * Gives access to an Android activity through a settable property and a getter.
 */
using Android.App;

namespace JalvaTro.Droid.PlatformServices
{
    interface IMainActivity
    {
        Activity mainActivity { get; set; }
        Activity GetActivity();
    }
}
