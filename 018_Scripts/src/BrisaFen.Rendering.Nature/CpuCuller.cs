using UnityEngine;
using BrisaFen.Rendering;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Distance culling of a cell's tiles on the CPU: Cache takes the camera for a cell, GetDistance then gives the
    /// distance from the camera to a tile (cached in the cell).
    /// </summary>
    public class CpuCuller
    {
        public readonly FrustumCuller FrustumCuller;
        private Vector3 _cameraPosition;
        private Vector3 _terrainPosition;

        public CpuCuller(FrustumCuller frustumCuller)
        {
            FrustumCuller = frustumCuller;
        }

        public void Cache(Cell cell, Vector3 terrainPosition, Vector3 cameraPosition)
        {
            _cameraPosition = cameraPosition;
            _terrainPosition = terrainPosition;
            cell.ClearCachedDistances();
        }

        internal float GetDistance(Cell cell, int x, int z, in Bounds tileBounds)
        {
            return Mathf.Sqrt(cell.GetCachedDistanceSqr(x, z, tileBounds, _cameraPosition, _terrainPosition));
        }
    }
}
