// Stand-in for Battlehub's VirtualizingTreeViewItem: the container of a tree item.
namespace Battlehub.UIControls
{
    public class VirtualizingTreeViewItem : VirtualizingItemContainer
    {
    }
}
