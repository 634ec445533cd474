// Stand-in for Battlehub's RegionSplitType: where a window is docked beside another.
namespace Battlehub.UIControls.DockPanels
{
    public enum RegionSplitType
    {
        None,
        Left,
        Top,
        Right,
        Bottom,
    }
}
