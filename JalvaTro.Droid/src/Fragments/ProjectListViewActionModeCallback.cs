using System.Linq;
using Android.Views;
using GalroVan.Core.ViewModels;
using JalvaTro.Data;

namespace JalvaTro.Droid.Fragments
{
    /// <summary>
    /// Contextual action bar of the project list in multiselect mode: "done" synchronizes the
    /// selected projects (SyncProjectsViewModel), "count" shows selected/total. Closing the bar
    /// ends multiselect mode, which clears the selection.
    /// </summary>
    public class ProjectListViewActionModeCallback : Java.Lang.Object, ActionMode.ICallback
    {
        private readonly ProjectsListViewModel _viewModel;

        public ProjectListViewActionModeCallback(ProjectsListViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            mode.MenuInflater.Inflate(Resource.Menu.projects_action_mode, menu);
            menu.FindItem(Resource.Id.count).SetTitle($"{_viewModel.FilteredProjects.Count(p => p.Selected)}/{_viewModel.FilteredProjects.Count}");
            return true;
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return false;
        }

        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_done)
            {
                // The list is taken before the bar closes, because leaving multiselect mode clears
                // the selection.
                var selected = _viewModel.FilteredProjects.Where(p => p.Selected).Cast<Project>().ToList();
                mode.Finish();
                if (selected.Count > 0)
                    _viewModel.SychronizeSelectedProjectsCommand.Execute(selected);
                return true;
            }
            return false;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
            _viewModel.MultiselectMode = false;
        }
    }
}
