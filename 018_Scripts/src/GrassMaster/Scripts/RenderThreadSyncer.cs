/*
 * Coordinates a fixed set of render threads, each of which publishes its current Task stage in a
 * shared array guarded by _lock. Pulse writes a thread's slot and wakes waiters. Wait blocks until
 * every slot reaches a stage or the timeout passes. Sync combines Pulse with a Barrier that all
 * threadCount participants must reach. BeginParallel and ParallelNext split a loop's iterations
 * round-robin among the threads.
 */
using System.Diagnostics;
using System.Text;
using System.Threading;
using BrisaFen.Threading;

#pragma warning disable 1591

namespace BrisaFen.Rendering.Nature
{
#pragma warning disable 1591
    public class RenderThreadSyncer
    {
        /// <summary>
        /// None counts as matching any stage in IsTrue, so a thread whose slot is None never holds
        /// up a Wait.
        /// </summary>
        public enum Task
        {
            None,
            Diagnostics,
            Cull,
            EndCull,
            Copy,
            Done
        }

        private struct WaitHandleWithCancellationToken
        {
            public WaitHandle[] Handles;
        }

        public Task this[RenderThread.ThreadInfo thread] { get => this[thread.ThreadNumber]; set => this[thread.ThreadNumber] = value; }
        public Task this[int threadNumber]
        {
            get
            {
                using (var l = new Lock(_lock))
                    return _tasks[threadNumber];
            }
            set
            {
                using (var l = new Lock(_lock))
                    _tasks[threadNumber] = value;
            }
        }
        public object Lock => _lock;
        private readonly object _lock = new object();

        private readonly Task[] _tasks;
        private Barrier _barrier;
        private int[] _parallelIndices;

#pragma warning restore 1591


        public RenderThreadSyncer(int threadCount, int syncPoints, CancellationToken cancellationToken)
        {
            _parallelIndices = new int[threadCount];
            _barrier = new Barrier(threadCount);
            _tasks = new Task[threadCount];
        }


        public void BeginParallel(RenderThread.ThreadInfo thread)
        {
            _parallelIndices[thread.ThreadNumber] = 0;
        }
        /// <summary>
        /// Each call advances this thread's counter and returns true only when the value before the
        /// increment, modulo ThreadCount, equals ThreadNumber. With 4 threads, thread 1 gets true
        /// on calls 2, 6, 10 and so on. BeginParallel must reset the counter before each loop.
        /// </summary>
        public bool ParallelNext(RenderThread.ThreadInfo thread)
        {
            if (_parallelIndices[thread.ThreadNumber]++ % thread.ThreadCount != thread.ThreadNumber)
                return false;
            return true;
        }

        #region Implementation

        /// <summary>
        /// Polls every 5 ms while holding the lock, rereading condition through the ref so that
        /// another thread's write is seen. Returns true whether the condition was met or
        /// cancellation ended the wait.
        /// </summary>
        public bool WaitSelf(RenderThread.ThreadInfo thread, ref bool condition, CancellationToken cancellationToken)
        {
            if (thread.Timer == null)
                thread.Timer = new Stopwatch();
            thread.Timer.Reset();
            thread.Timer.Start();

            using (var l = new Lock(_lock))
                while (!condition && !cancellationToken.IsCancellationRequested)
                    Monitor.Wait(_lock, 5);

            return true;
        }
        public void PulseAll()
        {
            using (var l = new Lock(_lock))
                Monitor.PulseAll(_lock);
        }
        /// <summary>
        /// The slot write and PulseAll happen under one lock, so a waiter can't check between them
        /// and miss the wakeup.
        /// </summary>
        public void Pulse(RenderThread.ThreadInfo thread, Task task)
        {
            using (var lock_ = new Lock(_lock))
            {
                _tasks[thread.ThreadNumber] = task;
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Barrier.SignalAndWait throws OperationCanceledException if the token is canceled while
        /// this thread waits for the others.
        /// </summary>
        public void Sync(RenderThread.ThreadInfo thread, Task task, int syncPointNumber, CancellationToken cancellationToken, int timeout = 1500)
        {
            Pulse(thread, task);
            _barrier.SignalAndWait(cancellationToken);
        }

        /// <summary>
        /// Loops until every slot equals task or None, checking again after each pulse or wait
        /// timeout. Returns false once more than timeout milliseconds have passed since the call
        /// began.
        /// </summary>
        public bool Wait(RenderThread.ThreadInfo thread, Task task, int timeout = 1500)
        {
            if (thread.Timer == null)
                thread.Timer = new Stopwatch();
            thread.Timer.Reset();
            thread.Timer.Start();

            using (var l = new Lock(_lock))
                while (!IsTrue(task))
                {
                    if (thread.Timer.ElapsedMilliseconds > timeout)
                        return false;

                    Monitor.Wait(_lock, timeout);
                }

            return true;
        }

        /// <summary>
        /// With currentThread given, that thread's own slot is ignored; a slot holding None still
        /// counts as a match.
        /// </summary>
        private bool IsTrue(Task task, RenderThread.ThreadInfo currentThread = null)
        {
            for (var a = 0; a < _tasks.Length; a++)
                if (currentThread == null || a != currentThread.ThreadNumber)
                    if (_tasks[a] != task && _tasks[a] != Task.None)
                        return false;
            return true;
        }

        public override string ToString()
        {
            using (var l = new Lock(_lock))
            {
                var builder = new StringBuilder();
                builder.Append("[");
                for (var a = 0; a < _tasks.Length; a++)
                {
                    builder.Append(_tasks[a]);
                    if (a < _tasks.Length - 1)
                        builder.Append(", ");
                }
                builder.Append("]");
                return builder.ToString();
            }
        }
        /// <summary>
        /// Like ToString, but the current thread's slot is wrapped in &lt;b&gt; tags, as in "[Cull,
        /// &lt;b&gt;Copy&lt;/b&gt;, None]".
        /// </summary>
        public string ToString(RenderThread.ThreadInfo currentThread)
        {
            using (var l = new Lock(_lock))
            {
                var builder = new StringBuilder();
                builder.Append("[");
                for (int a = 0; a < _tasks.Length; a++)
                {
                    if (a == currentThread.ThreadNumber)
                        builder.Append("<b>");
                    builder.Append(_tasks[a]);
                    if (a == currentThread.ThreadNumber)
                        builder.Append("</b>");
                    if (a < _tasks.Length - 1)
                        builder.Append(", ");
                }
                builder.Append("]");
                return builder.ToString();
            }
        }

        #endregion
    }
}
