// Stand-in for Cysharp UniTask's Progress: an IProgress<T> that calls the handler on the reporting thread.
using System;

namespace Cysharp.Threading.Tasks
{
    public static class Progress
    {
        public static IProgress<T> Create<T>(Action<T> handler) => new ActionProgress<T>(handler);

        sealed class ActionProgress<T> : IProgress<T>
        {
            readonly Action<T> handler;

            public ActionProgress(Action<T> handler) { this.handler = handler; }

            public void Report(T value) => handler?.Invoke(value);
        }
    }
}
