// Stand-in for Real World Terrain's building component (absent from the repository).
using UnityEngine;

namespace SylaRa.RealWorldTerrain
{
    public partial class RealWorldTerrainBuilding : MonoBehaviour
    {
    }
}
