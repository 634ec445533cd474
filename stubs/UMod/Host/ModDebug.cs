// Stand-in for the UMod host (UMod runtime): IModDebug, a mod's log in the engine's console, named by the mod.
using System;
using UnityEngine;

namespace UMod
{
    internal sealed class ModDebug : IModDebug
    {
        private readonly string modName;

        public ModDebug(string modName) { this.modName = modName; }

        public void LogMessage(string message) => Debug.Log("[" + modName + "] " + message);
        public void LogMessage(string format, params object[] args) => LogMessage(string.Format(format, args));
        public void LogWarning(string message) => Debug.LogWarning("[" + modName + "] " + message);
        public void LogWarning(string format, params object[] args) => LogWarning(string.Format(format, args));
        public void LogError(string message) => Debug.LogError("[" + modName + "] " + message);
        public void LogError(string format, params object[] args) => LogError(string.Format(format, args));
        public void LogException(Exception e) => LogError(e.ToString());
    }
}
