using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// Example - how to save markers and load them into PlayerPrefs.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/SaveMarker3DExample")]
    public class SaveMarker3DExample : MonoBehaviour
    {
        /// <summary>
        /// The prefab of the marker that will be created
        /// </summary>
        public GameObject markerPrefab;

        /// <summary>
        /// Scale markers
        /// </summary>
        public int markerScale = 20;

        /// <summary>
        /// Key for loading and saving markers in PlayerPrefs
        /// </summary>
        private static string MARKERS_KEY = "markers";

        private void Start()
        {
            TryLoadMarkers();
            OnlineMapsControlBase.instance.OnMapClick += OnMapClick;
        }

        private void OnGUI()
        {
            if (GUI.Button(new Rect(5f, 5f, 100f, 30f), "Save markers"))
            {
                SaveMarkers();
            }
        }

        /// <summary>
        /// Creates a marker where the map was clicked
        /// </summary>
        private void OnMapClick()
        {
            OnlineMapsMarker3DManager.CreateItem(OnlineMapsControlBase3D.instance.GetCoords(), markerPrefab).scale = markerScale;
        }

        /// <summary>
        /// Stores the positions of all markers in PlayerPrefs
        /// </summary>
        private static void SaveMarkers()
        {
            XmlElementWrapper markers = new XmlElementWrapper("Markers");
            foreach (OnlineMapsMarker3D marker in OnlineMapsInteractiveElementManager<OnlineMapsMarker3DManager, OnlineMapsMarker3D>.instance)
            {
                // Only the position is stored; scale and prefab come from this component's current
                // fields on load.
                markers.AddVector2Element("Marker", marker.position);
            }

            // Replaces any earlier list. With no markers, an empty Markers element is saved, and
            // loading it creates nothing.
            PlayerPrefs.SetString(MARKERS_KEY, markers.OuterXml);
            // Writes to disk now, so the markers survive the application being killed before it
            // quits.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Restores the markers saved in PlayerPrefs
        /// </summary>
        private void TryLoadMarkers()
        {
            if (!PlayerPrefs.HasKey(MARKERS_KEY))
            {
                return;
            }

            // Each child must be a Vector2 element as written by SaveMarkers; changing one format
            // breaks the other.
            foreach (object node in XmlElementWrapper.ParseXmlLogged(PlayerPrefs.GetString(MARKERS_KEY)))
            {
                OnlineMapsMarker3DManager.CreateItem(((XmlElementWrapper)node).ReadSelfValue<Vector2>(), markerPrefab).scale = markerScale;
            }
        }
    }
}
