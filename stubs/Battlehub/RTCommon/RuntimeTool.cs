// Stand-in for Battlehub's RuntimeTool.
namespace Battlehub.RTCommon
{
    public enum RuntimeTool
    {
        None,
        Move,
        Rotate,
        Scale,
        View,
        Rect,
        Custom,
    }
}
