// Stand-in for Terrain To Mesh's exported trees of one prototype: its prefab and each tree's position and scale.
using System.Collections.Generic;
using UnityEngine;

namespace AmazingAssets.TerrainToMesh
{
    public class TreePrototypesData
    {
        public GameObject prefab;
        public List<Vector3> position = new List<Vector3>();
        public List<Vector3> scale = new List<Vector3>();
    }
}
