using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace BrisaFen.Threading
{
    /// <summary>
    /// Runs queued tasks on background threads, at most MaximumConcurrencyLevel at a time, first-in-first-out or
    /// last-in-first-out. Enumerating it lists the tasks still waiting; CancelAll takes waiting tasks off the queue.
    /// </summary>
    public class TaskScheduler : System.Threading.Tasks.TaskScheduler, IEnumerable<System.Threading.Tasks.Task>
    {
        public enum ScheduleOrder
        {
            FIFO,
            LIFO
        }

        private readonly List<System.Threading.Tasks.Task> _queue = new List<System.Threading.Tasks.Task>();
        private int _maximumConcurrencyLevel;
        private int _running;

        public ScheduleOrder Order { get; set; }

        public new int MaximumConcurrencyLevel
        {
            get => _maximumConcurrencyLevel;
            set => _maximumConcurrencyLevel = Math.Max(1, value);
        }

        public int PendingTaskCount
        {
            get { lock (_queue) return _queue.Count + _running; }
        }

        public TaskScheduler(int maximumConcurrencyLevel)
        {
            MaximumConcurrencyLevel = maximumConcurrencyLevel;
        }

        public static int NameHash(string name)
        {
            unchecked
            {
                var hash = 17;
                foreach (var c in name) hash = hash * 31 + c;
                return hash;
            }
        }

        public static TaskScheduler CreateScoped(int nameHash, int maximumConcurrencyLevel, ScopedRegistry registry)
        {
            return registry.GetOrAdd(nameHash, () => new TaskScheduler(maximumConcurrencyLevel));
        }

        /// <summary>Takes off the queue (and cancels) the waiting tasks that match says are to go.</summary>
        public void CancelAll(Func<object, bool> match)
        {
            lock (_queue)
            {
                for (var i = _queue.Count - 1; i >= 0; i--)
                {
                    if (!match(_queue[i])) continue;
                    (_queue[i].AsyncState as Task)?.Cancel();
                    _queue.RemoveAt(i);
                }
            }
        }

        protected override void QueueTask(System.Threading.Tasks.Task task)
        {
            lock (_queue)
            {
                _queue.Add(task);
                if (_running >= _maximumConcurrencyLevel) return;
                _running++;
            }
            ThreadPool.QueueUserWorkItem(_ => RunQueue());
        }

        private void RunQueue()
        {
            while (true)
            {
                System.Threading.Tasks.Task task;
                lock (_queue)
                {
                    if (_queue.Count == 0 || _running > _maximumConcurrencyLevel)
                    {
                        _running--;
                        return;
                    }
                    var index = Order == ScheduleOrder.LIFO ? _queue.Count - 1 : 0;
                    task = _queue[index];
                    _queue.RemoveAt(index);
                }
                TryExecuteTask(task);
            }
        }

        protected override bool TryExecuteTaskInline(System.Threading.Tasks.Task task, bool taskWasPreviouslyQueued) => false;

        protected override IEnumerable<System.Threading.Tasks.Task> GetScheduledTasks()
        {
            lock (_queue) return _queue.ToArray();
        }

        public IEnumerator<System.Threading.Tasks.Task> GetEnumerator() => GetScheduledTasks().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
