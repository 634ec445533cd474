/*
 * Each frame, writes the current frame rate into a UI text, or blanks the text while Display is
 * off.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSCalculator : MonoBehaviour
{
    public bool Display = false;
    public Text text;

    private void Update()
    {
        UpdateFpsDisplay();
    }

    public void UpdateFpsDisplay()
    {
        if (text == null)
            return;
        if (!Display)
        {
            text.text = "";
            return;
        }
        // The rate comes from the last frame alone, with no averaging: a deltaTime of 0.02 gives
        // 50, and N0 rounds it to a whole number.
        float fps = 1.0f / Time.deltaTime;
        text.text = string.Format("Current Fps: {0:N0}", fps);
    }
}
