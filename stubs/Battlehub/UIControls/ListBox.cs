// Stand-in for Battlehub's ListBox: a list of items with selection.
namespace Battlehub.UIControls
{
    public class ListBox : ItemsControl<ItemDataBindingArgs, ItemContainer>
    {
    }
}
