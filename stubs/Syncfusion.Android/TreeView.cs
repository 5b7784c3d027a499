// Stand-in for Syncfusion.Xamarin.SfTreeView.Android (Syncfusion.Android.TreeView, Syncfusion.TreeView.Engine): a tree
// view that builds its nodes from ItemsSource and ChildPropertyName and draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Syncfusion.TreeView.Engine;

namespace Syncfusion.TreeView.Engine
{
    public enum AutoExpandMode { None = 0, RootNodesExpanded = 1, AllNodesExpanded = 2 }

    public class TreeViewNode
    {
        public object Content { get; set; }
        public int Level { get; set; }
        public bool IsExpanded { get; set; }
        public TreeViewNode ParentNode { get; set; }
        public List<TreeViewNode> ChildNodes { get; } = new List<TreeViewNode>();
    }
}

namespace Syncfusion.Android.TreeView
{
    public class TreeViewItemInfoBase
    {
        public TreeViewNode Node { get; internal set; }
    }

    // The app's adapter makes and fills each node's row.
    public abstract class TreeViewAdapter
    {
        protected abstract View CreateContentView(TreeViewItemInfoBase itemInfo);
        protected abstract void UpdateContentView(View view, TreeViewItemInfoBase itemInfo);
        internal View Row(TreeViewNode node)
        {
            var info = new TreeViewItemInfoBase { Node = node };
            var view = CreateContentView(info);
            UpdateContentView(view, info);
            return view;
        }
    }

    public class SfTreeView : FrameLayout
    {
        IEnumerable itemsSource;
        public SfTreeView(Context context) : base(context) { }
        public SfTreeView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected SfTreeView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// ItemTapped is never raised here, since nothing is drawn to tap. The Syncfusion control
        /// raises it when a node is tapped.
        /// </summary>
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public AutoExpandMode AutoExpandMode { get; set; }
        public string ChildPropertyName { get; set; }
        public TreeViewAdapter Adapter { get; set; }
        public List<TreeViewNode> Nodes { get; } = new List<TreeViewNode>();
        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                // Nodes are built only in this setter, so AutoExpandMode, ChildPropertyName and
                // Adapter reach them only if set before ItemsSource. Later changes inside the
                // collection are not followed.
                itemsSource = value;
                Nodes.Clear();
                if (value != null) foreach (var item in value) Nodes.Add(Build(item, null, 0));
            }
        }

        TreeViewNode Build(object content, TreeViewNode parent, int level)
        {
            var node = new TreeViewNode { Content = content, ParentNode = parent, Level = level, IsExpanded = AutoExpandMode == AutoExpandMode.AllNodesExpanded || (AutoExpandMode == AutoExpandMode.RootNodesExpanded && level == 0) };
            var children = ChildPropertyName == null ? null : content?.GetType().GetProperty(ChildPropertyName)?.GetValue(content) as IEnumerable;
            if (children != null) foreach (var child in children) node.ChildNodes.Add(Build(child, node, level + 1));
            // The row view is made and then dropped, where the Syncfusion control keeps and shows
            // it.
            Adapter?.Row(node);
            return node;
        }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public TreeViewNode Node { get; internal set; }
    }
}
