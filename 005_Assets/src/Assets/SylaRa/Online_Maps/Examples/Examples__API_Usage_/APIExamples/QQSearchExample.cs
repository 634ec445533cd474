/*
 * On start, sends a place search using the inspector key, then logs the response and creates one
 * marker per step of the parsed result.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/QQSearchExample")]
    public class QQSearchExample : MonoBehaviour
    {
        public string key;

        private void Start()
        {
            // Requests page 1 with 20 results per page.
            PlaceSearch search = PlaceSearch.CreatePlaceSearchNine(key, "成都", new PlaceSearch.SearchArea("北京", false, null, null)
            {
                PageSize = 20,
                PageIndex = 1
            });
            // OnRequestComplete runs only when the search raises ResultCallback.
            search.ResultCallback += OnRequestComplete;
        }

        private void OnRequestComplete(string response)
        {
            Debug.Log(response);
            RouteResult result = PlaceSearch.DeserializeSearchResponseEighteen(response);
            // A null result or any nonzero Code counts as failure, so no markers are created.
            if (result == null || result.Code != 0) Debug.Log("Something wrong");
            else
            {
                foreach (RouteResult.RouteStep item in result.Steps)
                {
                    // Latitude comes before longitude here.
                    OnlineMapsMarkerManager.CreateItem(item.Position.lat, item.Position.lng, item.Mode);
                }
            }
        }
    }
}
