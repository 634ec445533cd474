// Stand-in for UnityEngine.Microphone: no recording device is present.
namespace UnityEngine
{
    public static class Microphone
    {
        /// <summary>
        /// Always empty in this stub; Unity lists the connected devices.
        /// </summary>
        public static string[] devices => new string[0];
    }
}
