// Stand-in for UniRx.Triggers.ObservableDestroyTrigger: the component that AddTo puts on a GameObject; it disposes
// what was added to it when the GameObject is destroyed (at once, if it already is). On a GameObject that is not
// active the engine never calls OnDestroy, so the trigger watches it on the player loop until it wakes or is destroyed.
using System;
using System.Reactive.Disposables;
using UnityEngine;

namespace UniRx.Triggers
{
    [DisallowMultipleComponent]
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        private readonly CompositeDisposable m_Disposables = new CompositeDisposable();

        private bool m_Awake;
        private bool m_Watching;

        public bool IsCalledOnDestroy { get; private set; }

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (IsCalledOnDestroy)
            {
                disposable.Dispose();
                return;
            }
            m_Disposables.Add(disposable);
            if (m_Awake || m_Watching) return;
            m_Watching = true;
            PlayerLoop.Updated += Watch;
        }

        private void Awake() => m_Awake = true;

        private void Watch()
        {
            if (!m_Awake && this != null) return;
            PlayerLoop.Updated -= Watch;
            if (!m_Awake) OnDestroy();
        }

        private void OnDestroy()
        {
            IsCalledOnDestroy = true;
            m_Disposables.Dispose();
        }
    }
}
