/*
 * Exports one screenshot per saved viewport. Init stores the viewport list. When the base class
 * calls DisableFrustumCulling, each viewport's camera pose is applied in turn and a JPEG is
 * captured at the selected resolution. CompleteExport, which closes the panel, runs after the last
 * capture.
 */
using UnityEngine.UI;

using TMPro;

using UnityEngine.Events;

using Battlehub.RTCommon;

using System.Collections.Generic;

using System.IO;

using Cysharp.Threading.Tasks;


namespace WelmeTor.UnityApp.Simulation
{
    public class PanelContent_ExportViewports : PanelContent_ExportBase
    {
        /// <summary>
        /// Assigned only by Init, which must run before export starts.
        /// </summary>
        List<ViewportData> viewports;

        protected override void Start()
        {

            base.Start();
            // Path.Combine with a single element returns it unchanged, so the default target is
            // the desktop folder.
            FilePath = Path.Combine(new string[1] { System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory) });
        }

        protected override string GetExportPath()
        {
            return MapRequests.GetTextResponseSingle(LocalizationExtensions.Localize("Export Viewports", null), "", "", null);
        }

        public void Init(List<ViewportData> viewports)
        {

            this.viewports = viewports;
        }

        protected override void DisableFrustumCulling()
        {

            base.DisableFrustumCulling();
            UnityEngine.Debug.Log(viewports.Count);
            // The capture loop runs asynchronously, and the panel closes only after it finishes.
            CaptureViewportsAsync().GetAwaiter().OnCompleted(new System.Action(CompleteExport));
        }

        private async UniTask CaptureViewportsAsync()
        {

            Sim_SceneComponent sceneComponent = IOC.Resolve<Sim_SceneComponent>();
            UnityEngine.Debug.Log(viewports.Count);
            // Each capture is awaited before the camera moves, so every image shows its own pose;
            // viewport "Front" becomes FilePath/Front.jpg.
            foreach (ViewportData viewport in viewports)
            {
                UnityEngine.Debug.Log(viewport.cameraTransformValues);
                sceneComponent.ForceSetPositionAndRotation(viewport.cameraTransformValues.position, viewport.cameraTransformValues.rotation);
                await ScreenshotUtility.Instance.Capture(VideoFormatExtensions.ToPixelSize(selectedResolution), Path.Combine(FilePath, viewport.name + ".jpg"));
            }
        }

        public override void CancelExport()
        {

            // Cancelling closes the panel without running CompleteExport.
            Close();
        }

        public override void CompleteExport()
        {

            Close();
        }
    }
}
