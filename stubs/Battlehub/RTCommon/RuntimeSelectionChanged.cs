// Stand-in for Battlehub's RuntimeSelectionChanged delegate: the objects selected before the change.
namespace Battlehub.RTCommon
{
    public delegate void RuntimeSelectionChanged(UnityEngine.Object[] unselectedObjects);
}
