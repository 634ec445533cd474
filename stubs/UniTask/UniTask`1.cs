// Stand-in for Cysharp UniTask's UniTask<T> (Cysharp.Threading.Tasks): an awaitable over a Task<T>.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Task<T> task;

        public UniTask(Task<T> task) { this.task = task; }

        public UniTask(T result) { task = Task.FromResult(result); }

        public Task<T> AsTask() => task ?? Task.FromResult(default(T));

        public UniTask AsUniTask() => new UniTask(AsTask());

        public static implicit operator UniTask(UniTask<T> task) => task.AsUniTask();

        public Awaiter GetAwaiter() => new Awaiter(AsTask());

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly TaskAwaiter<T> awaiter;

            public Awaiter(Task<T> task) { awaiter = task.GetAwaiter(); }

            public bool IsCompleted => awaiter.IsCompleted;

            public T GetResult() => awaiter.GetResult();

            public void OnCompleted(Action continuation) => awaiter.OnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation) => awaiter.UnsafeOnCompleted(continuation);
        }
    }
}
