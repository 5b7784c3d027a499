// Stand-in for Clans.Fab (Clans.Fab.FloatingActionButton, FloatingActionMenu): a button with a label and a menu that
// opens and closes.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Clans.Fab
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected FloatingActionButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public string LabelText { get; set; }
    }

    public class FloatingActionMenu : FrameLayout
    {
        public FloatingActionMenu(Context context) : base(context) { }
        public FloatingActionMenu(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected FloatingActionMenu(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public bool IsOpened { get; private set; }
        /// <summary>
        /// Only sets IsOpened and ignores animate; the library's menu also shows its child buttons.
        /// </summary>
        public void Open(bool animate) => IsOpened = true;
        public void Close(bool animate) => IsOpened = false;
    }
}
