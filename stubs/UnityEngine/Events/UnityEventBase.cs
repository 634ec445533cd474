// Stand-in for UnityEngine.Events.UnityEventBase: the listeners added at run time.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Listeners = new List<Delegate>();

        [SerializeField] internal readonly List<KeyValuePair<Object, string>> m_PersistentCalls = new List<KeyValuePair<Object, string>>();

        public int GetPersistentEventCount() => m_PersistentCalls.Count;
        public Object GetPersistentTarget(int index) => m_PersistentCalls[index].Key;
        public string GetPersistentMethodName(int index) => m_PersistentCalls[index].Value;

        /// <summary>A call that the scene file holds (the editor's UnityEventTools.AddPersistentListener).</summary>
        public void AddPersistentListener(Object target, string methodName) => m_PersistentCalls.Add(new KeyValuePair<Object, string>(target, methodName));
        public void RemoveAllListeners() => m_Listeners.Clear();

        internal void InvokeAll(params object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (Object.IsAlive(call.Key)) Lifecycle.Call(call.Key, call.Value, args);
            }
            foreach (var listener in m_Listeners.ToArray()) listener.DynamicInvoke(args);
        }
    }
}
