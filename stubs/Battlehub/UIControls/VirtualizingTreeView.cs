// Stand-in for Battlehub's VirtualizingTreeView: a tree of items whose children are asked for when an item is
// expanded (ItemExpanding), with selection and item events.
using System;
using System.Collections;

namespace Battlehub.UIControls
{
    public class VirtualizingTreeView : ItemsControl<VirtualizingTreeViewItemDataBindingArgs, VirtualizingTreeViewItem>
    {
        public event EventHandler<VirtualizingItemExpandingArgs> ItemExpanding;

        public VirtualizingTreeViewItem GetTreeViewItem(object item) => GetItemContainer(item);

        /// <summary>Expands an item: asks for its children and adds them to the tree.</summary>
        public IEnumerable Expand(object item)
        {
            var args = new VirtualizingItemExpandingArgs(item);
            ItemExpanding?.Invoke(this, args);
            if (args.Children != null) foreach (object child in args.Children) Add(child);
            return args.Children;
        }
    }
}
