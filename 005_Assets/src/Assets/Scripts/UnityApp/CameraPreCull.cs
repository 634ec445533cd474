using System;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    // Put on a camera: tells the scripts that follow every camera (rulers, comments, avatars) when it is about to
    // cull and to render, so they can face it.
    [RequireComponent(typeof(Camera))]
    public class CameraPreCull : MonoBehaviour
    {
        public static event Action onPreCull;
        public static event Action onPreRender;

        private void OnPreCull() => onPreCull?.Invoke();
        private void OnPreRender() => onPreRender?.Invoke();
    }
}
