// Stand-in for UnityEngine.ScriptableObject: CreateInstance runs Awake and OnEnable.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        private static readonly List<ScriptableObject> s_All = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            lock (s_All) s_All.Add(instance);
            Lifecycle.Call(instance, "Awake");
            Lifecycle.Call(instance, "OnEnable");
            return instance;
        }

        /// <summary>
        /// An unknown name throws InvalidOperationException here; Unity returns null instead.
        /// </summary>
        public static ScriptableObject CreateInstance(string className) =>
            CreateInstance(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).First(t => t != null));

        internal static List<ScriptableObject> AllInstances()
        {
            lock (s_All) return s_All.Where(IsAlive).ToList();
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Lifecycle.Call(this, "OnDisable");
            Lifecycle.Call(this, "OnDestroy");
            lock (s_All) s_All.Remove(this);
            base.DestroyNow();
        }
    }
}
