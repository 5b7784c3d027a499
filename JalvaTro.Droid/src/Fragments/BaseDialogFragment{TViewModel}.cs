/*
 * Adds a ViewModel property typed as TViewModel on top of BaseDialogFragment.
 */
using System;
using MvvmCross.ViewModels;

namespace JalvaTro.Droid.Fragments
{
    public abstract class BaseDialogFragment<TViewModel> : BaseDialogFragment where TViewModel : class, IMvxViewModel
    {
        /// <summary>
        /// Hides the untyped property behind a cast: reading it throws InvalidCastException if the
        /// assigned view model is not a TViewModel, and a null view model reads as null.
        /// </summary>
        public new TViewModel ViewModel { get => (TViewModel)base.ViewModel; set => base.ViewModel = value; }

        public BaseDialogFragment()
        {
        }

        protected BaseDialogFragment(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
