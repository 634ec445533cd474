// Stand-in for UnityEngine.UI.HorizontalLayoutGroup: lays out its children in a row.
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
