// Stand-in for UnityEngine.Events.UnityEventBase: the listeners added at run time.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Listeners = new List<Delegate>();

        public int GetPersistentEventCount() => 0;
        public void RemoveAllListeners() => m_Listeners.Clear();

        internal void InvokeAll(params object[] args)
        {
            foreach (var listener in m_Listeners.ToArray()) listener.DynamicInvoke(args);
        }
    }
}
