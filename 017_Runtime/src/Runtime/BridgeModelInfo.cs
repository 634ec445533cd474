/*
 * Statistics filled in by Bridge.ReadGeometry: mesh-prefixed fields count each mesh once, total
 * fields multiply by instance count, and biggest fields hold maxima.
 */
using System;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
    [Serializable]
    public class BridgeModelInfo
    {
        public long meshesCount;
        public long meshInstancesCount;
        public long meshVerticesCount;
        public long meshTrianglesCount;
        public long totalVerticesCount;
        public long totalTrianglesCount;
        [Space]
        public long biggestMeshVerticesCount;
        public long biggestMeshInstancesCount;
    }
}
