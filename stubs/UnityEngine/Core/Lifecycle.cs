// Stand-in plumbing: finds and calls the message methods (Awake, Start, Update, SendMessage targets...) by name,
// as the engine does, logging their exceptions instead of stopping the frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_Methods = new ConcurrentDictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int parameterCount)
        {
            return s_Methods.GetOrAdd((type, name, parameterCount), key =>
            {
                for (var t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var method = t.GetMethods(Flags).FirstOrDefault(m => m.Name == key.Item2 && m.GetParameters().Length == key.Item3);
                    if (method != null) return method;
                }
                return null;
            });
        }

        internal static bool Has(Object target, string name) => Find(target.GetType(), name, 0) != null;

        /// <summary>Calls a parameterless message method; an IEnumerator it returns runs as a coroutine.</summary>
        internal static void Call(Object target, string name)
        {
            var method = Find(target.GetType(), name, 0);
            if (method == null) return;
            var result = Invoke(target, method, null);
            if (result is IEnumerator routine && target is MonoBehaviour behaviour) behaviour.StartCoroutine(routine);
        }

        internal static bool Send(Object target, string name, object value)
        {
            var method = Find(target.GetType(), name, 1);
            if (method != null && (value == null || method.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
            {
                Invoke(target, method, new[] { value });
                return true;
            }
            method = Find(target.GetType(), name, 0);
            if (method == null) return false;
            var result = Invoke(target, method, null);
            if (result is IEnumerator routine && target is MonoBehaviour behaviour) behaviour.StartCoroutine(routine);
            return true;
        }

        private static object Invoke(Object target, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>Instantiate: references to objects of the copied hierarchy are pointed at their copies.</summary>
        internal static void RemapReferences(Component copy, Dictionary<Object, Object> map)
        {
            for (var t = copy.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(Flags))
                {
                    if (!typeof(Object).IsAssignableFrom(field.FieldType)) continue;
                    if (field.GetValue(copy) is Object value && map.TryGetValue(value, out var mapped)) field.SetValue(copy, mapped);
                }
            }
        }
    }
}
