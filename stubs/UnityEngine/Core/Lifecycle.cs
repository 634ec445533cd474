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

        /// <summary>Calls a message method that takes these arguments (e.g. OnRenderImage(source, destination)).</summary>
        internal static void Call(Object target, string name, params object[] args)
        {
            var method = Find(target.GetType(), name, args.Length);
            if (method != null) Invoke(target, method, args);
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
                    // (an array of objects is the copy's own: its items are re-pointed in place)
                    if (field.FieldType.IsArray && typeof(Object).IsAssignableFrom(field.FieldType.GetElementType()) && field.GetValue(copy) is Object[] items)
                        for (var i = 0; i < items.Length; i++)
                            if (items[i] != null && map.TryGetValue(items[i], out var item)) items[i] = item;
                    if (!typeof(Object).IsAssignableFrom(field.FieldType)) continue;
                    if (field.GetValue(copy) is Object value && map.TryGetValue(value, out var mapped)) field.SetValue(copy, mapped);
                }
            }
        }

        /// <summary>The serializer's rule: a field is saved with the scene or prefab when it is public (and not readonly)
        /// or [SerializeField], not [NonSerialized], and of a type the engine saves.</summary>
        private static bool IsSerialized(FieldInfo field) =>
            !field.IsStatic && !field.IsNotSerialized && (field.IsPublic && !field.IsInitOnly || field.IsDefined(typeof(SerializeField), false))
            && Saves(field.FieldType);

        private static bool Saves(Type type)
        {
            if (type.IsArray) return type.GetArrayRank() == 1 && Saves(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Saves(type.GetGenericArguments()[0]);
            if (type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            return IsSerializableClass(type);
        }

        private static bool IsSerializableClass(Type type) =>
            type.IsClass && !type.IsAbstract && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !typeof(Object).IsAssignableFrom(type)
            && type != typeof(string) && !(type.Namespace ?? "").StartsWith("System") && type.GetConstructor(Flags & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null;

        /// <summary>AddComponent: as the engine's serializer, a saved field of a serializable class, array or list is never null.</summary>
        internal static void InitSerializedFields(object target, int depth = 0)
        {
            if (depth > 7) return;
            for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(Flags))
                {
                    if (!IsSerialized(field) || field.GetValue(target) != null) continue;
                    var type = field.FieldType;
                    if (type.IsArray) field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) field.SetValue(target, Activator.CreateInstance(type));
                    else if (IsSerializableClass(type))
                    {
                        var value = Activator.CreateInstance(type, true);
                        InitSerializedFields(value, depth + 1);
                        field.SetValue(target, value);
                    }
                }
            }
        }

        /// <summary>Instantiate: the copy's saved fields are copied (serializable classes, arrays and lists deeply); the
        /// others take the values that a new instance starts with, as the engine's copy does.</summary>
        internal static void CopySerializedFields(object original, object copy)
        {
            var fresh = Activator.CreateInstance(original.GetType(), true);
            for (var t = original.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(Flags))
                {
                    field.SetValue(copy, IsSerialized(field) ? DeepCopy(field.GetValue(original)) : field.GetValue(fresh));
                }
            }
        }

        private static object DeepCopy(object value)
        {
            if (value == null) return null;
            var type = value.GetType();
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (var i = 0; i < copy.Length; i++) copy.SetValue(DeepCopy(copy.GetValue(i)), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(DeepCopy(item));
                return list;
            }
            if (!IsSerializableClass(type)) return value;
            var result = Activator.CreateInstance(type, true);
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(Flags))
                {
                    if (IsSerialized(field)) field.SetValue(result, DeepCopy(field.GetValue(value)));
                }
            }
            return result;
        }
    }
}
