// Stand-in for Terrain To Mesh's exported detail instances of one detail prototype: each one's position and scale.
using System.Collections.Generic;
using UnityEngine;

namespace AmazingAssets.TerrainToMesh
{
    public class DetailPrototypesData
    {
        public DetailPrototype detailPrototype;
        public List<Vector3> position = new List<Vector3>();
        public List<Vector3> scale = new List<Vector3>();
    }
}
