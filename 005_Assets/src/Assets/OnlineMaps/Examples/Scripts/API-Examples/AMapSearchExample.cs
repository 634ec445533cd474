/*
 * On start, sends a text search for a fixed keyword and city, then logs the raw response, parses
 * it and places one map marker per returned point of interest.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// Show example search using A-Map search
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/AMapSearchExample")]
    public class AMapSearchExample : MonoBehaviour
    {
        /// <summary>
        /// Passed to the search parameters in Start, so it must be set before the component starts.
        /// </summary>
        public string key;

        private void OnComplete(string response)
        {
            Debug.Log(response);
            SearchResponse root = MapSearchService.GetResult(response);
            // A null parse result or any status other than 1 leaves the map without markers.
            if (root == null || root.status != 1)
            {
                return;
            }

            foreach (SearchResponse.SearchResult item in root.pois)
            {
                double px, py;
                item.GetLocation(out px, out py);
                OnlineMapsMarkerManager.CreateItem(px, py, item.name);
            }
        }

        private void Start()
        {
            MapSearchService.TextParams args = new MapSearchService.TextParams(key);
            args.keywords = "北京大学";
            args.city = "beijing";
            // OnComplete receives the raw response string.
            MapSearchService.Search(args).ResultCallback += OnComplete;
        }
    }
}
