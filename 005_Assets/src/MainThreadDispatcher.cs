/*
 * Runs queued delegates one at a time on a single background thread owned by a lazily created
 * static instance, and also keeps a separate static list of delegates that a caller drains on its
 * own thread. The post methods create the instance on first use with the first delegate already
 * queued, and later calls append to its locked list. The worker loop takes delegates from the
 * front, runs them outside the lock and ignores their exceptions. The stop methods clear the
 * running flag and the static reference, so the next post starts a fresh instance and thread. Any
 * add method fills the pending list, and any flush method runs every entry in order on the calling
 * thread and then empties it.
 */
using System;
using System.Threading;
using System.Collections.Generic;

public class MainThreadDispatcher
{
    #region MainThreads
    /// <summary>
    /// The single live instance. It is null until the first post and again after any stop method,
    /// which is what makes the next post build a new instance.
    /// </summary>
    private static MainThreadDispatcher gameObject;
    private bool isRunning;
    private Thread workerThread;
    /// <summary>
    /// Worker queue in FIFO order: items are appended at the end and taken from index 0, always
    /// under a lock on this list. The worker sets it to null when its loop exits.
    /// </summary>
    private List<Action> actions;
    /// <summary>
    /// Static and independent of the instance and its thread. It is created on the first add and
    /// never reset to null, so it outlives stops.
    /// </summary>
    private static List<Action> pendingActions;

    /// <summary>
    /// Does not wait for the thread. An action already running finishes, but actions still queued
    /// are dropped because the loop checks the flag before each dequeue.
    /// </summary>
    public static void DestroyInstance()
    {
        if (gameObject != null)
        {
            gameObject.isRunning = false;
            gameObject.workerThread = null;
            gameObject = null;
        }
    }
    /// <summary>
    /// Appends under the list lock. Every private enqueue method has this same body, so the choice
    /// of one by a post method does not change ordering.
    /// </summary>
    private void EnqueueFirst(Action action)
    {
        lock (actions)
        {
            actions.Add(action);
        }
    }
    /// <summary>
    /// Only stores the action; nothing runs until a flush method is called.
    /// </summary>
    public static void QueuePending(Action action)
    {
        if (pendingActions == null)
        {
            pendingActions = new List<Action>();
        }

        lock (pendingActions)
        {
            pendingActions.Add(action);
        }
    }

    /// <summary>
    /// Runs on the caller's thread while holding the lock, so adds from other threads block until
    /// the whole flush ends.
    /// </summary>
    public static void FlushPendingFromOne()
    {
        if (pendingActions == null)
            return;

        lock (pendingActions)
        {
            // Count is read on each pass, and the lock is reentrant. An action that adds another
            // on the same thread gets it run in this flush: with 2 entries where the first adds
            // one, all 3 run before Clear.
            for (int i = 0; i < pendingActions.Count; i++)
            {
                try
                {
                    pendingActions[i]();
                }
                catch
                {
                }
            }
            // Because clearing happens after the loop, an action that throws is still removed and
            // is not retried.
            pendingActions.Clear();
        }
    }
    public static void FlushPendingLocked()
    {
        if (pendingActions == null)
            return;

        lock (pendingActions)
        {
            for (int i = 0; i < pendingActions.Count; i++)
            {
                try
                {
                    pendingActions[i]();
                }
                catch
                {
                }
            }
            pendingActions.Clear();
        }
    }

    public static void QueuePendingLocked(Action action)
    {
        if (pendingActions == null)
        {
            pendingActions = new List<Action>();
        }

        lock (pendingActions)
        {
            pendingActions.Add(action);
        }
    }
    /// <summary>
    /// When no instance exists, the constructor queues this action and starts the worker, and the
    /// return prevents a second enqueue of it.
    /// </summary>
    public static void RunOnMainThread(Action action)
    {
        if (gameObject == null)
        {
            gameObject = new MainThreadDispatcher(action);
            return;
        }

        gameObject.Enqueue(action);
    }
    public static void FlushPendingFromZero()
    {
        if (pendingActions == null)
            return;

        lock (pendingActions)
        {
            for (int i = 0; i < pendingActions.Count; i++)
            {
                try
                {
                    pendingActions[i]();
                }
                catch
                {
                }
            }
            pendingActions.Clear();
        }
    }

