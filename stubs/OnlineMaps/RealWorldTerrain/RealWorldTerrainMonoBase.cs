// Stand-in for Real World Terrain's MonoBehaviour base (absent from the repository).
using UnityEngine;

namespace SylaRa.RealWorldTerrain
{
    public abstract partial class RealWorldTerrainMonoBase : MonoBehaviour
    {
        public abstract RealWorldTerrainItem GetItemByWorldPosition(Vector3 worldPosition);
        public abstract bool GetWorldPosition(Vector2 coordinates, out Vector3 result);
        public abstract bool GetWorldPosition(double longitude, double latitude, out Vector3 result);
    }
}
