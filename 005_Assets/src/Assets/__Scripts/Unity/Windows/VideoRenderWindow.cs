
/*
 * Mirrors a video export's progress in a window. Init must run first: it binds the export panel,
 * shows the path's duration, hooks up the cancel button and shows the panel's render target as the
 * preview. After that, each LateUpdate copies the path's time and progress into the window and
 * asks the panel to complete the export once the path reports its end.
 */
using UnityEngine;
using Battlehub.RTEditor.Views;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
namespace WelmeTor.UnityApp.Simulation
{
    public class VideoRenderWindow : View
    {
        public RawImage preview;
        public Slider progressSlider;
        public TextMeshProUGUI currentTime;
        public TextMeshProUGUI totalTime;
        public Button cancelRenderButton;

        /// <summary>
        /// Stays false until Init runs, so LateUpdate never reads the unset panel. Cancelling
        /// clears it to stop the per-frame polling.
        /// </summary>
        private bool isRendering;
        private PanelContent_ExportVideo exportPanel;

        public void Init(PanelContent_ExportVideo panel)
        {
            exportPanel = panel;
            totalTime.text = "/  " + PanelContent_VideoPath.TimeConversion((int)exportPanel.videoPath.Duration);
            cancelRenderButton.onClick.AddListener(OnCancelRender);
            preview.texture = exportPanel.renderTarget;
            isRendering = true;
        }

        private void LateUpdate()
        {
            if (!isRendering)
            {
                return;
            }
            currentTime.text = exportPanel.videoPath.currentTime.text;
            progressSlider.value = exportPanel.videoPath.NodeProgress;
            if (exportPanel.videoPath.IsAtEnd)
                exportPanel.CompleteExport();
        }

        private void OnCancelRender()
        {
            // Cleared before CancelExport so later frames stop polling the path and cannot request
            // completion.
            isRendering = false;
            exportPanel.CancelExport();
        }
    }
}
