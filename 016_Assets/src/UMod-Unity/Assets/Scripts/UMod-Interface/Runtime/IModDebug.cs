using System;
using UnityEngine;

namespace UMod
{
    /// <summary>
    /// Used by the mod context to control the mod host debugging features.
    /// </summary>
    public interface IModDebug
    {
        /// <summary>
        /// Each level pairs a plain message with a format-and-arguments overload; exceptions go
        /// through LogException.
        /// </summary>
        void LogMessage(string message);
        void LogMessage(string format, params object[] args);

        void LogWarning(string message);
        void LogWarning(string format, params object[] args);

        void LogError(string message);
        void LogError(string format, params object[] args);

        void LogException(Exception e);
    }
}
