/*
 * Creates two map markers, stores an XML element holding an ID under each one's "data" key, and
 * logs that XML when a marker is clicked.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/MarkerCustomDataExample")]
    public class MarkerCustomDataExample : MonoBehaviour
    {
        private void Start()
        {
            var marker1 = OnlineMapsMarkerManager.CreateItem(Vector2.zero, "Marker 1");
            var marker2 = OnlineMapsMarkerManager.CreateItem(new Vector2(10, 0), "Marker 2");

            XmlElementWrapper data1 = new XmlElementWrapper("MarkerData");
            data1.AddTextChild("ID", "marker1");
            // The click handler reads this back with the same "data" key.
            marker1["data"] = data1;

            XmlElementWrapper data2 = new XmlElementWrapper("MarkerData");
            data2.AddTextChild("ID", "marker2");
            marker2["data"] = data2;

            // Both markers share one handler, and the marker argument tells them apart.
            marker1.OnClick += OnMarkerClick;
            marker2.OnClick += OnMarkerClick;
        }

        private void OnMarkerClick(OnlineMapsMarkerBase marker)
        {
            // The as cast yields null for a null or non-XML value, so the check below logs a
            // message instead of throwing.
            XmlElementWrapper data = marker["data"] as XmlElementWrapper;
            if (data == null)
            {
                Debug.Log("The marker does not contain XML.");
                return;
            }

            Debug.Log(data.OuterXml);
            Debug.Log(data.ReadStringValue("ID"));
        }
    }
}
