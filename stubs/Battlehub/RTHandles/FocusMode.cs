// Stand-in for Battlehub's FocusMode.
namespace Battlehub.RTHandles
{
    public enum FocusMode
    {
        Default,
        Selected,
        AllSelected,
    }
}
