using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

namespace WelmeTor.Integration.Unity.CielaSpike
{
    /// <summary>
    /// Runs a coroutine off the Unity thread: the routine starts on a worker thread; yielding Ninja.JumpToUnity
    /// moves it onto the Unity thread (as a plain coroutine, whose other yields the player loop handles), and
    /// yielding Ninja.JumpBack moves it back to a worker thread. On the worker thread other yields just go on.
    /// </summary>
    public static class ThreadNinjaMonoBehaviourExtensions
    {
        public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine)
        {
            return behaviour.StartCoroutine(RunAsync(routine));
        }

        /// <summary>
        /// Alternates between a worker phase and a Unity phase until the routine ends or a worker
        /// faults.
        /// </summary>
        private static IEnumerator RunAsync(IEnumerator routine)
        {
            var onWorker = true;
            while (true)
            {
                if (onWorker)
                {
                    var finished = false;
                    // The worker steps the routine until it yields JumpToUnity or runs out;
                    // finished tells the two apart.
                    var worker = Task.Run(() =>
                    {
                        while (routine.MoveNext())
                        {
                            if (routine.Current == Ninja.JumpToUnity) return;
                        }
                        finished = true;
                    });
                    // Polled once a frame, so the Unity thread is never blocked waiting on the
                    // worker.
                    while (!worker.IsCompleted)
                    {
                        yield return null;
                    }
                    // A fault is logged and the routine is never resumed.
                    if (worker.IsFaulted)
                    {
                        Debug.LogException(worker.Exception.InnerException);
                        yield break;
                    }
                    if (finished)
                    {
                        yield break;
                    }
                    onWorker = false;
                    continue;
                }

                if (!routine.MoveNext())
                {
                    yield break;
                }
                // JumpBack starts a fresh worker task on the next loop pass. A JumpToUnity yielded
                // while already on the Unity thread is dropped.
                if (routine.Current == Ninja.JumpBack)
                {
                    onWorker = true;
                }
                else if (routine.Current != Ninja.JumpToUnity)
                {
                    yield return routine.Current;
                }
            }
        }
    }
}
