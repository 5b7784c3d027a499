/*
 * Gives BaseView a ViewModel typed as TViewModel; the getter casts, so it throws if the view model
 * has another type.
 */
using MvvmCross.Platforms.Android.Views;
using Android.Content;
using MvvmCross.ViewModels;

namespace JalvaTro.Droid.Views
{
    public abstract class BaseView<TViewModel> : BaseView where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel { get => (TViewModel)base.ViewModel; set => base.ViewModel = value; }
    }
}
