/*
 * Once the component starts, it requests a 32 by 32 grid of elevations for the map's visible
 * corners, relative to sea level and in JSON. It logs the raw reply, the elevation count from the
 * parsed result and the first cell of a filled grid.
 */
using System;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// Bing API usage example
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/BingMapsElevationsExample")]
    public class BingMapsElevationsExample : MonoBehaviour
    {
        public string key;

        private void Start()
        {
            double tlx, tly, brx, bry;
            OnlineMaps.instance.GetCorners(out tlx, out tly, out brx, out bry);
            // The 32 by 32 grid size matches the array that Elevationstring fills.
            ElevationLoader.CreateBoundedSourceByName(key, tlx, tly, brx, bry, 32, 32, ElevationLoader.VerticalDatum.sealevel, ElevationLoader.ResponseFormat.json).ResultCallback += Elevationstring;
        }

        private void Elevationstring(string json)
        {
            Debug.Log(json);
            var geoData = ElevationLoader.ReadResultStrict(json, ElevationLoader.ResponseFormat.json);

            // Only the first resource of the first resource set is counted.
            if (geoData != null) Debug.Log(geoData.ResourceSets[0].Resources[0].Elevations.Length);
            else Debug.Log("Result is null");

            var v = new short[32, 32];
            // The target is typed as Array so the call can accept a one- or two-dimensional target
            // by ref.
            Array elevations = v;
            ElevationLoader.TryFillOneOrTwoDimensional(json, ElevationLoader.ResponseFormat.json, ref elevations);
            Debug.Log(v[0, 0]);
        }
    }
}
