// Stand-in for UnityEngine.EventSystems.EventSystem: the scene's event system; the last one enabled is the current.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        /// <summary>The UI objects under the pointer: nothing is drawn here, so no UI is hit.</summary>
        public void RaycastAll(PointerEventData eventData, System.Collections.Generic.List<RaycastResult> raycastResults) => raycastResults.Clear();

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (current == this) current = null;
        }
        public int pixelDragThreshold { get; set; } = 10;
        // The player has no pointer device, so the pointer is never over a UI object.
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}
