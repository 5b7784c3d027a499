/*
 * Dialog fragment listing drawings for DrawingsListViewModel. OnCreateView inflates the bound
 * layout, applies the normal dialog style and titles the dialog from the view model.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using JalvaTro.Core.ViewModels;
using JalvaTro.Droid.Fragments;
using GalroVan.Data.Models;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace JalvaTro.Droid.Views
{
    [MvxDialogFragmentPresentationAttribute]
    [Register("DrawingsListView")]
    public class DrawingsListView : BaseDialogFragment<DrawingsListViewModel>
    {     
        public DrawingsListView()
        {
        }

        protected DrawingsListView(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {

            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.DrawingsListView, null);

            // StyleNormal with theme 0 keeps the framework's default theme for that style.
            this.SetStyle(AndroidX.Fragment.App.DialogFragment.StyleNormal, 0);

            // The title is the string the view model's indexer returns for the key drawing_List.
            Dialog.SetTitle(ViewModel["drawing_List"]);

            return view;
        }

        protected override int FragmentId => Resource.Layout.DrawingsListView;
    }
}
