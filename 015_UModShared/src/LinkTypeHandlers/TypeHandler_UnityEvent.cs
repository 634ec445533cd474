using UnityEngine.Events;

namespace UMod.Shared.Linker.TypeHandler
{
    [LinkTypeHandler(typeof(UnityEvent))]
    internal sealed class TypeHandler_UnityEvent : TypeHandler_UnityEventBase
    {
        // Runtime invocations are relayed back to the listener
        // through a bridge struct instance which holds the
        // listener and is registered with the UnityEvent.
        protected override void RegisterEventListener(
            UnityEventBase eventBase, UnityEventListener listener)
        {
            // Taking bridge.ModRuntimeEventHandler boxes a copy of the struct, so listener must be
            // assigned before AddListener; later changes to bridge would not reach the event.
            ModBridge_UnityEventNoArgHandler bridge =
                new ModBridge_UnityEventNoArgHandler
                {
                    listener = listener
                };

            // Only plain UnityEvent instances get the listener; other UnityEventBase types are
            // passed over.
            if (eventBase is UnityEvent)
            {
                (eventBase as UnityEvent).AddListener(
                    bridge.ModRuntimeEventHandler
                );
            }
        }

        // Safe wrapper for a non-specialized UnityEvent
        private struct ModBridge_UnityEventNoArgHandler
        {
            public UnityEventListener listener;

            public void ModRuntimeEventHandler()
            {
                listener.RuntimeInvoke();
            }
        }
    }
}
