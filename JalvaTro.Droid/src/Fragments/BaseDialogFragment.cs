/*
 * Base for the dialog fragments. Each subclass names its layout through FragmentId, and
 * OnCreateView inflates that layout with MvvmCross binding so its bindings resolve against the
 * fragment's view model.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace JalvaTro.Droid.Fragments
{
    public abstract class BaseDialogFragment : MvxDialogFragment
    {
        /// <summary>
        /// Layout resource id that OnCreateView inflates; subclasses return their own layout here.
        /// </summary>
        protected abstract int FragmentId { get; }

        public BaseDialogFragment()
        {
        }

        protected BaseDialogFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(FragmentId, null);
        }
    }
}
