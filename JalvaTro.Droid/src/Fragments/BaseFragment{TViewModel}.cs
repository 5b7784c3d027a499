/*
 * Adds a typed ViewModel property to BaseFragment. Reads cast the stored view model to TViewModel,
 * and writes store the value unchanged.
 */
using MvvmCross.ViewModels;
using System;

namespace JalvaTro.Droid.Fragments
{
    public abstract class BaseFragment<TViewModel> : BaseFragment
        where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            // Throws InvalidCastException if the stored view model is of another type.
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public BaseFragment()
        {
        }

        protected BaseFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
