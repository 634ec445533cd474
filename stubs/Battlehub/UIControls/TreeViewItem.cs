// Stand-in for Battlehub's TreeViewItem: the container of one item of a TreeView.
namespace Battlehub.UIControls
{
    public class TreeViewItem : ItemContainer
    {
    }
}
