// Stand-in for Battlehub's TreeView: a list of tree items (one level here), with selection and item events.
namespace Battlehub.UIControls
{
    public class TreeView : ItemsControl<TreeViewItemDataBindingArgs, TreeViewItem>
    {
    }
}
