// Stand-in for AVPro Movie Capture's CaptureBase: captures frames at a frame rate while capturing, and writes each as
// a PNG image file (<OutputFolderPath>/<FilenamePrefix>_00000.png, ...): no video encoder is present. While it
// captures, the game's clock steps by one frame of its FrameRate (Time.captureFramerate), as an offline capture does.
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public class CaptureBase : MonoBehaviour
    {
        public string OutputFolderPath;
        public string FilenamePrefix = "MovieCapture";
        public float FrameRate = 30f;
        public enum Resolution
        {
            HD_1280x720,
            HD_1920x1080,
            UHD_2560x1440,
            UHD_3840x2160,
        }

        public Resolution CameraRenderResolution = Resolution.HD_1280x720;

        private bool capturing;
        private bool paused;
        private int previousCaptureFramerate;
        public int CapturedFrameCount { get; private set; }
        public string LastFilePath { get; private set; }

        public bool IsCapturing() => capturing;

        public virtual bool StartCapture()
        {
            Directory.CreateDirectory(OutputFolderPath);
            CapturedFrameCount = 0;
            capturing = true;
            paused = false;
            previousCaptureFramerate = Time.captureFramerate;
            Time.captureFramerate = Mathf.RoundToInt(FrameRate);
            return true;
        }

        public virtual void StopCapture(bool skipPendingFrames = false, bool ignorePendingFileWrites = false, bool ignoreFileWrite = false)
        {
            EndCapture();
        }

        public virtual void CancelCapture()
        {
            EndCapture();
            for (int i = 0; i < CapturedFrameCount; i++) File.Delete(FramePath(i));
            CapturedFrameCount = 0;
        }

        private void EndCapture()
        {
            if (capturing) Time.captureFramerate = previousCaptureFramerate;
            capturing = false;
        }

        public void PauseCapture() { paused = true; }

        public void ResumeCapture() { paused = false; }

        private string FramePath(int i) => Path.Combine(OutputFolderPath, FilenamePrefix + "_" + i.ToString("00000") + ".png");

        protected virtual Texture2D CaptureFrame()
        {
            Vector2Int size = PixelSize(CameraRenderResolution);
            return new Texture2D(size.x, size.y);
        }

        public static Vector2Int PixelSize(Resolution r)
        {
            switch (r)
            {
                case Resolution.HD_1920x1080: return new Vector2Int(1920, 1080);
                case Resolution.UHD_2560x1440: return new Vector2Int(2560, 1440);
                case Resolution.UHD_3840x2160: return new Vector2Int(3840, 2160);
                default: return new Vector2Int(1280, 720);
            }
        }

        protected virtual void LateUpdate()
        {
            if (!capturing || paused) return;
            Texture2D frame = CaptureFrame();
            LastFilePath = FramePath(CapturedFrameCount++);
            File.WriteAllBytes(LastFilePath, frame.EncodeToPNG());
        }
    }
}
