/*
 * Shows the attachment list as a dialog fragment whose layout is inflated through MvvmCross
 * binding, so its widgets bind to the paired view model. The dialog title is taken from the view
 * model's indexer, which is why the view model must already be attached when the view is created.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using JalvaTro.Core.ViewModels;
using System;
using Android.Content;
using JalvaTro.Droid;

namespace JalvaTro.Droid.Fragments
{
    [Register("DailyLogAttachmentsView")]
    [MvxDialogFragmentPresentation]
    public class DailyLogAttachmentsView : BaseDialogFragment<DailyLogAttachmentsViewModel>
    {

        public DailyLogAttachmentsView()
        {

        }

        /// <summary>
        /// Constructor that Xamarin.Android uses to wrap an existing Java instance; it must be kept
        /// for the runtime.
        /// </summary>
        protected DailyLogAttachmentsView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflates with a null parent, so the view is attached to the dialog window rather
            // than to any container.
            var view = this.BindingInflate(FragmentId, null);
            SetStyle(AndroidX.Fragment.App.DialogFragment.StyleNormal, 0);
            Dialog.SetTitle(ViewModel["attachment_List"]);
            return view;
        }

        protected override int FragmentId => Resource.Layout.view_dialog_daily_log_attachments;

    }

}
