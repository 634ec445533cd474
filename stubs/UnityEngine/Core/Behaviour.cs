// Stand-in for UnityEngine.Behaviour: a component that can be enabled; drives Awake/OnEnable/OnDisable/OnDestroy.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool m_Enabled = true;
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_EnableCalled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (gameObject == null || !gameObject.activeInHierarchy) return;
                if (value) OnBecameActive();
                else CallDisable();
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && gameObject != null && gameObject.activeInHierarchy;

        internal void OnBecameActive()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                Lifecycle.Call(this, "Awake");
            }
            if (m_Enabled && !m_EnableCalled && !m_Destroyed)
            {
                m_EnableCalled = true;
                Lifecycle.Call(this, "OnEnable");
            }
        }

        internal void OnBecameInactive() => CallDisable();

        private void CallDisable()
        {
            if (!m_EnableCalled) return;
            m_EnableCalled = false;
            OnDisabled();
            Lifecycle.Call(this, "OnDisable");
        }

        internal virtual void OnDisabled() { }

        internal override void DestroyComponent(bool wasActive)
        {
            CallDisable();
            if (m_Awoken) Lifecycle.Call(this, "OnDestroy");
            base.DestroyComponent(wasActive);
        }

        internal override Component CloneComponent(GameObject owner)
        {
            var copy = (Behaviour)base.CloneComponent(owner);
            copy.m_Awoken = false;
            copy.m_Started = false;
            copy.m_EnableCalled = false;
            return copy;
        }
    }
}
