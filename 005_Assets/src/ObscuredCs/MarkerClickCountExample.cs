using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/MarkerClickCountExample")]
    public class MarkerClickCountExample : MonoBehaviour
    {
        // Marker prefab
        public GameObject prefab;

        private void Start()
        {
            // Create 2 markers
            OnlineMapsMarker3D marker1 = OnlineMapsMarker3DManager.CreateItem(new Vector2(0, 0), prefab);
            OnlineMapsMarker3D marker2 = OnlineMapsMarker3DManager.CreateItem(new Vector2(10, 0), prefab);
            // Add a custom field "clickCount"
            marker1["clickCount"] = new ClickCounter();
            marker2["clickCount"] = new ClickCounter();

            // Tell that when the marker will be clicked call a procedure Marker_OnClick
            marker1.OnClick += Marker_OnClick;
            marker2.OnClick += Marker_OnClick;
            // Only marker1 gets the press handler.
            marker1.OnPress += Marker_OnPress;
        }

        void Marker_OnClick(OnlineMapsMarkerBase marker)
        {
            // Obtain an instance of the click count.
            ClickCounter clickCount = marker["clickCount"] as ClickCounter;
            // A marker without a ClickCounter stored under "clickCount" yields null here and is
            // skipped, not counted.
            if (clickCount == null) return;
            clickCount.Count++;
            Debug.Log(clickCount.Count);
        }

        void Marker_OnPress(OnlineMapsMarkerBase marker)
        {
            Debug.Log("KJMLFDNGHLE");
        }

        // Click count class
        public class ClickCounter
        {
            public int Count;
        }
    }
}
