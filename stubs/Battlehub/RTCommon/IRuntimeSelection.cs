// Stand-in for Battlehub's IRuntimeSelection: the selected objects, the active one, and the change event.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public interface IRuntimeSelection
    {
        event RuntimeSelectionChanged SelectionChanged;
        Object activeObject { get; set; }
        GameObject activeGameObject { get; set; }
        Transform activeTransform { get; }
        Object[] objects { get; set; }
        GameObject[] gameObjects { get; }
        void Select(Object activeObject, Object[] selection);
        bool IsSelected(Object obj);
    }
}
