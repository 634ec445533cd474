// Stand-in for Battlehub's VirtualizingTreeViewItemDataBindingArgs.
namespace Battlehub.UIControls
{
    public class VirtualizingTreeViewItemDataBindingArgs : TreeViewItemDataBindingArgs
    {
    }
}
