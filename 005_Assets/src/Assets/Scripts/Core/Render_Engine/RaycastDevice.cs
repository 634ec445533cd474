/*
 * Owns a native raycast device handle from the Platform library. The constructor creates it,
 * Release frees it and sets the disposed flag, and Dispose (also run by the finalizer) calls
 * Release only while that flag is unset. RaycastScene and RaycastMesh are created from this
 * handle.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace WelmeTor.FileStream {

    //===============================================
    // Helper class
    //===============================================
    public class RaycastDevice : IDisposable
    {
        [DllImport("Platform", EntryPoint = "raycast_device_new")]
        private static extern IntPtr RaycastDeviceNew();

        [DllImport("Platform", EntryPoint = "raycast_device_release")]
        private static extern void RaycastDeviceRelease(IntPtr ptrDevice);

        internal IntPtr ptrDevice;
        private bool disposed = false;

        public RaycastDevice()
        {
            ptrDevice = RaycastDeviceNew();
        }

        ~RaycastDevice()
        {
            Dispose();
        }

        public void Release()
        {
            RaycastDeviceRelease(ptrDevice);
            disposed = true;
        }

        public void Dispose()
        {
            if (!disposed) {
                Release();
            }
        }
    }
}
