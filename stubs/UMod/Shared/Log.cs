// Stand-in for UMod's runtime library (UMod.Shared.Log): UMod's log, written to the engine's console with its context.
using UnityEngine;

namespace UMod.Shared
{
    internal static class Log
    {
        public static void Message(object context, params object[] message) => Debug.Log(Format(context, message));

        public static void Warning(object context, params object[] message) => Debug.LogWarning(Format(context, message));

        public static void Error(object context, params object[] message) => Debug.LogError(Format(context, message));

        private static string Format(object context, object[] message)
        {
            string name = context is System.Type type ? type.Name : context?.GetType().Name;
            return string.Format("[UMod] {0}: {1}", name, string.Concat(message));
        }
    }
}
