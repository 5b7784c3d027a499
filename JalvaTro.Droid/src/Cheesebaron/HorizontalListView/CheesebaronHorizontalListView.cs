/*
 * Declares a screen-changed event delegate, preserved from linking, with empty arguments.
 */
using Java.Lang;

namespace Cheesebaron.HorizontalListView
{
    [global::Android.Runtime.PreserveAttribute]
    public delegate void ScreenChangedEventHandler(object sender, ScreenChangedEventArgs e);

    public class ScreenChangedEventArgs : System.EventArgs { }
}
