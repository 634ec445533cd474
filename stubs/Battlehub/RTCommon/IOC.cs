// Stand-in for Battlehub's IOC: a registry of one object per type, resolved by that type.
using System;
using System.Collections.Generic;

namespace Battlehub.RTCommon
{
    public static class IOC
    {
        private static readonly Dictionary<Type, object> registered = new Dictionary<Type, object>();

        public static void Register<T>(T instance) { registered[typeof(T)] = instance; }

        public static void Unregister<T>(T instance)
        {
            if (registered.TryGetValue(typeof(T), out object o) && ReferenceEquals(o, instance)) registered.Remove(typeof(T));
        }

        public static T Resolve<T>()
        {
            if (registered.TryGetValue(typeof(T), out object o) && !(o is UnityEngine.Object u && u == null)) return (T)o;
            foreach (object value in registered.Values)
                if (value is T t && !(value is UnityEngine.Object v && v == null)) return t;
            return default(T);
        }

        public static void ClearAll() { registered.Clear(); }
    }
}
