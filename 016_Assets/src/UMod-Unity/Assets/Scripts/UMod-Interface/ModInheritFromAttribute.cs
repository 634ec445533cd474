/*
 * Lets a mod behaviour class name another class through an attribute, and reads that name back by
 * reflection. ModInherit looks up the attribute on its own runtime type and caches the name it
 * finds. It can also join the object name, that class name and a message into one dotted key.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace UMod
{
    /// <summary>
    /// AllowMultiple is false, so a class carries at most one of these, which the read of index
    /// zero relies on.
    /// </summary>
    [Serializable, AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false)]
    internal sealed class ModInheritFromAttribute : System.Attribute
    {
        public string TargetClass { get { return targetClass; } }
        private string targetClass = "";

        public ModInheritFromAttribute(string inheritFromClass)
        {
            this.targetClass = inheritFromClass;
        }
    }

    internal abstract class ModInherit : ModScriptBehaviour
    {
        #region Internal API
        private string cachedClass = "";
        internal string ScriptInheritsFrom
        {
            get
            {
                // Only a non-empty name is cached, so a type without the attribute repeats the
                // reflection lookup on every read.
                if (!string.IsNullOrEmpty(cachedClass))
                    return cachedClass;

                // Inherit flag false: an attribute on a base class is not seen, only one on the
                // concrete type.
                object[] customAttributes = GetType().GetCustomAttributes(typeof(ModInheritFromAttribute), false);
                if (customAttributes.Length == 0)
                {
                    return "";
                }
                ModInheritFromAttribute inheritAttr = customAttributes[0] as ModInheritFromAttribute;
                return cachedClass = inheritAttr.TargetClass;
            }
        }
        #endregion

        #region Message Invocation

        public void Invoke(string message)
        {
        }

        public void Invoke(string message, object param)
        {
        }

        public void Invoke(string message, params object[] param)
        {
        }

        public object InvokeReturn(string message)
        {
            return null;
        }

        public object InvokeReturn(string message, object param)
        {
            return null;
        }

        public object InvokeReturn(string message, params object[] param)
        {
            return null;
        }

        public T InvokeReturn<T>(string message)
        {
            return default(T);
        }

        public T InvokeReturn<T>(string message, object param)
        {
            return default(T);
        }

        public T InvokeReturn<T>(string message, params object[] param)
        {
            return default(T);
        }

        private string CreateMagicString(string message)
        {
            // Example: object "Door", class "BaseDoor" and message "Open" give
            // "Door.BaseDoor.Open".
            return string.Format("{0}.{1}.{2}", name, ScriptInheritsFrom, message);
        }
        #endregion

    }

}
