/*
 * Runs queued tasks on Unity's main thread within a time budget per frame. Tasks started with the
 * scheduler returned by MainQueueTaskScheduler() land in a concurrent queue. Dispatcher.Update
 * drains that queue until it is empty or the budget is spent, and the rest waits for later frames.
 * FrameRateMonitor keeps two similar deadlines for callers to check.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace WelmeTor.UnityApp
{
    /// <summary>
    /// Combined a TaskScheduler with a dispatcher
    /// </summary>
    public class MainQueueTaskScheduler : TaskScheduler
    {
        private readonly ConcurrentQueue<Task> _tasks = new ConcurrentQueue<Task>();

        public bool Execute()
        {
            if (_tasks.TryDequeue(out var task))
            {
                TryExecuteTask(task);
                return true;
            }
            else
            {
                return false;
            }
        }

        public int Count()
        {
            return _tasks.Count;
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return _tasks;
        }

        protected override void QueueTask(Task task)
        {
            _tasks.Enqueue(task);
        }

        /// <summary>
        /// Inline execution is refused, so a task only runs when Execute dequeues it.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }
    }


    /// <summary>
    /// Queues synchronous actions on application that require execution of a Unity API
    /// </summary>
    public class Dispatcher : MonoBehaviour
    {
        public int lastFrameTaskCount = 0;
        
        public int taskCount = 0;

        private static Dispatcher _instance;

        /// <summary>
        /// 400000 ticks of 100 ns each, which is a 40 ms budget per frame.
        /// </summary>
        private const long TICKS_YIELD_SLOW = 400000;
        
        private long _nextSlow = long.MinValue;

        private readonly MainQueueTaskScheduler _mainQueueTaskScheduler = new MainQueueTaskScheduler();
        
        private void Awake()
        {
            // Only the first Dispatcher is kept; later ones destroy their GameObject.
            if (_instance != null && _instance != this)
            {
                Destroy(this.gameObject);
                return;
            }
            _instance = this;
        }

        // Update is called once per frame
        void Update()
        {
            lastFrameTaskCount = 0;
            // The deadline is reset each frame, so a backlog of queued tasks is spread over
            // several frames.
            _nextSlow = DateTime.UtcNow.Ticks + TICKS_YIELD_SLOW;

            while (!IsYieldSlow() && _mainQueueTaskScheduler.Count() > 0)
            {
                if (_mainQueueTaskScheduler.Execute())
                {
                    lastFrameTaskCount++;
                }
            }

            taskCount = _mainQueueTaskScheduler.Count();
        }

        /// <summary>
        /// Static, so running tasks can check whether the current frame's budget is spent.
        /// </summary>
        public static bool IsYieldSlow()
        {
            return DateTime.UtcNow.Ticks > _instance._nextSlow;
        }

        public static MainQueueTaskScheduler MainQueueTaskScheduler()
        {
            return _instance._mainQueueTaskScheduler;
        }
    }

    /// <summary>
    /// For debug purpose, to bind to the main thread
    /// </summary>
    public class FrameRateMonitor : MonoBehaviour
    {
        /// <summary>
        /// 300000 and 80000 ticks, which are 30 ms and 8 ms after the last Update.
        /// </summary>
        private const long TICKS_YIELD_SLOW = 300000;

        private const long TICKS_YIELD_FAST = 80000;
        
        private long _nextSlow = long.MinValue;

        private long _nextFast = long.MaxValue;

        public void Update()
        {
            _nextSlow = DateTime.UtcNow.Ticks + TICKS_YIELD_SLOW;
            _nextFast = DateTime.UtcNow.Ticks + TICKS_YIELD_FAST;
        }


        public bool IsYieldSlow()
        {

            return DateTime.UtcNow.Ticks > _nextSlow;
        }

        public bool IsYieldFast()
        {
            return DateTime.UtcNow.Ticks > _nextFast;
        }
    }



}
