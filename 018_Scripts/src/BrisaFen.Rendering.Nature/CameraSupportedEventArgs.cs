using System;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>
    /// Asks the CameraSupported handlers whether the renderer draws for this camera; a handler clears IsSupported to refuse it.
    /// </summary>
    public class CameraSupportedEventArgs : EventArgs
    {
        public Camera Camera { get; }

        public bool IsSupported { get; set; } = true;

        public CameraSupportedEventArgs(Camera camera)
        {
            Camera = camera;
        }
    }
}
