/*
 * Runs one fill pass for a detail renderer by raising events in a fixed order: diagnostics, then
 * cell culling, then batch start and the copy to renderers only when culling reported a change,
 * then finalize. In async mode a background thread loops in RenderLoop, waiting in the syncer
 * until DoNextLoop is set. With more than one thread, it meets its peers at the EndCull and Copy
 * barriers and pulses Done when the pass ends. Without async, Start creates no thread and the
 * owner calls Render(false) directly. Each pass's duration is kept in ElapsedMilliseconds.
 */
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using BrisaFen.Threading;

namespace BrisaFen.Rendering.Nature
{
    public class RenderThread
    {
        public class ThreadInfo
        {
            public int ThreadNumber;
            public int ThreadCount;
            public CancellationToken CancellationToken;
            public Stopwatch Timer;
            public Thread Thread;
            public int LoopIndex;
        }

        /// <summary>
        /// Static, so one lock is shared by every RenderThread; it guards writes to
        /// _visibleCellsChanged.
        /// </summary>
        private static object _sharedLock = new object();
        
        public ThreadInfo Thread { get; private set; }

        public event Action<ThreadInfo, RenderThreadSyncer> CalculateDiagnostics;
        public event Func<ThreadInfo, RenderThreadSyncer, bool> CullCells;
        public event Action<ThreadInfo, RenderThreadSyncer> BeginBatch;
        public event Action<ThreadInfo, RenderThreadSyncer> CopyDetailLayersToRenderers;
        public event Action<ThreadInfo, RenderThreadSyncer> Finalize;

        /// <summary>
        /// Set when this instance's CullCells handler returns true, and cleared after its copy
        /// step.
        /// </summary>
        private bool _visibleCellsChanged;
        private readonly FrustumCuller _culler;
        private readonly RenderThreadSyncer _syncer;
        private bool _doNextLoop;
        public long ElapsedMilliseconds { get; private set; }
        public bool DoNextLoop
        {
            get => _doNextLoop;
            set => _doNextLoop = value;
        }
        private readonly Stopwatch _fillTimer = new Stopwatch();
        private readonly Stopwatch _renderTimer = new Stopwatch();

        public RenderThread(RenderThreadSyncer syncer, ThreadInfo threadInfo)
        {
            Thread = threadInfo;
            _syncer = syncer ?? throw new ArgumentNullException(nameof(syncer));
            _culler = new FrustumCuller();
            // Both hooks call OnDomainUnload, so a running worker is aborted on domain unload or
            // process exit.
            AppDomain.CurrentDomain.DomainUnload += OnDomainUnload;
            AppDomain.CurrentDomain.ProcessExit += OnDomainUnload;
        }

        public void Start(int threadNumber, int threadCount, CancellationToken cancellationToken, bool async)
        {
            // Replaces the ThreadInfo passed to the constructor with one carrying this thread's
            // number, count and token.
            Thread = new ThreadInfo
            {
                Thread = null,
                ThreadNumber = threadNumber,
                ThreadCount = threadCount,
                CancellationToken = cancellationToken,
                Timer = new Stopwatch(),
            };

            if (!async)
                return;
            // A background thread does not keep the process alive; it receives the same ThreadInfo
            // the owner holds.
            var thread = new Thread(RenderLoop) { Priority = ThreadPriority.Highest, IsBackground = true };
            Thread.Thread = thread;
            thread.Start(Thread);
        }

        public void Stop()
        {
            Thread?.Thread?.Abort();
        }

        public void Render(bool async)
        {
            // Async mode needs the worker thread created by Start.
            if (async && Thread.Thread == null)
                throw new InvalidOperationException("Trying to render async but no render thread was started");
            _fillTimer.Reset();
            _fillTimer.Start();
            
            CalculateDiagnostics?.Invoke(Thread, _syncer);
            // With no handler the result is null, which counts as no change.
            var anyCulled = CullCells?.Invoke(Thread, _syncer);
            if (anyCulled == true)
            {
                using (new Lock(_sharedLock))
                {
                    _visibleCellsChanged = true;
                }
            }

            // wait for everyone to finish culling
            if (async && Thread.ThreadCount > 1)
                _syncer.Sync(Thread, RenderThreadSyncer.Task.EndCull, 0, Thread.CancellationToken, 5000);
            // After each barrier, a cancelled token ends the pass before any later step runs.
            if (Thread.CancellationToken.IsCancellationRequested)
                return;

            if (_visibleCellsChanged)
            {
                BeginBatch?.Invoke(Thread, _syncer);

                // wait for everyone to reach this point before threads continue to copy data
                if (async && Thread.ThreadCount > 1)
                    _syncer.Sync(Thread, RenderThreadSyncer.Task.Copy, 1, Thread.CancellationToken, 5000);
                if (Thread.CancellationToken.IsCancellationRequested)
                    return;

                CopyDetailLayersToRenderers?.Invoke(Thread, _syncer);
                using (new Lock(_sharedLock))
                {
                    _visibleCellsChanged = false;
                }
            }

            Finalize?.Invoke(Thread, _syncer);
            // Done is pulsed only in async mode; DetailRenderer.Render waits on that task.
            if (async)
                _syncer.Pulse(Thread, RenderThreadSyncer.Task.Done);
            _fillTimer.Stop();
            // Read by DetailRenderer.MaxFillTime as this thread's fill time.
            ElapsedMilliseconds = _fillTimer.ElapsedMilliseconds;
        }

        /// <summary>
        /// Both hooks are removed first, so the handler acts once even when both events fire.
        /// </summary>
        private void OnDomainUnload(object sender, EventArgs e)
        {
            AppDomain.CurrentDomain.DomainUnload -= OnDomainUnload;
            AppDomain.CurrentDomain.ProcessExit -= OnDomainUnload;
            if (Thread.Thread != null && Thread.Thread.IsAlive)
                Thread.Thread.Abort();
        }

        private void RenderLoop(object arg)
        {
            // Loops wait, pass, repeat until cancelled or aborted. On a timeout or any other
            // error, the thread pulses Task.None and goes back to waiting; other errors are also
            // logged.
            var threadInfo = (ThreadInfo) arg;
            while (true)
            {
                try
                {
                    // wait until the next loop is requested
                    _syncer.WaitSelf(threadInfo, ref _doNextLoop, threadInfo.CancellationToken);
                    // Cleared right after waking, so the next wait blocks until PrepareNextFrame
                    // sets it again.
                    _doNextLoop = false;
                    if (threadInfo.CancellationToken.IsCancellationRequested)
                        return;

                    Render(true);

                    if (threadInfo.CancellationToken.IsCancellationRequested)
                        return;
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (TimeoutException)
                {
                    _syncer.Pulse(threadInfo, RenderThreadSyncer.Task.None);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                    _syncer.Pulse(threadInfo, RenderThreadSyncer.Task.None);
                }
            }
        }
    }
}
