/*
 * Creates two markers, each carrying a LabelRule under the "data" key with its original label and
 * a zoom range. When the zoom changes, and once after setup, each marker shows its stored text if
 * the zoom is within its range and an empty label otherwise.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// Example of how to show marker labels only within a specified zoom range.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/ShowMarkerLabelsByZoomExample")]
    public class ShowMarkerLabelsByZoomExample : MonoBehaviour
    {
        private void UpdateMarkers()
        {
            OnlineMaps onlineMaps = OnlineMaps.instance;

            foreach (OnlineMapsMarker marker in OnlineMapsMarkerManager.instance)
            {
                // The "as" cast yields null for markers with no LabelRule, so their labels are
                // left untouched.
                LabelRule rl = marker["data"] as LabelRule;
                if (rl != null) marker.label = rl.Range.IsWithinLimits(onlineMaps.zoom) ? rl.Text : "";
            }
        }

        public class LabelRule
        {
            public OnlineMapsRange Range;
            public string Text;

            public LabelRule(string text, OnlineMapsRange range)
            {
                this.Text = text;
                this.Range = range;
            }
        }

        private void Start()
        {
            OnlineMaps onlineMaps = OnlineMaps.instance;

            OnlineMapsMarker marker1 = OnlineMapsMarkerManager.CreateItem(new Vector2(0, 0), null, "Marker 1");
            OnlineMapsMarker marker2 = OnlineMapsMarkerManager.CreateItem(new Vector2(10, 0), null, "Marker 2");

            // The label is stored before any update can blank it, so "Marker 1" can be restored
            // when the zoom returns into range.
            marker1["data"] = new LabelRule(marker1.label, new OnlineMapsRange(3, 10, 1, 20.999f));
            marker2["data"] = new LabelRule(marker2.label, new OnlineMapsRange(8, 15, 1, 20.999f));

            onlineMaps.OnChangeZoom += UpdateMarkers;
            // Labels match the starting zoom without waiting for a zoom change.
            UpdateMarkers();
        }
    }
}
