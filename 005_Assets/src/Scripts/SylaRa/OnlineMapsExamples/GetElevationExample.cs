/*
 * Logs the elevation at each point clicked on the map: each click starts an elevation request for
 * the clicked coordinates, and its callback parses the response and logs the first result.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// Example of using API function GetElevation
    /// </summary>
    [AddComponentMenu(("SylaRa/Online Maps/\u0045xamples \u0028AP\u0049 Usage\u0029/GetElevationExample"))]
    public class GetElevationExample : MonoBehaviour
    {
        private void Start()
        {
            OnlineMapsControlBase.instance.OnMapClick += RequestElevation;
        }

        private void RequestElevation()
        {
            // The coordinates are read when the click is handled, and the callback is attached to
            // the request this call returns.
            ElevationRequest.CreateFromPointSingle(OnlineMapsControlBase.instance.GetCoords(), null, null, null).ResultCallback += OnRequestComplete;
        }

        private void OnRequestComplete(string response)
        {
            ApiResultItem[] results = ElevationRequest.ParseStatusResults(response);
            if (results == null)
            {
                UnityEngine.Debug.Log("Null result");
                return;
            }
            // Only the first item is logged, because the request was made for a single point.
            UnityEngine.Debug.Log(results[0].elevation);
        }
    }
}
