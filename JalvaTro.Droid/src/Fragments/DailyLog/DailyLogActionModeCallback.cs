using System.Linq;
using Android.Views;
using JalvaTro.Core.ViewModels;

namespace JalvaTro.Droid.Fragments.DailyLog
{
    /// <summary>
    /// Contextual action bar of a daily log page in multiselect mode: delete the selected entries,
    /// or select all (or none, when all are already selected). Closing the bar ends multiselect
    /// mode.
    /// </summary>
    public class DailyLogActionModeCallback : Java.Lang.Object, ActionMode.ICallback
    {
        private readonly DailyLogBaseViewModel _viewModel;

        public DailyLogActionModeCallback(DailyLogBaseViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            mode.MenuInflater.Inflate(Resource.Menu.dailylog_action_mode, menu);
            menu.FindItem(Resource.Id.mnuSelectAll).SetTitle($"{_viewModel.GetSelectedIdList().Count}/{_viewModel.GetIdList().Count}");
            return true;
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return false;
        }

        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.mnuDelete:
                    DeleteSelected(mode);
                    return true;
                case Resource.Id.mnuSelectAll:
                    _viewModel.SelectAll();
                    return true;
            }
            return false;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
            _viewModel.MultiselectMode = false;
        }

        /// <summary>
        /// The view model asks for confirmation; the bar stays open when nothing was deleted.
        /// </summary>
        private async void DeleteSelected(ActionMode mode)
        {
            if (await _viewModel.DeleteSelected(_viewModel.GetSelectedIdList().ToList()) > 0)
                mode.Finish();
        }
    }
}
