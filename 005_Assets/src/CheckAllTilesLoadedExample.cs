/*
 * Subscribes in Start to the static MapTile.OnAllTilesLoaded event and logs a message whenever it
 * fires.
 */
using UnityEngine;

#pragma warning disable 1591

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/CheckAllTilesLoadedExample")]
    public class CheckAllTilesLoadedExample : MonoBehaviour
    {
        private void OnAllTilesLoaded()
        {
            Debug.Log("All tiles loaded");
        }

        private void Start()
        {
            // Accessed through the type, so no map instance is needed.
            MapTile.OnAllTilesLoaded += OnAllTilesLoaded;
        }
    }
}
