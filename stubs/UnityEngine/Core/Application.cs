// Stand-in for UnityEngine.Application: a player build (isEditor false) whose data folders sit under the working folder.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_DataPath = Path.Combine(Directory.GetCurrentDirectory(), "Player_Data");
        private static string s_PersistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");

        /// <summary>Set by the player (--data-path) or a test.</summary>
        public static string dataPath { get => s_DataPath; set => s_DataPath = value; }
        public static string persistentDataPath { get { Directory.CreateDirectory(s_PersistentDataPath); return s_PersistentDataPath; } set => s_PersistentDataPath = value; }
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
