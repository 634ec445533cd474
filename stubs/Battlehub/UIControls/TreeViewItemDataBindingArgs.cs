// Stand-in for Battlehub's TreeViewItemDataBindingArgs: item binding of a tree view, with whether it has children.
namespace Battlehub.UIControls
{
    public class TreeViewItemDataBindingArgs : ItemDataBindingArgs
    {
        public bool HasChildren { get; set; }
        public bool CanChangeParent { get; set; } = true;
        public bool CanBeParent { get; set; } = true;
    }
}
