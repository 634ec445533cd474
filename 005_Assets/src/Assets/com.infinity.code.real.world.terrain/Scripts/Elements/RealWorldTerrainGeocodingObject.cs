/*
 * Holds a Google geocoding result on a scene object, hidden from the Add Component menu.
 */
using SylaRa.RealWorldTerrain.Webservices.Results;
using UnityEngine;

namespace SylaRa.RealWorldTerrain
{
    [AddComponentMenu("")]
    public class RealWorldTerrainGeocodingObject : MonoBehaviour
    {
        public RealWorldTerrainGoogleGeocodingResult info;
    }
}
