// Stand-in for UMod's runtime library (UMod.Shared.Resources.ModArchiveOperation): the read or write of one archive
// resource: its size in bytes, whether it runs over frames (a coroutine) or at once, and its progress callback.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UMod.Shared.Resources
{
    public sealed class ModArchiveOperation
    {
        private readonly Action<float> onProgress;

        public ModArchiveOperation(long operationSize, bool isAsync, Action<float> onProgress = null)
        {
            OperationSize = operationSize;
            IsAsync = isAsync;
            this.onProgress = onProgress;
        }

        public long OperationSize { get; }
        public bool IsAsync { get; }

        /// <summary>A nested routine for the calling coroutine to yield: it runs to its end before the caller goes on.</summary>
        public object RunAsync(IEnumerator routine) => routine;

        public void InvokeProgressCallback(float progress) => onProgress?.Invoke(progress);

        /// <summary>Runs a resource's routine (and the routines it yields) to its end at once.</summary>
        public static void RunToEnd(IEnumerator routine)
        {
            Stack<IEnumerator> stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) stack.Pop();
                else if (top.Current is IEnumerator nested) stack.Push(nested);
            }
        }
    }
}
