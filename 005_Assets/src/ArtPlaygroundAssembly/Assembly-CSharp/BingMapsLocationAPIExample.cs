/*
 * On start, sends one request for the query "Moscow", and on each map click one for the map's
 * current position, both using the inspector-set key. Every response goes to one handler, which
 * logs the raw text and then each parsed result's name, point and info pairs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/BingMapsLocationAPIExample")]
    public class BingMapsLocationAPIExample : MonoBehaviour
    {
        public string key;

        private void Start()
        {
            BingGeocodeRequest.CreateForQuery29("Moscow", key, 5, false).ResultCallback += OnBingMapsLocation;
            OnlineMapsControlBase.instance.OnMapClick += OnMapClick;
        }

        private void OnMapClick()
        {
            BingGeocodeRequest.CreateAtPoint34(OnlineMaps.instance.position, key, false).ResultCallback += OnBingMapsLocation;
        }

        private static void OnBingMapsLocation(string response)
        {
            Debug.Log(response);

            ApiResult[] locations = BingGeocodeRequest.ParseGeocodeResults13(response);
            // A null parse result stops after logging "No results"; an empty array instead logs 0
            // and nothing more.
            if (locations == null)
            {
                Debug.Log("No results");
                return;
            }

            Debug.Log(locations.Length);
            foreach (ApiResult l in locations)
            {
                Debug.Log(l.name);
                Debug.Log(l.point);
                foreach (KeyValuePair<string, string> kvp in l.locationInfo)
                {
                    Debug.Log(kvp.Key + ": " + kvp.Value);
                }
                Debug.Log("------------------------------");
            }
        }
    }
}
