/*
 * Shows and hides a loading overlay through a static instance; the -1001 execution order sets
 * Instance before most other scripts' Awake runs.
 */
using TMPro;
using UnityEngine;

namespace WelmeTor.UnityApp.Simulation
{
    [DefaultExecutionOrder(-1001)]
    public class LoadingManager : MonoBehaviour
    {
        public static LoadingManager Instance;

        public GameObject     loading;     
        public TextMeshProUGUI loadingText;

        private void Awake()
        {
            Instance = this;
        }

        public void Open()
        {
            // If the overlay is already open, return early so the progress already shown isn't
            // reset to 0.0%.
            if (loading.activeSelf) return;

            loading.SetActive(true);
            loadingText.text = "0.0%";
        }
        
        public void Close()
        {
            if (!loading.activeSelf) return;

            loading.SetActive(false);
        }

        public void SetProgress(string content, float progress)
        {
            if (!loading.activeSelf) return;

            // For example, progress 0.456 with content "Scene" shows "45%  Scene...", while zero
            // or negative progress shows only "Scene...".
            loadingText.text = progress > 0 ? $"{(int)(progress * 100)}%  {content}..." : content+"...";
        }
    }
}
