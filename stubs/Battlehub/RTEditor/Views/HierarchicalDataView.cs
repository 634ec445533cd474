// Stand-in for Battlehub's HierarchicalDataView: a view that shows a tree of items.
namespace Battlehub.RTEditor.Views
{
    public class HierarchicalDataView : View
    {
    }
}
