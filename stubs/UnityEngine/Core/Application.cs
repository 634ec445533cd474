// Stand-in for UnityEngine.Application: a player build (isEditor false) whose data folder sits under the working folder
// and whose persistent data folder is the Linux player's, $XDG_CONFIG_HOME (else ~/.config)/unity3d/<company>/<product>.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_DataPath = Path.Combine(Directory.GetCurrentDirectory(), "Player_Data");
        private static string s_PersistentDataPath;

        /// <summary>Set by the player (--data-path) or a test.</summary>
        public static string dataPath { get => s_DataPath; set => s_DataPath = value; }
        public static string persistentDataPath
        {
            get
            {
                var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config)) config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                var path = s_PersistentDataPath ?? Path.Combine(config, "unity3d", companyName, productName);
                Directory.CreateDirectory(path);
                return path;
            }
            set => s_PersistentDataPath = value;
        }
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string temporaryCachePath => Path.GetTempPath();
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isBatchMode => true;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string productName { get; set; } = "WelmeTor";
        public static string companyName { get; set; } = "WelmeTor";
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "2020.3.0f1";
        public static string identifier => "com.welmetor.app";
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static bool isQuitting { get; private set; }

        public static event Action quitting;
        // For the Unity app (005): the machine's network counts as a local area network; log messages are not
        // handed to listeners here.
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            isQuitting = true;
            quitting?.Invoke();
        }

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }
}
