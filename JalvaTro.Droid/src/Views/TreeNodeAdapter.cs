using Android.Views;
using Android.Widget;
using GalroVan.Data;
using JalvaTro.Droid.Views.StructureNode;
using Syncfusion.Android.TreeView;

namespace JalvaTro.Droid.Views
{
    /// <summary>
    /// Row adapter of the structure tree: each node is a NodeImageView showing the node's name,
    /// its drawing count and, when it has drawings, the icon.
    /// </summary>
    public class TreeNodeAdapter : TreeViewAdapter
    {
        protected override View CreateContentView(TreeViewItemInfoBase itemInfo)
        {
            return new NodeImageView(Android.App.Application.Context);
        }

        /// <summary>
        /// NodeImageView adds its children in the order label, count, icon.
        /// </summary>
        protected override void UpdateContentView(View view, TreeViewItemInfoBase itemInfo)
        {
            var row = view as NodeImageView;
            var node = (itemInfo.Node.Content as TreeStructureNode)?.StructureNode;

            if (row == null || node == null)
                return;

            ((TextView)row.GetChildAt(0)).Text = node.Name;
            ((TextView)row.GetChildAt(1)).Text = node.DrawingsCount > 0 ? node.DrawingsCount.ToString() : "";
            row.GetChildAt(2).Visibility = node.DrawingsCount > 0 ? ViewStates.Visible : ViewStates.Invisible;
        }
    }
}
