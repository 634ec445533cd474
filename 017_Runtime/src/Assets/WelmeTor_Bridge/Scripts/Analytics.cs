/*
 * Posts usage events from the running app to hook endpoints under the analytics address given on
 * the command line, and sends nothing inside the Unity editor. Each event first awaits a network
 * lookup whose results are cached in static fields. It then builds a form from the scene name, the
 * network details and hardware info, adds any fields specific to that event, posts it and logs the
 * HTTP response code.
 */
using System;
using System.Globalization;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using WelmeTor.UnityApp.Common;

namespace WelmeTor.UnityApp.Bridge
{
    public static class Analytics{
        /// <summary>
        /// Cached lookup results shared by every event. GetNetworkInformation fills them and
        /// GetForm reads them, so they stay null until the first event runs outside the editor.
        /// </summary>
        private static string _region = null;
        private static string _ipAddress = null;
        private static string _macAddress = null;
    
    
            private static async UniTask GetNetworkInformation(){
                // One non-null field counts as cached, so the lookup runs only until a result
                // carries a value. If every field comes back null, the next event tries the lookup
                // again.
                if (_region != null || _ipAddress != null || _macAddress != null) return;
    
                var networkInformation = await IP318.GetNetworkInformation();
                _region = networkInformation.region;
                _ipAddress = networkInformation.ipAddress;
                _macAddress = networkInformation.macAddress;
    
            }
    
            /// <summary>
            /// Reads the static network fields without fetching them, so callers await
            /// GetNetworkInformation first; otherwise region, ip and mac are sent from whatever is
            /// cached.
            /// </summary>
            private static WWWForm GetForm()
            {
                // The active scene's name is sent as the app name, so this value depends on which
                // scene is loaded when the event fires.
                var appName = SceneManager.GetActiveScene().name;
                var systemInfo = $"deviceName: {SystemInfo.deviceName}\noperatingSystem: {SystemInfo.operatingSystem}\ngraphicsDeviceName: {SystemInfo.graphicsDeviceName}\ngraphicsDeviceVersion: {SystemInfo.graphicsDeviceVersion}\n" +
                                   $"graphicsShaderLevel: {SystemInfo.graphicsShaderLevel}\n" +
                                   $"supportsRayTracing: {SystemInfo.supportsRayTracing}";
    
               
                var form = new WWWForm();
                form.AddField("app", appName);
                form.AddField("region", _region);
                form.AddField("ip", _ipAddress);
                form.AddField("mac", _macAddress);
    
                form.AddField("ram", SystemInfo.systemMemorySize);
                form.AddField("vram", SystemInfo.graphicsMemorySize);
                
                form.AddField("system_info", systemInfo);
      
                return form;
            }
    
            public static async UniTask SendAnalyticsLaunch()
            {
                // Runs inside the editor return before any lookup or request, so launches during
                // development are never posted.
                if (Application.isEditor) return;
                
                await GetNetworkInformation();
    
                var form = GetForm();
    
                // The using declaration disposes the request when the method returns, after the
                // response code has been logged.
                using var www =
                    UnityWebRequest.Post(CommandLineArgs.AnalyticsAddress + "/workflow/hooks/YOUR_LAUNCH_HOOK_ID",
                        form);
                // The request result is not inspected beyond logging its response code below, so a
                // failed post is only visible in the log.
                await www.SendWebRequest();
    
                Debug.Log($"[Analytics] SendAnalyticsLaunch {www.responseCode}");
            }
    
    
            public static async UniTask SendAnalyticsPhotoTake(string size, float seconds)
            {
                if (Application.isEditor) return;
                
                await GetNetworkInformation();
    
                var form = GetForm();
                form.AddField("size", size);
                // Invariant culture fixes the decimal separator, so 1.5 seconds is sent as "1.5"
                // even where the system locale would write "1,5".
                form.AddField("time", seconds.ToString(CultureInfo.InvariantCulture));
    
                using var www =
                    UnityWebRequest.Post(CommandLineArgs.AnalyticsAddress + "/workflow/hooks/YOUR_PHOTO_TAKE_HOOK_ID",
                        form);
                await www.SendWebRequest();
    
                Debug.Log($"[Analytics] SendAnalyticsPhotoTake {www.responseCode}");
            }
    
    
            public static async UniTask SendAnalyticsAboutPage()
            {
                if (Application.isEditor) return;
                await GetNetworkInformation();
    
                var form = GetForm();
                using var www =
                    UnityWebRequest.Post(CommandLineArgs.AnalyticsAddress + "/workflow/hooks/YOUR_ABOUT_PAGE_HOOK_ID",
                        form);
                await www.SendWebRequest();
    
                Debug.Log($"[Analytics] SendAnalyticsAboutPage {www.responseCode}");
            }
    }
}
