// Stand-in for Battlehub's LayoutInfo: a node of the window layout (a window, or a split of two layouts).
namespace Battlehub.RTEditor
{
    /// <summary>
    /// This stub holds no fields, unlike Battlehub's LayoutInfo, which describes the layout node.
    /// </summary>
    public class LayoutInfo
    {
    }
}
