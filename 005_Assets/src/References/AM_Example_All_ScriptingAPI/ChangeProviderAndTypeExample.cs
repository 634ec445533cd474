/*
 * On start, logs each map provider's title and map types to the Unity console, then assigns two
 * map type strings in turn to the shared OnlineMaps instance.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("Mapworks Labs/Online Maps/Examples (API Usage)/ChangeProviderAndTypeExample")]
    public class ChangeProviderAndTypeExample : MonoBehaviour
    {
        public ChangeProviderAndTypeExample()
        {
        }

        private void LogAllProvidersAndTypes()
        {
            foreach (MapProvider provider in MapProvider.GetProviders())
            {
                Debug.Log(provider.title);
                foreach (MapProvider.MapType mapType in provider.types) Debug.Log(mapType);
            }
        }

        private void Start()
        {
            LogAllProvidersAndTypes();
            OnlineMaps.instance.mapType = "google.satellite";
            // Runs after the satellite assignment, so this string is the last value assigned at
            // startup.
            OnlineMaps.instance.mapType = "arcgis";
        }
    }
}
