/*
 * Measures frame rate while toggled on with F6 and draws it as a green label near the bottom
 * centre of the screen. Update averages per-frame rates over windows of about one second, and
 * OnGUI only shows the last finished average.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelmeTor.UnityApp.Simulation
{
    public class Fps : MonoBehaviour
    {
        private float updateInterval = 1.0f;
        /// <summary>
        /// The label shows this starting value until the first window completes.
        /// </summary>
        private float fps = 15.0f;
        private float accumulated = 0.0f;
        private float frames;
        private float timeLeft;
        private float lastTime;

        public bool show;

        void Start()
        {
            DontDestroyOnLoad(gameObject);
            timeLeft = updateInterval;
            lastTime = Time.realtimeSinceStartup;
        }

        void Update()
        {
            if (Input.GetKeyUp(KeyCode.F6))
            {
                show = !show;
            }

            if (show)
            {
                frames++;
                // Unscaled real time is used, so Time.timeScale does not skew the reading.
                float timeNow = Time.realtimeSinceStartup;
                float deltaTime = timeNow - lastTime;
                lastTime = timeNow;

                timeLeft -= deltaTime;
                // This averages per-frame rates rather than counting frames over time: frames of
                // 0.01s and 0.03s give (100+33.3)/2≈66.7, not 50.
                accumulated += 1f / deltaTime;

                if (timeLeft <= 0)
                {
                    fps = accumulated / frames;
                    timeLeft = updateInterval;
                    accumulated = 0f;
                    frames = 0f;
                }
            }
        }

        void OnGUI()
        {
            if (show)
            {
                GUIStyle bb = new GUIStyle();
                bb.border = new RectOffset(10, 10, 10, 10);

                bb.fontSize = 50;

                bb.fontStyle = FontStyle.BoldAndItalic;

                GUI.Label(new Rect(Screen.width / 2 - 50, Screen.height - 100, 200, 200),
                    "<color=#00ff00><size=30>FPS:" + fps.ToString("f2") + "</size></color>", bb);
            }
        }
    }
}
