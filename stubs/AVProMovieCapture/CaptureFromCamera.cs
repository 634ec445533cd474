// Stand-in for AVPro Movie Capture's CaptureFromCamera: captures what a camera renders (a blank frame of the camera's
// background colour here: there is no renderer).
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public class CaptureFromCamera : CaptureBase
    {
        public Camera _camera;

        protected override Texture2D CaptureFrame()
        {
            Texture2D tex = base.CaptureFrame();
            Camera cam = _camera != null ? _camera : Camera.main;
            if (cam != null)
            {
                var pixels = new Color[tex.width * tex.height];
                for (int i = 0; i < pixels.Length; i++) pixels[i] = cam.backgroundColor;
                tex.SetPixels(pixels);
                tex.Apply();
            }
            return tex;
        }
    }
}
