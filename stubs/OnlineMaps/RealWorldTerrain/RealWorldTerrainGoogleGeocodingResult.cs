// Stand-in for Real World Terrain's Google geocoding result (absent from the repository): a geocoding result element
// (formatted address, place id, location).
using UnityEngine;

namespace SylaRa.RealWorldTerrain.Webservices.Results
{
    public partial class RealWorldTerrainGoogleGeocodingResult
    {
        public string formatted_address;
        public string place_id;
        public Vector2 location;

        public RealWorldTerrainGoogleGeocodingResult(XmlNodeWrapper node)
        {
            formatted_address = node.ReadString("formatted_address");
            place_id = node.ReadString("place_id");
            location = XmlNodeWrapper.ReadLngLat(node.SelectChild("geometry/location"));
        }
    }
}
