/*
 * Plain mesh data: positions, UVs and triangle indices, plus edge index pairs drawn as lines.
 */
using System;

using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class NativeMesh
    {
        public Guid Id;
        public Vector3[] Vertices;
        public Vector2[] UV;
        public int[] Triangles;
    }

    public class NativeMeshInfo
    {
        public NativeMesh NativeMesh;
        public int[] Edges;
    }
}
