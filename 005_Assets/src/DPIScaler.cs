/*
 * Keeps the CanvasScaler's scale factor at screen DPI divided by 96, never below 1.
 */
using UnityEngine;
using UnityEngine.UI;


public class DPIScaler : MonoBehaviour {




    private void UpdateDPI()
    {
        // Rechecks only every 100th frame, so OnEnable also does nothing unless the frame count
        // happens to be divisible by 100.
        if (Time.frameCount % 100 == 0)
        {
            var _canvasScaler = GetComponent<CanvasScaler>();
            float newwDPI = Mathf.Max(1, Screen.dpi / 96f);
            if (newwDPI != _canvasScaler.scaleFactor)
            {
                _canvasScaler.scaleFactor = newwDPI;
            }
        }
    }

    void OnEnable()
    {
        UpdateDPI();
    }

    void Update()
    {
        UpdateDPI();
    }
}
