using System;
using UnityEngine;
using System.Reflection;
using System.Diagnostics;

namespace UMod
{
    using UMod.Interface.Runtime;

    /// <summary>
    /// Provide access to the current mod context of any calling mod scripts.
    /// </summary>
    public class ModContextProvider
    {
        /// <summary>
        /// Retrieve the current mod context of the calling mod script.
        /// </summary>
        /// <returns>An interface implementation providing mod functions.</returns>
        public static IModContext GetContext()
        {
            // Frame 1 is the direct caller, so this must be called from the mod script's own
            // method. Going through a helper, or a call the JIT inlines, hands over a different
            // declaring type.
            StackFrame frame = new StackFrame(1);  // Skip 1 frame (the current one)
            Type typeContext = frame.GetMethod().DeclaringType; // Get the type, that declared the method in current context.

            return GetContext(typeContext);
        }

        /// <summary>
        /// Retrieve the mod context in a type context.
        /// </summary>
        /// <param name="typeContext">The type context to receive the context from.</param>
        /// <returns>An interface implementation providing mod functions.</returns>
        public static IModContext GetContext(Type typeContext)
        {
            // Returns null rather than throwing while no host has registered a handler.
            if (OnRuntimeRequestHostContext != null)
                return OnRuntimeRequestHostContext.Invoke(typeContext);

            return null;
        }

        /// <summary>
        /// Retrieve a host context in a type context.
        /// </summary>
        /// <param name="typeContext">The type context to receive the context from.</param>
        /// <returns>A host context implementation providing mod functions.</returns>
        internal static HostContext GetHostContext(Type typeContext)
        {
            if (OnRuntimeRequestHostContext != null)
                return OnRuntimeRequestHostContext.Invoke(typeContext);

            return null;
        }

        /// <summary>
        /// Set by the host. If several handlers are combined, only the last one's return value is
        /// used.
        /// </summary>
        internal static Func<Type, HostContext> OnRuntimeRequestHostContext;
    }
}
