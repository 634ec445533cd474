// Stand-in for Real World Terrain's Google geocoding result (absent from the repository).
namespace SylaRa.RealWorldTerrain.Webservices.Results
{
    public partial class RealWorldTerrainGoogleGeocodingResult
    {
    }
}
