/*
 * Base fragment for daily log screens that shows a contextual action mode while the view model is
 * in multiselect mode. OnResume subscribes to the view model's property changes after a short
 * delay, and OnPause unsubscribes. OnPropertyChanged reacts to "MultiselectMode" by starting or
 * finishing the action mode. It reacts to "SelectedCount" by writing selected/total counts into
 * the select-all menu item.
 */
using Android.OS;
using Android.Views;
using JalvaTro.Core;
using JalvaTro.Core.Helpers;
using JalvaTro.Core.ViewModels;
using JalvaTro.Droid.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace JalvaTro.Droid.Fragments.DailyLog
{
    public class BaseDailyLogView<TViewModel> : MvxFragment<TViewModel> where TViewModel : DailyLogBaseViewModel
    {
        /// <summary>
        /// Holds the action mode started on entering multiselect; Finish does not clear it, so it
        /// can still point to an ended mode.
        /// </summary>
        private Android.Views.ActionMode mActionMode;

        public async override void OnResume()
        {
            base.OnResume();

            // The handler is attached about 10 ms after resume, so property changes raised inside
            // that window are not handled.
            await Task.Delay(10);
            ((MvxNotifyPropertyChanged)ViewModel).PropertyChanged += OnPropertyChanged;
        }

        public override void OnPause()
        {
            ((MvxNotifyPropertyChanged)ViewModel).PropertyChanged -= OnPropertyChanged;
            base.OnPause();
        }

        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "MultiselectMode")
            {
                // The action mode starts only when the view model reports it is visible, so hidden
                // pages in a pager do not open their own.
                if (ViewModel.MultiselectMode && ViewModel.VisibleToUser)
                {
                    mActionMode = Activity.StartActionMode(new DailyLogActionModeCallback(ViewModel));
                    mActionMode.Menu.FindItem(Resource.Id.mnuDelete).SetTitle(ViewModel.GetResourceString("common_Delete"));
                }
                else
                {
                    if (mActionMode != null)
                        mActionMode.Finish();
                }
                return;
            }
            if(e.PropertyName == "SelectedCount")
            {
                // With 3 of 10 ids selected the select-all title becomes "3/10".
                mActionMode.Menu.FindItem(Resource.Id.mnuSelectAll).SetTitle($"{ViewModel.GetSelectedIdList().Count}/{ViewModel.GetIdList().Count}");
            }
        }
    }
}
