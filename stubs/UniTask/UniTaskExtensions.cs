// Stand-in for Cysharp UniTask's extension methods that the project calls.
using System;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        public static UniTask AsUniTask(this Task task) => new UniTask(task);

        public static UniTask<T> AsUniTask<T>(this Task<T> task) => new UniTask<T>(task);

        /// <summary>Waits for the task at most <paramref name="timeout"/>; true when the time ran out first.</summary>
        public static async UniTask<bool> TimeoutWithoutException(this UniTask task, TimeSpan timeout)
        {
            var inner = task.AsTask();
            var first = await Task.WhenAny(inner, Task.Delay(timeout));
            return first != inner;
        }

        public static async UniTask<(bool IsTimeout, T Result)> TimeoutWithoutException<T>(this UniTask<T> task, TimeSpan timeout)
        {
            var inner = task.AsTask();
            var first = await Task.WhenAny(inner, Task.Delay(timeout));
            return first != inner ? (true, default(T)) : (false, inner.Result);
        }

        public static void Forget(this UniTask task) { }

        public static void Forget<T>(this UniTask<T> task) { }
    }
}
