/*
 * When the assigned video ends, loads the scene named after a "-welmetor-scene" command-line flag,
 * or "Simulate" when no such value is given. Awake hooks the handler, so videoPlayer must be set
 * before then.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

namespace WelmeTor.UnityApp.Simulation
{
    public class StartVideo : MonoBehaviour
    {
        public VideoPlayer videoPlayer;

        void Awake()
        {
            videoPlayer.loopPointReached += OnVideoFinished;
        }

        private void OnVideoFinished(VideoPlayer player)
        {
            string[] args = System.Environment.GetCommandLineArgs();
            string sceneName = "";
            // The loop has no break, so with repeated flags the last value wins, and a flag given
            // as the final argument is skipped.
            for (int j = 0; j < args.Length; j++)
            {
                if (args[j] == "-welmetor-scene" && j + 1 < args.Length)
                {
                    sceneName = args[j + 1];
                }
            }
            if (sceneName != "")
            {
                SceneManager.LoadScene(sceneName);
            }
            else
            {
                SceneManager.LoadScene("Simulate");
            }
        }
    }
}
