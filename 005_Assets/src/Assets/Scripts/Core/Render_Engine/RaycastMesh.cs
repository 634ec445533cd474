/*
 * Wraps a native raycast mesh created on a RaycastDevice with fixed vertex and triangle counts.
 * Data goes in through SetVertices and SetTriangles and is finalized by Commit, and Raycast.Attach
 * calls them in that order before attaching the mesh to a scene. Release frees the handle, and
 * Dispose and the finalizer skip releasing once the disposed flag is set.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace WelmeTor.FileStream {

    public class RaycastMesh : IDisposable
    {
        [DllImport("Platform", EntryPoint = "raycast_mesh_new")]
        private static extern IntPtr RaycastMeshNew(IntPtr ptrDevice, int nVertices, int nTriangles);

        [DllImport("Platform", EntryPoint = "raycast_mesh_release")]
        private static extern void RaycastMeshRelease(IntPtr ptrMesh);

        [DllImport("Platform", EntryPoint = "raycast_mesh_set_vertices")]
        private static extern void RaycastMeshSetVertices(IntPtr ptrMesh,
                                                          [In, Out] Vector3[] vertices);

        [DllImport("Platform", EntryPoint = "raycast_mesh_set_triangles")]
        private static extern void RaycastMeshSetTriangles(IntPtr ptrMesh,
                                                           [In, Out] int[] triangles);

        [DllImport("Platform", EntryPoint = "raycast_mesh_commit")]
        private static extern void RaycastMeshCommit(IntPtr ptrMesh);

        internal IntPtr ptrMesh;
        private bool disposed = false;

        public RaycastDevice device;
        public readonly int nVertices;
        public readonly int nTriangles;

        /// <summary>
        /// The counts are fixed here. Raycast.Attach takes both from the same arrays it later
        /// passes in, so they agree.
        /// </summary>
        public RaycastMesh(RaycastDevice device, int nVertices, int nTriangles)
        {
            ptrMesh = RaycastMeshNew(device.ptrDevice, nVertices, nTriangles);
            this.device = device;
            this.nVertices = nVertices;
            this.nTriangles = nTriangles;
        }

        ~RaycastMesh()
        {
            Dispose();
        }

        public void Release()
        {
            RaycastMeshRelease(ptrMesh);
            disposed = true;
        }

        public void Dispose()
        {
            if (!disposed) {
                Release();
            }
        }

        /// <summary>
        /// The array is marshaled in and out, so the native side may both read and write it.
        /// </summary>
        public void SetVertices(Vector3[] vertices)
        {
            RaycastMeshSetVertices(ptrMesh, vertices);
        }

        /// <summary>
        /// Three indices per triangle. When the mesh is built by Raycast.Attach, this matches the
        /// nTriangles given to the constructor.
        /// </summary>
        public void SetTriangles(int[] triangles)
        {
            RaycastMeshSetTriangles(ptrMesh, triangles);
        }

        public void Commit()
        {
            RaycastMeshCommit(ptrMesh);
        }
    }
}
