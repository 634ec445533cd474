/*
 * Hooks the map control's input callbacks so it reports one touch while Z is held and none
 * otherwise, always positioned at the main camera's screen centre.
 */
using System;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/InterceptInputExample")]
    public class InterceptInputExample : MonoBehaviour
    {
        private int GetTouchCount()
        {
            if (!Input.GetKey(KeyCode.Z))
            {
                return 0;
            }
            return 1;
        }

        private Vector2 GetInputPosition()
        {
            // Viewport (0.5, 0.5) is the screen centre, e.g. (960, 540) on a 1920x1080 screen.
            return (Vector2)Camera.main.ViewportToScreenPoint(new Vector3(0.5f, 0.5f, 0f));
        }

        private void Start()
        {
            OnlineMapsControlBase.instance.OnGetInputPosition += new Func<Vector2>(GetInputPosition);
            OnlineMapsControlBase.instance.OnGetTouchCount += new Func<int>(GetTouchCount);
        }
    }
}