    public static void FlushPendingMonitorFromOne()
    {
        if (pendingActions == null)
            return;

        lock (pendingActions)
        {
            for (int i = 0; i < pendingActions.Count; i++)
            {
                try
                {
                    pendingActions[i]();
                }
                catch
                {
                }
            }
            pendingActions.Clear();
        }
    }
    public static void QueuePendingMonitor(Action action)
    {
        if (pendingActions == null)
        {
            pendingActions = new List<Action>();
        }

        lock (pendingActions)
        {
            pendingActions.Add(action);
        }
    }
    private void EnqueueLocked(Action action)
    {
        lock (actions)
        {
            actions.Add(action);
        }
    }

    private void Enqueue(Action action)
    {
        lock (actions)
        {
            actions.Add(action);
        }
    }
    /// <summary>
    /// Private, so instances come only from the static post methods.
    /// </summary>
    private MainThreadDispatcher(Action action)
    {
        // Sets the static reference itself, so the caller's assignment of the result stores the
        // same object.
        gameObject = this;
        actions = new List<Action>();
        EnqueueFirst(action);
        // Must be true before Start, or WorkerLoop would see false and exit at once with the first
        // action never run.
        isRunning = true;
        workerThread = new Thread(WorkerLoop);

        // With default settings this is a foreground thread, so it keeps the process alive until a
        // stop method clears isRunning.
        workerThread.Start();
    }

    public static void StopInstance()
    {
        if (gameObject != null)
        {
            gameObject.isRunning = false;
            gameObject.workerThread = null;
            gameObject = null;
        }
    }
    public static void EnqueuePending(Action action)
    {
        if (pendingActions == null)
        {
            pendingActions = new List<Action>();
        }

        lock (pendingActions)
        {
            pendingActions.Add(action);
        }
    }
    private void EnqueueShared(Action action)
    {
        lock (actions)
        {
            actions.Add(action);
        }
    }
    public static void FlushPendingLockedFromZero()
    {
        if (pendingActions == null)
            return;

        lock (pendingActions)
        {
            for (int i = 0; i < pendingActions.Count; i++)
            {
                try
                {
                    pendingActions[i]();
                }
                catch
                {
                }
            }
            pendingActions.Clear();
        }
    }
    /// <summary>
    /// Same flow as RunOnMainThread; only the private enqueue method differs, and its body is the
    /// same.
    /// </summary>
    public static void RunOnMainThreadQueued(Action action)
    {
        if (gameObject == null)
        {
            gameObject = new MainThreadDispatcher(action);
            return;
        }

        gameObject.EnqueueQueued(action);
    }
    public static void Post(Action action)
    {
        if (gameObject == null)
        {
            gameObject = new MainThreadDispatcher(action);
            return;
        }

        gameObject.EnqueueShared(action);
    }
    private void EnqueueQueued(Action action)
    {
        lock (actions)
        {
            actions.Add(action);
        }
    }
    public static void FlushPendingMonitorStepZero()
    {
        if (pendingActions == null)
            return;

        lock (pendingActions)
        {
            for (int i = 0; i < pendingActions.Count; i ++)
            {
                try
                {
                    pendingActions[i]();
                }
                catch
                {
                }
            }
            pendingActions.Clear();
        }
    }
    public static void PostLocked(Action action)
    {
        if (gameObject == null)
        {
            gameObject = new MainThreadDispatcher(action);
            return;
        }

        gameObject.EnqueueLocked(action);
    }
    /// <summary>
    /// EnqueueFirst also appends at the end, so this post keeps FIFO order.
    /// </summary>
    public static void PostQueued(Action action)
    {
        if (gameObject == null)
        {
            gameObject = new MainThreadDispatcher(action);
            return;
        }

        gameObject.EnqueueFirst(action);
    }
    public static void PostMonitor(Action action)
    {
        if (gameObject == null)
        {
            gameObject = new MainThreadDispatcher(action);
            return;
        }

        gameObject.EnqueueMonitor(action);
    }

