// Stand-in for MiniEngineAO.AmbientOcclusion: its strength settings; when enabled it registers its (empty) command
// buffers and then calls DoAfterRegisterCommandBuffers, as the real component does.
using System;
using UnityEngine;

namespace MiniEngineAO
{
    public class AmbientOcclusion : MonoBehaviour
    {
        public float intensity = 1f;
        public float thicknessModifier = 1f;
        public Action DoAfterRegisterCommandBuffers;

        private void OnEnable() => DoAfterRegisterCommandBuffers?.Invoke();
    }
}
