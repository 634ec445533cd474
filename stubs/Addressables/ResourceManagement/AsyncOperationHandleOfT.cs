// Stand-in for the resource manager's AsyncOperationHandle<T>: a completed load with its result.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        private readonly bool succeeded;

        /// <summary>
        /// Always done here, unlike Unity's handle, which can still be loading.
        /// </summary>
        public AsyncOperationHandle(T result, bool succeeded) { Result = result; this.succeeded = succeeded; IsDone = true; }

        public T Result { get; }
        public bool IsDone { get; }
        public float PercentComplete => IsDone ? 1f : 0f;
        public AsyncOperationStatus Status => !IsDone ? AsyncOperationStatus.None : succeeded ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;

        /// <summary>The handle is complete already: a handler added is called at once, as Unity does for a done handle.</summary>
        public event Action<AsyncOperationHandle<T>> Completed
        {
            add { value?.Invoke(this); }
            remove { }
        }

        public T WaitForCompletion() => Result;

        public DownloadStatus GetDownloadStatus() => new DownloadStatus { IsDone = IsDone };

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<T> h) => new AsyncOperationHandle(h.succeeded);
    }
}
