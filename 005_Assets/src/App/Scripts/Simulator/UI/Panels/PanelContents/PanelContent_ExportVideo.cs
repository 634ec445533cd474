/*
 * Records a video of the camera path's playback. Start fills the frame-rate and format dropdowns
 * and sets a default output path on the desktop. DisableFrustumCulling sets up the capture: it
 * saves and zeroes the DeepLearningSuperSampling setting, points the export camera at a temporary
 * render texture, opens the "videorender" window, starts the capture and plays the path from its
 * beginning. CompleteExport stops the capture and closes the panel, while CancelExport abandons
 * it. Both then call EndExport, which undoes the setup using the values DisableFrustumCulling
 * stored, so it must run after that setup.
 */
using System;
using System.IO;
using System.Linq;
using Battlehub.RTEditor;
using Battlehub.Utils;
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    public class PanelContent_ExportVideo : PanelContent_ExportBase
    {
        [HideInInspector]
        public PanelContent_VideoPath videoPath;
        public OptionsEditorWithIcon frameRateEditor;
        public OptionsEditorWithIcon extensionEditor;

        public VideoRenderWindow videoRenderWindowPrefab;

        [HideInInspector]
        public RenderTexture renderTarget;

        private CaptureFromCamera capture;
        /// <summary>
        /// The export camera's own target texture, saved while the camera renders into renderTarget
        /// and put back in EndExport.
        /// </summary>
        private RenderTexture mainTarget;
        private VideoFormat videoCaptureExtension;
        /// <summary>
        /// Default frame rate until the user picks another option.
        /// </summary>
        private FrameRatePreset frameRate = FrameRatePreset.PC_60;
        private VideoRenderWindow videoRenderWindow;
        /// <summary>
        /// The DeepLearningSuperSampling value from before the export, restored by EndExport.
        /// </summary>
        private int preValue;


        /// <summary>
        /// Exposes frameRate as an int so frameRateEditor can bind to it. The option index is cast
        /// straight to the enum, so this only lines up when the enum's values run 0, 1, 2… in
        /// declaration order.
        /// </summary>
        int FrameRateIndex
        {
            get
            {
                var maximumSpeed = frameRate;
                return (int)maximumSpeed;
            }
            set
            {
                var requireBearing = value;
                frameRate = (FrameRatePreset)requireBearing;
            }
        }

        /// <summary>
        /// Same int binding as FrameRateIndex, here for the selected VideoFormat.
        /// </summary>
        int ExtensionIndex
        {
            get
            {
                var rotationForward = videoCaptureExtension;
                return (int)rotationForward;
            }
            set
            {
                var minimumSpeed = value;
                videoCaptureExtension = (VideoFormat)minimumSpeed;
            }
        }

        protected override void Start()
        {
            base.Start();
            capture = FindObjectOfType<CaptureFromCamera>();
            videoPath = PanelContent_Video.Instance.videoPathUI;

            FrameRatePreset[] frameRateValues = (FrameRatePreset[])Enum.GetValues(typeof(FrameRatePreset));
            // Labels are built in Enum.GetValues order, so option position i corresponds to the
            // enum value cast from i.
            frameRateEditor.Options = frameRateValues.Select(item => new RangeOptions.Option(VideoFormatExtensions.ToLabel(item), null)).ToArray();
            frameRateEditor.Init(this, this, Strong.PropertyInfo((PanelContent_ExportVideo p) => p.FrameRateIndex, null), label: LocalizationExtensions.Localize("Frame Rate", null));
            VideoFormat[] videoCaptureExtensionValues = (VideoFormat[])Enum.GetValues(typeof(VideoFormat));
            extensionEditor.Options = videoCaptureExtensionValues.Select(item => new RangeOptions.Option(VideoFormatExtensions.ToLabel(item), null)).ToArray();
            extensionEditor.Init(this, this, Strong.PropertyInfo((PanelContent_ExportVideo p) => p.ExtensionIndex, null), label: LocalizationExtensions.Localize("Format", null));
            // videoCaptureExtension still holds its default value here. For example, a path named
            // "Route1" whose format maps to "mp4" gives <Desktop>/Route1.mp4.
            FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), videoPath.CurrentData.Name + "." + VideoFormatExtensions.ToFileExtension(videoCaptureExtension));
        }

        protected override string GetExportPath()
        {
            VideoFormat[] videoFormatValues = (VideoFormat[])Enum.GetValues(typeof(VideoFormat));
            // Asks the user for a save location, offering the path's name as the default and one
            // filter per VideoFormat.
            return MapRequests.GetTextResponseAlt(LocalizationExtensions.Localize("Save Video", null), "", videoPath.CurrentData.Name,
                videoFormatValues.Select(item => new TaggedText(VideoFormatExtensions.ToLabel(item), new[] { VideoFormatExtensions.ToFileExtension(item) })).ToArray());
        }

        #region Video
        protected override void DisableFrustumCulling()
        {
            // Saved before zeroing so EndExport can restore it.
            preValue = VolumeManager.Instance.DeepLearningSuperSampling;
            VolumeManager.Instance.DeepLearningSuperSampling = 0;
            base.DisableFrustumCulling();
            // The capture writes into FilePath's folder, using FilePath's file name without its
            // extension as the prefix.
            var dir = Path.GetDirectoryName(FilePath);
            var name = Path.GetFileNameWithoutExtension(FilePath);

            capture.OutputFolderPath = dir;
            capture.FilenamePrefix = name;

            capture.CameraRenderResolution = VideoFormatExtensions.ToCaptureResolution(selectedResolution);
            capture.FrameRate = VideoFormatExtensions.ToFrameRateValue(frameRate);
            var res = VideoFormatExtensions.ToPixelSize(selectedResolution);
            // Temporary texture sized from the selected resolution. It is released in EndExport.
            renderTarget = RenderTexture.GetTemporary(res.x, res.y);
            mainTarget = exportCamera.targetTexture;
            exportCamera.targetTexture = renderTarget;
            var sim = (Editor as Sim_RuntimeEditor);
            var wm = sim.WindowManager;
            var window = wm.CreateWindow("videorender", out var descriptor);
            videoRenderWindow = window.GetComponentInChildren<VideoRenderWindow>();
            //"videorender"窗口的位置和大小
            wm.CreateLayoutInfo(window, descriptor, ToolbarSection.Massage, null, null);
            wm.ActivateWindow("videorender");

            videoRenderWindow.Init(this);
            // Capture starts before both progress values are reset and playback begins, so the
            // recording includes the path from its start.
            capture.StartCapture();
            videoPath.NodeProgress = 0f;
            videoPath.PlaybackProgress = 0f;
            videoPath.Play();
            Debug.Log($"[ExportVideo] <Path : {capture.OutputFolderPath}{capture.FilenamePrefix}.mp4> " +
                $"<Resolution : {capture.CameraRenderResolution}> <FrameRate : {capture.FrameRate}>");
        }
        #endregion

        /// <summary>
        /// Shared cleanup for both completion and cancellation. It closes the render window,
        /// restores the saved setting and camera target, returns camera control to the user and
        /// rewinds the path.
        /// </summary>
        public override void EndExport()
        {
            var sim = (Editor as Sim_RuntimeEditor);
            var wm = sim.WindowManager;
            wm.DestroyWindowsOfType("videorender");
            VolumeManager.Instance.DeepLearningSuperSampling = preValue;
            videoPath.UserCameraControl(true);
            videoPath.PlaybackProgress = 0f;
            videoPath.NodeProgress = 0f;
            RenderTexture.ReleaseTemporary(renderTarget);
            exportCamera.targetTexture = mainTarget;
        }

        public override void CompleteExport()
        {
            // Stops the capture before EndExport swaps the camera back to its original target.
            capture.StopCapture(false, false, false);
            MessageManager.Instance.Show("Complete", "Export Video", LogSeverity.Normal);
            EndExport();
            Close();
        }

        public override void CancelExport()
        {
            // Discards the capture instead of finalizing it, then runs the shared cleanup without
            // closing the panel.
            capture.CancelCapture();
            EndExport();
        }
    }
}
