using UnityEngine;

namespace WelmeTor.Integration.Unity.CielaSpike
{
    /// <summary>
    /// Provides the core routine content switching functionality for jumping threads.
    /// </summary>
    public static class Ninja
    {
        /// <summary>
        /// Unique identifier for switching to the Unity thread.
        /// </summary>
        public static readonly object JumpToUnity;

        /// <summary>
        /// Unique identifier for switching back to the background thread.
        /// </summary>
        public static readonly object JumpBack;

        /// <summary>
        /// These are two distinct object instances, so code receiving one can tell them apart, and
        /// apart from any other value, by reference alone.
        /// </summary>
        static Ninja()
        {
            JumpToUnity = new object();
            JumpBack = new object();
        }
    }
}