    /// <summary>
    /// Body of the worker thread; each pass handles at most one action.
    /// </summary>
    private void WorkerLoop()
    {
        while (isRunning)
        {
            bool ranAction = false;
            Action next = null;
            // Only the dequeue is under the lock, so posts from other threads are not blocked
            // while an action runs.
            lock (actions)
            {
                if (actions.Count > 0)
                {
                    next = actions[0];
                    actions.RemoveAt(0);
                    ranAction = true;
                }
            }
            if (ranAction)
            {
                // Exceptions are swallowed so one failing action does not end the loop and later
                // actions still run.
                try
                {
                    next();
                }
                catch
                {
                }
            }
            // MapGeometry.SleepThread(1) is called only when the queue was empty; after a run the
            // loop goes straight to the next check.
            if (!ranAction)
            {
                MapGeometry.SleepThread(1);
            }
        }
        // Reached once the flag is cleared; the list and any actions left in it are dropped.
        actions = null;
    }

    /// <summary>
    /// Same effect as StopInstance and DestroyInstance.
    /// </summary>
    public static void ShutdownInstance()
    {
        if (gameObject != null)
        {
            gameObject.isRunning = false;
            gameObject.workerThread = null;
            gameObject = null;
        }
    }

    public static void EnqueuePendingLocked(Action action)
    {
        if (pendingActions == null)
        {
            pendingActions = new List<Action>();
        }

        lock (pendingActions)
        {
            pendingActions.Add(action);
        }
    }
    public static void AddPending(Action action)
    {
        if (pendingActions == null)
        {
            pendingActions = new List<Action>();
        }

        lock (pendingActions)
        {
            pendingActions.Add(action);
        }
    }
    public static void AddPendingMonitor(Action action)
    {
        if (pendingActions == null)
        {
            pendingActions = new List<Action>();
        }

        lock (pendingActions)
        {
            pendingActions.Add(action);
        }
    }

    /// <summary>
    /// Same as Post.
    /// </summary>
    public static void PostAdded(Action action)
    {
        if (gameObject == null)
        {
            gameObject = new MainThreadDispatcher(action);
            return;
        }

        gameObject.EnqueueShared(action);
    }

    /// <summary>
    /// Returns without interrupting or joining the thread, so a running action finishes on its own.
    /// </summary>
    public static void ShutdownInstanceNow()
    {
        if (gameObject != null)
        {
            gameObject.isRunning = false;
            gameObject.workerThread = null;
            gameObject = null;
        }
    }
    public static void AddPendingLocked(Action action)
    {
        if (pendingActions == null)
        {
            pendingActions = new List<Action>();
        }
        lock (pendingActions)
        {
            pendingActions.Add(action);
        }
    }
    public static void AddPendingMonitorLock(Action action)
    {
        if (pendingActions == null)
        {
            pendingActions = new List<Action>();
        }
        lock (pendingActions)
        {
            pendingActions.Add(action);
        }
    }
    private void EnqueueMonitorLock(Action action)
    {
        lock (actions)
        {
            actions.Add(action);
        }
    }
    /// <summary>
    /// Creates the instance with the action, or appends it through EnqueueMonitorLock.
    /// </summary>
    public static void PostMonitorLock(Action action)
    {
        if (gameObject == null)
        {
            gameObject = new MainThreadDispatcher(action);
            return;
        }

        gameObject.EnqueueMonitorLock(action);
    }
    private void EnqueueMonitor(Action action)
    {
        lock (actions)
        {
            actions.Add(action);
        }
    }
    /// <summary>
    /// After this returns, a later post builds a new instance and thread, even while the old thread
    /// is still finishing its last action.
    /// </summary>
    public static void ShutdownInstanceFinal()
    {
        if (gameObject != null)
        {
            gameObject.isRunning = false;
            gameObject.workerThread = null;
            gameObject = null;
        }
    }
    #endregion
}
