/*
 * Keeps map markers between sessions as one XML string in PlayerPrefs. The static SaveMarkers
 * writes each marker's position and label under a single key, and on Start this component reads
 * that key back and creates a marker for each stored element.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/SaveMarkersExample")]
    public class SaveMarkersExample : MonoBehaviour
    {
        /// <summary>
        /// Saving and loading share this key, so changing it leaves earlier saved markers unread.
        /// </summary>
        private static string PREFS_KEY = "markers";

        private void Start()
        {
            TryLoadMarkers();
        }

        private void TryLoadMarkers()
        {
            if (!PlayerPrefs.HasKey(PREFS_KEY)) return;

            foreach (XmlElementWrapper node in XmlElementWrapper.ParseXmlLogged(PlayerPrefs.GetString(PREFS_KEY)))
            {
                Vector2 position = node.ReadStringValue<Vector2>("Position");
                string label = node.ReadStringValue<string>("Label");
                OnlineMapsMarkerManager.CreateItem(position, label);
            }
        }

        public static void SaveMarkers()
        {
            XmlElementWrapper xmlList = new XmlElementWrapper("Markers");

            foreach (OnlineMapsMarker marker in OnlineMapsMarkerManager.instance)
            {
                XmlElementWrapper markerNode = xmlList.AddEmptyChild("Marker");
                markerNode.AddVector2Element("Position", marker.position);
                markerNode.AddTextChild("Label", marker.label);
            }

            // Save writes the prefs to disk now rather than waiting for the application to quit.
            PlayerPrefs.SetString(PREFS_KEY, xmlList.OuterXml);
            PlayerPrefs.Save();
        }
    }
}
