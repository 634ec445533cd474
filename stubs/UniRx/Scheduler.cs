// Stand-in for UniRx.Scheduler: MainThread runs scheduled work on the engine's player loop, at the game time due.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using UnityEngine;

namespace UniRx
{
    public static class Scheduler
    {
        internal static IScheduler MainThread { get; } = new MainThreadScheduler();

        private sealed class MainThreadScheduler : IScheduler
        {
            private sealed class Work
            {
                public float Due;
                public Action Run;
                public bool Cancelled;
            }

            private readonly List<Work> m_Queue = new List<Work>();
            private bool m_Hooked;

            // Rx measures time by Now: the game's time, so timers follow the frames as the engine's do.
            public DateTimeOffset Now => new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero).AddSeconds(Time.time);

            public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) =>
                Schedule(state, TimeSpan.Zero, action);

            public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) =>
                Schedule(state, dueTime - Now, action);

            public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                var inner = new SingleAssignmentDisposable();
                var work = new Work { Due = Time.time + (float)Math.Max(0, dueTime.TotalSeconds) };
                work.Run = () => inner.Disposable = action(this, state);
                lock (m_Queue)
                {
                    m_Queue.Add(work);
                    if (!m_Hooked)
                    {
                        m_Hooked = true;
                        PlayerLoop.Updated += RunDue;
                    }
                }
                return new System.Reactive.Disposables.CompositeDisposable(inner, Disposable.Create(() => work.Cancelled = true));
            }

            /// <summary>Once a frame, after Update: runs the work that is due, in the order it fell due.</summary>
            private void RunDue()
            {
                List<Work> due;
                lock (m_Queue)
                {
                    due = m_Queue.FindAll(w => w.Due <= Time.time);
                    m_Queue.RemoveAll(w => w.Due <= Time.time);
                }
                due.Sort((a, b) => a.Due.CompareTo(b.Due));
                foreach (var work in due)
                {
                    if (work.Cancelled) continue;
                    try
                    {
                        work.Run();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
