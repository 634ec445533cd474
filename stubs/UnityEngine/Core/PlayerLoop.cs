// Stand-in for the engine's player loop (not a Unity API): examples/UnityPlayer and tests call RunFrame to run one
// frame: Start, FixedUpdate, Update, Invoke, the work posted to the main thread's SynchronizationContext (network
// messages), Start of what became active since, the Updated hooks (UniRx's EveryUpdate), coroutines, LateUpdate,
// end-of-frame coroutines, then pending Destroy calls.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private class PendingInvoke
        {
            public MonoBehaviour Target;
            public string Method;
            public float Time;
            public float Repeat;
        }

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => s_Posted.Enqueue(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == s_MainThreadId) d(state);
                else { var done = new ManualResetEventSlim(); s_Posted.Enqueue(() => { d(state); done.Set(); }); done.Wait(); }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();
        private static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        private static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        private static readonly MainThreadContext s_Context = new MainThreadContext();
        private static int s_MainThreadId = Thread.CurrentThread.ManagedThreadId;

        /// <summary>Raised once a frame after Update (UniTask-style player-loop hooks attach here).</summary>
        public static event Action Updated;

        /// <summary>Makes the calling thread the engine's main thread, with the engine's SynchronizationContext.</summary>
        public static void Initialize()
        {
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == s_MainThreadId;

        /// <summary>Runs one frame.</summary>
        public static void RunFrame()
        {
            Time.AdvanceFrame();
            var behaviours = GameObject.AllGameObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.m_Components.OfType<MonoBehaviour>()).ToList();

            StartEach(behaviours);
            CallEach(behaviours, "FixedUpdate");
            CallEach(behaviours, "Update");
            RunInvokes();
            RunPosted();
            // what became active since (e.g. an object that a network message spawned) starts before the frame's
            // next updates (UniRx's EveryUpdate), as the engine starts an object before its first Update
            StartEach(GameObject.AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.m_Components.OfType<MonoBehaviour>()).ToList());
            Updated?.Invoke();
            StepCoroutines(false);
            CallEach(behaviours, "LateUpdate");
            foreach (var camera in Camera.allCameras) camera.Render();
            Event.current = new Event(EventType.Repaint);
            CallEach(behaviours, "OnGUI");
            Event.current = null;
            StepCoroutines(true);
            RunDestroys();
        }

        /// <summary>Runs frames until done() says so or maxFrames have run; returns the number of frames run.</summary>
        public static int RunFrames(int maxFrames, Func<bool> done, int sleepMilliseconds = 0)
        {
            var frames = 0;
            while (frames < maxFrames && !done())
            {
                RunFrame();
                frames++;
                if (sleepMilliseconds > 0) Thread.Sleep(sleepMilliseconds);
            }
            return frames;
        }

        private static void StartEach(List<MonoBehaviour> behaviours)
        {
            foreach (var b in behaviours)
            {
                if (b.m_Started || !b.isActiveAndEnabled) continue;
                b.m_Started = true;
                Lifecycle.Call(b, "Start");
            }
        }

        private static void CallEach(List<MonoBehaviour> behaviours, string message)
        {
            foreach (var b in behaviours)
            {
                if (b.m_Started && b.isActiveAndEnabled) Lifecycle.Call(b, message);
            }
        }

        private static void RunPosted()
        {
            var count = s_Posted.Count;
            while (count-- > 0 && s_Posted.TryDequeue(out var action))
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var coroutine = new Coroutine(owner, routine, methodName);
            lock (s_Coroutines) s_Coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> match)
        {
            lock (s_Coroutines)
            {
                foreach (var c in s_Coroutines.Where(match).ToArray())
                {
                    c.m_Done = true;
                    s_Coroutines.Remove(c);
                }
            }
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            Coroutine[] running;
            lock (s_Coroutines) running = s_Coroutines.ToArray();
            foreach (var c in running)
            {
                if (c.m_Done) continue;
                if (!Object.IsAlive(c.m_Owner) || !c.m_Owner.gameObject.activeInHierarchy)
                {
                    StopCoroutines(x => x == c);
                    continue;
                }
                if ((c.m_Waiting is WaitForEndOfFrame) != endOfFrame || !IsReady(c)) continue;
                Advance(c);
            }
        }

        private static bool IsReady(Coroutine c)
        {
            switch (c.m_Waiting)
            {
                case WaitForSeconds _: return Time.time >= c.m_ResumeTime;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                case Coroutine other: return other.m_Done;
                case AsyncOperation operation: return operation.isDone;
                case WaitForEndOfFrame _: return true;
                default: return Time.frameCount > c.m_YieldFrame;
            }
        }

        /// <summary>Runs the coroutine to its next yield; a nested IEnumerator runs inside it, its parent goes on when it ends.</summary>
        private static void Advance(Coroutine c)
        {
            while (true)
            {
                var top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    moved = false;
                    c.m_Stack.Clear();
                }
                if (!moved)
                {
                    if (c.m_Stack.Count > 0) c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                    {
                        StopCoroutines(x => x == c);
                        c.m_Done = true;
                        return;
                    }
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                c.m_Waiting = current;
                c.m_YieldFrame = Time.frameCount;
                if (current is WaitForSeconds wait) c.m_ResumeTime = Time.time + wait.m_Seconds;
                return;
            }
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            s_Invokes.Add(new PendingInvoke { Target = target, Method = method, Time = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour target, string method) =>
            s_Invokes.RemoveAll(i => i.Target == target && (method == null || i.Method == method));

        internal static bool IsInvoking(MonoBehaviour target, string method) =>
            s_Invokes.Any(i => i.Target == target && (method == null || i.Method == method));

        private static void RunInvokes()
        {
            foreach (var invoke in s_Invokes.ToArray())
            {
                if (!Object.IsAlive(invoke.Target)) { s_Invokes.Remove(invoke); continue; }
                if (Time.time < invoke.Time || !invoke.Target.isActiveAndEnabled) continue;
                if (invoke.Repeat > 0f) invoke.Time += invoke.Repeat;
                else s_Invokes.Remove(invoke);
                Lifecycle.Send(invoke.Target, invoke.Method, null);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            lock (s_Destroys) s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void RunDestroys()
        {
            KeyValuePair<Object, float>[] due;
            lock (s_Destroys)
            {
                due = s_Destroys.Where(d => d.Value <= Time.time).ToArray();
                foreach (var d in due) s_Destroys.Remove(d);
            }
            foreach (var d in due)
            {
                if (Object.IsAlive(d.Key)) d.Key.DestroyNow();
            }
        }
    }
}
