// Stand-in for Cysharp UniTask's UniTask (Cysharp.Threading.Tasks): an awaitable over a System.Threading.Tasks.Task.
// Frame waits (DelayFrame, WaitForEndOfFrame) take one 60 Hz frame's time each; there is no Unity player loop here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Task task;

        public UniTask(Task task) { this.task = task; }

        public static UniTask CompletedTask => default;

        public Task AsTask() => task ?? Task.CompletedTask;

        public Awaiter GetAwaiter() => new Awaiter(AsTask());

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(Task.FromResult(value));

        public static UniTask FromException(Exception ex) => new UniTask(Task.FromException(ex));

        public static UniTask<T> FromException<T>(Exception ex) => new UniTask<T>(Task.FromException<T>(ex));

        public static UniTask RunOnThreadPool(Action action) => new UniTask(Task.Run(action));

        public static UniTask RunOnThreadPool(Func<UniTask> action) => new UniTask(Task.Run(() => action().AsTask()));

        public static UniTask<T> RunOnThreadPool<T>(Func<T> func) => new UniTask<T>(Task.Run(func));

        public static UniTask<T> RunOnThreadPool<T>(Func<UniTask<T>> func) => new UniTask<T>(Task.Run(() => func().AsTask()));

        public static UniTask Run(Action action) => RunOnThreadPool(action);

        public static UniTask Run(Func<UniTask> action) => RunOnThreadPool(action);

        public static UniTask<T> Run<T>(Func<T> func) => RunOnThreadPool(func);

        public static UniTask<T> Run<T>(Func<UniTask<T>> func) => RunOnThreadPool(func);

        public static UniTask WhenAll(IEnumerable<UniTask> tasks) => new UniTask(Task.WhenAll(tasks.Select(t => t.AsTask())));

        public static UniTask WhenAll(params UniTask[] tasks) => WhenAll((IEnumerable<UniTask>)tasks);

        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks) => new UniTask<T[]>(Task.WhenAll(tasks.Select(t => t.AsTask())));

        public static UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks) => WhenAll((IEnumerable<UniTask<T>>)tasks);

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, CancellationToken cancellationToken = default)
            => new UniTask(Task.Delay(millisecondsDelay, cancellationToken));

        public static UniTask Delay(TimeSpan delay, bool ignoreTimeScale = false, CancellationToken cancellationToken = default)
            => new UniTask(Task.Delay(delay, cancellationToken));

        public static UniTask DelayFrame(int frameCount, CancellationToken cancellationToken = default)
            => new UniTask(Task.Delay(frameCount * 16, cancellationToken));

        public static UniTask WaitForEndOfFrame(CancellationToken cancellationToken = default) => DelayFrame(1, cancellationToken);

        public static async UniTask Yield() { await Task.Yield(); }

        public static UniTask SwitchToMainThread() => CompletedTask;

        public static UniTask SwitchToThreadPool() => new UniTask(Task.Run(() => { }));

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly TaskAwaiter awaiter;

            public Awaiter(Task task) { awaiter = task.GetAwaiter(); }

            public bool IsCompleted => awaiter.IsCompleted;

            public void GetResult() => awaiter.GetResult();

            public void OnCompleted(Action continuation) => awaiter.OnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation) => awaiter.UnsafeOnCompleted(continuation);
        }
    }
}
