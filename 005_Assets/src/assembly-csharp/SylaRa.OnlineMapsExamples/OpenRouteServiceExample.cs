/*
 * Requests a walking route between two fixed points when the component starts, then parses the
 * string response, draws its first feature as a red polyline and moves the map to that line's
 * first point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/OpenRouteServiceExample")]
    public class OpenRouteServiceExample : MonoBehaviour
    {
    private void Start()
    {
      // Two coordinate pairs flattened into one array, which FromPairs reads as consecutive pairs.
      double[] points = new double[4]{8.68175220489502, 49.4173469543457, 8.68288803100586, 49.40675735473633};
      CoordinateShape.CreationOptions parameters = new CoordinateShape.CreationOptions();
      parameters.Code2 = "ru";
      parameters.Kind = CoordinateShape.LineStyle.footWalking;
      // The result arrives later through OnComplete as a raw string.
      CoordinateShape.FromPairs(points, parameters).OnComplete += new System.Action<string>(this.OnRequestComplete);
    }

    private void OnRequestComplete(string respornse)
    {
      Debug.Log((object) respornse);
      GeoDataset dataset = CoordinateShape.ParseRouteResponse11(respornse);
      // Checking both null and empty is what makes the Features[0] read below safe.
      if (dataset == null || dataset.Features.Length == 0)
      {
        Debug.Log((object) "Open Route Service Directions failed.");
      }
      else
      {
        List<OnlineMapsVector2d> points = dataset.Features[0].Points;
        OnlineMapsInteractiveElementManager<OnlineMapsDrawingElementManager, DrawingElement>.AddItem(new PolylineLayer((IEnumerable) points, Color.red));
        // Assumes the first feature has at least one point.
        OnlineMaps.instance.position = OnlineMapsVector2d.ToVector2(points[0]);
      }
    }
  }
}
