// Stand-in for UnityEngine.AsyncOperation: work done at once or on a worker thread; coroutines may yield it
// and async code may await it.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_Completed;

        public bool isDone { get; internal set; } = true;
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add { lock (this) { if (!isDone) { m_Completed += value; return; } } value(this); }
            remove { lock (this) m_Completed -= value; }
        }

        /// <summary>Lets async code await the operation (UniTask's await of an AsyncOperation).</summary>
        public TaskAwaiter GetAwaiter()
        {
            var done = new TaskCompletionSource<bool>();
            completed += _ => done.TrySetResult(true);
            return ((Task)done.Task).GetAwaiter();
        }

        internal void Complete()
        {
            Action<AsyncOperation> completed;
            lock (this)
            {
                isDone = true;
                completed = m_Completed;
            }
            completed?.Invoke(this);
        }
    }
}
