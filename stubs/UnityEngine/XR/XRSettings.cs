// Stand-in for UnityEngine.XR.XRSettings: no XR SDK is supported or loaded here.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        private static bool s_Enabled;
        public static string[] supportedDevices => new string[0];
        public static string loadedDeviceName => "";
        public static bool enabled { get => s_Enabled; set => s_Enabled = value && loadedDeviceName != ""; }
        public static void LoadDeviceByName(string[] prioritizedDeviceNameList) => Debug.Log("[XRSettings] no XR device present; nothing loaded");
    }
}
