// Stand-in for CapturePanorama: captures an equirectangular panorama from a camera's position into saveImagePath and
// hands the file's path to the callback. The engine stand-in draws nothing, so the image is blank (black).
using System;
using System.IO;
using UnityEngine;

namespace CapturePanorama
{
    public class CapturePanorama : MonoBehaviour
    {
        public string saveImagePath = "";
        public int panoramaWidth = 512;

        public void CaptureScreenshotAsync(string filenameBase, Camera camera, Action<string> onCaptured)
        {
            var texture = new Texture2D(panoramaWidth, panoramaWidth / 2);
            var path = Path.Combine(saveImagePath, filenameBase + ".png");
            File.WriteAllBytes(path, texture.EncodeToPNG());
            onCaptured?.Invoke(path);
        }
    }
}
