/*
 * Dialog fragment showing the view model's structure node tree in a Syncfusion SfTreeView.
 * OnCreateView builds the tree fully expanded and hooks taps. While resumed, the fragment follows
 * the view model so that a replaced tree is shown. A tap runs StructureNodeSelectedCommand with
 * the tapped node's StructureNode.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using JalvaTro.Core.ViewModels;
using JalvaTro.Droid.Fragments;
using GalroVan.Data;
using Syncfusion.Android.TreeView;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace JalvaTro.Droid.Views
{
    [MvxDialogFragmentPresentationAttribute]
    [Register("GalroVan.Droid.Views.StructureNodesTreeView")]
    public class StructureNodesTreeView : BaseDialogFragment<StructureNodesTreeViewModel>
    {
        private SfTreeView TreeView;

        public ObservableCollection<TreeStructureNode> StructureNodeTrees { get; set; }

        protected override int FragmentId => Resource.Layout.StructureNodesTree;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base call inflates the StructureNodesTree layout with bindings, and the tree
            // view is found in that inflated view.
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            TreeView = view.FindViewById<SfTreeView>(Resource.Id.structureNodesTree);

            TreeView.AutoExpandMode = Syncfusion.TreeView.Engine.AutoExpandMode.AllNodesExpanded;
            // Child nodes are read from each item's SubFolder property.
            TreeView.ChildPropertyName = "SubFolder";
            TreeView.Adapter = new TreeNodeAdapter();
            TreeView.ItemTapped += TreeView_ItemTapped;
            TreeView.ItemsSource = ViewModel.StructureNodesTree;
            return view;
        }

        public override void OnResume()
        {
            ViewModel.PropertyChanged += OnPropertyChanged;
            base.OnResume();
        }

        public override void OnPause()
        {
            base.OnPause();
            ViewModel.PropertyChanged -= OnPropertyChanged;
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ItemsSource is reset only when the whole collection is replaced; other property
            // changes are ignored.
            if (e.PropertyName == nameof(ViewModel.StructureNodesTree))
            {
                TreeView.ItemsSource = ViewModel.StructureNodesTree;
            }
        }

        async void TreeView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Each node's Content must be a TreeStructureNode, or the cast throws.
            await ViewModel.StructureNodeSelectedCommand.ExecuteAsync(((TreeStructureNode)e.Node.Content).StructureNode);
        }
    }
}
