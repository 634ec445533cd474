// Stand-in for Real World Terrain's generation preferences (absent from the repository): what a generation made.
namespace SylaRa.RealWorldTerrain
{
    public class RealWorldTerrainPrefs
    {
        public TerrainResultType resultType = TerrainResultType.Terrain;
    }
}
