using System.Runtime.InteropServices;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
    /// <summary>
    /// The log callbacks BridgeNative hands the native library (SetLogFunc, SetLogWarnFunc, SetLogErrorFunc):
    /// the library's messages go to the Unity console.
    /// </summary>
    public static class NativeLog
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LogFunc([MarshalAs(UnmanagedType.LPStr)] string message);

        public static readonly LogFunc Info = message => Debug.Log("[Bridge] " + message);
        public static readonly LogFunc Warn = message => Debug.LogWarning("[Bridge] " + message);
        public static readonly LogFunc Error = message => Debug.LogError("[Bridge] " + message);
    }
}
