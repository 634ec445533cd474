// Stand-in for UMod's runtime library (UMod.Shared.Linker.TypeHandler_UnityEventBase): serializes a UnityEvent's
// persistent calls; on restore makes a new event of the field's type and has the deriving handler register each call.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UMod.Shared.Linker
{
    [Serializable]
    internal abstract class TypeHandler_UnityEventBase : LinkMember
    {
        [SerializeField]
        private List<UnityEventListener> listeners = new List<UnityEventListener>();

        public override IEnumerable<LinkMember> Members { get { yield break; } }

        public override void Serialize(Type type, object instance)
        {
            listeners.Clear();
            UnityEventBase eventBase = instance as UnityEventBase;
            if (eventBase == null) return;
            for (int i = 0; i < eventBase.GetPersistentEventCount(); i++)
                listeners.Add(new UnityEventListener(eventBase.GetPersistentTarget(i), eventBase.GetPersistentMethodName(i)));
        }

        public override object Deserialize(Type type)
        {
            UnityEventBase eventBase = (UnityEventBase)Activator.CreateInstance(type);
            foreach (UnityEventListener listener in listeners)
                RegisterEventListener(eventBase, listener);
            return eventBase;
        }

        protected abstract void RegisterEventListener(UnityEventBase eventBase, UnityEventListener listener);

        public override string ToString()
        {
            return string.Format("{0}({1})", GetType().Name, listeners.Count);
        }
    }
}
