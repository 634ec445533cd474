// Stand-in for UnityEngine.MonoBehaviour: coroutines, Invoke, print; the player loop calls its message methods.
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new System.NullReferenceException("routine is null");
            if (!isActiveAndEnabled && !(gameObject != null && gameObject.activeInHierarchy))
            {
                Debug.LogError(string.Format("Coroutine couldn't be started because the the game object '{0}' is inactive!", name));
                return null;
            }
            return PlayerLoop.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var method = Lifecycle.Find(GetType(), methodName, value == null ? 0 : 1) ?? Lifecycle.Find(GetType(), methodName, 1);
            if (method == null)
            {
                Debug.LogError(string.Format("Coroutine '{0}' couldn't be started!", methodName));
                return null;
            }
            var routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
            return PlayerLoop.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) => PlayerLoop.StopCoroutines(c => c == routine);
        public void StopCoroutine(IEnumerator routine) => PlayerLoop.StopCoroutines(c => c.m_Owner == this && c.m_Routine == routine);
        public void StopCoroutine(string methodName) => PlayerLoop.StopCoroutines(c => c.m_Owner == this && c.m_MethodName == methodName);
        public void StopAllCoroutines() => PlayerLoop.StopCoroutines(c => c.m_Owner == this);

        public void Invoke(string methodName, float time) => PlayerLoop.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => PlayerLoop.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => PlayerLoop.CancelInvokes(this, methodName);
        public bool IsInvoking() => PlayerLoop.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => PlayerLoop.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);

        /// <summary>As the engine's Instantiate: the copy's serialized fields are copied (serializable classes deeply),
        /// the others keep the values a new instance starts with.</summary>
        internal override Component CloneComponent(GameObject owner)
        {
            var copy = base.CloneComponent(owner);
            Lifecycle.CopySerializedFields(this, copy);
            return copy;
        }

        internal override void DestroyComponent(bool wasActive)
        {
            StopAllCoroutines();
            CancelInvoke();
            base.DestroyComponent(wasActive);
        }
    }
}
