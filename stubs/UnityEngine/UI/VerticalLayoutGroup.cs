// Stand-in for UnityEngine.UI.VerticalLayoutGroup: lays out its children in a column.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
