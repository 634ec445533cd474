/*
 * Wraps a native scene, built on a RaycastDevice, that collects meshes and answers ray
 * intersection queries. Attach hands a mesh's native handle to the scene and returns the native
 * integer result, Commit commits the scene, and Intersect sends a Ray by value and receives hit
 * data back. Release and Dispose use the same disposed-flag pattern as RaycastDevice.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
namespace WelmeTor.FileStream {

    public class RaycastScene : IDisposable
    {
        [DllImport("Platform", EntryPoint = "raycast_scene_new")]
        private static extern IntPtr RaycastSceneNew(IntPtr ptrDevice);

        [DllImport("Platform", EntryPoint = "raycast_scene_release")]
        private static extern void RaycastSceneRelease(IntPtr ptrScene);

        [DllImport("Platform", EntryPoint = "raycast_scene_attach")]
        private static extern int RaycastSceneAttach(IntPtr ptrScene, IntPtr ptrMesh);

        [DllImport("Platform", EntryPoint = "raycast_scene_intersect")]
        private static extern bool RaycastSceneIntersect(IntPtr ptrScene,
                                                         Ray ray, ref RaycastHit hitInfo);

        [DllImport("Platform", EntryPoint = "raycast_scene_commit")]
        private static extern void RaycastSceneCommit(IntPtr ptrScene);

        internal IntPtr ptrScene;
        private bool disposed = false;

        public RaycastDevice device;

        public RaycastScene(RaycastDevice device)
        {
            ptrScene = RaycastSceneNew(device.ptrDevice);
            this.device = device;
        }

        ~RaycastScene()
        {
            Dispose();
        }

        public void Release()
        {
            RaycastSceneRelease(ptrScene);
            disposed = true;
        }

        public void Dispose()
        {
            if (!disposed) {
                Release();
            }
        }

        /// <summary>
        /// Passes only the mesh's native handle. The wrapper can be disposed afterwards, as
        /// Raycast.Attach does.
        /// </summary>
        public int Attach(RaycastMesh mesh)
        {
            return RaycastSceneAttach(ptrScene, mesh.ptrMesh);
        }

        /// <summary>
        /// hitInfo is first set to a default value, because an out parameter must be assigned
        /// before the native call fills it by reference. The returned bool reports whether a hit
        /// was found.
        /// </summary>
        public bool Intersect(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return RaycastSceneIntersect(ptrScene, ray, ref hitInfo);
        }

        public void Commit()
        {
            RaycastSceneCommit(ptrScene);
        }

        
    }
}
