/*
 * Each map click sends a geocode request for the clicked coordinates, using the configured Google
 * key, and logs the raw response and the first parsed address. Start registers the click handler,
 * so clicks are only handled after Start has run.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// Example of how to get location name by coordinates.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/FindLocationNameExample")]
    public class FindLocationNameExample : MonoBehaviour
    {
        /// <summary>
        /// API Key for Google.
        /// </summary>
        public string googleAPIKey;

        private void Start()
        {
            OnlineMapsControlBase.instance.OnMapClick += new System.Action(OnMapClick);
        }

        private void OnMapClick()
        {
            // The coordinates are read when the click happens.
            MapRequest request = new MapRequest(OnlineMapsControlBase.instance.GetCoords(), googleAPIKey);
            request.StartGeocodeRequest();
            request.ResultCallback += OnRequestComplete;
        }

        private void OnRequestComplete(string response)
        {
            Debug.Log(response);
            LocationNameResult[] results = MapRequest.ParseGeocodeStatusResults(response);
            // The length check stops an empty result array from throwing when index zero is read.
            if (results.Length != 0) Debug.Log(results[0].formattedAddress);
        }
    }
}
