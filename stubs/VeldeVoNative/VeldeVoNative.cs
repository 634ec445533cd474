// Stand-in for VeldeVoNative, the native IPC with the VeldeVo host program that streams a scene to the renderer.
// The host and its IPC are not here: RunVeldeVo says so and hands no data (VeldeVo then has nothing to build);
// a scene reaches the renderer through its scene.vrc file instead (VeldeVo.SerializeFrom).
// Compiled into WelmeTor.UnityApp.Bridge, whose types its callbacks carry.
using System;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
    public static class VeldeVoNative
    {
        public static Action onStart;
        public static Action onEnd;
        public static Action<string, string> onPath;
        public static Action<BridgeMaterial> onMaterial;
        public static Action<BridgeSingleMaterialMeshGroup> onMesh;
        public static Action<BridgeMeshInstance> onMeshInstance;
        public static Action<BridgeCylinder> onCylinder;
        public static Action<BridgeText> onBridgeText;

        public static void ChangeTitle(string title, string subTitle)
        {
        }

        public static void SetLoggingEnabled(bool materials, bool meshes, bool meshInstances, bool cylinders, bool texts)
        {
        }

        public static void RunVeldeVo(string pipeName, bool wait)
        {
            Debug.LogError("VeldeVo IPC (" + pipeName + "): the VeldeVo host is not present; no scene was received.");
        }

        public static void StopVeldeVo()
        {
        }
    }
}
