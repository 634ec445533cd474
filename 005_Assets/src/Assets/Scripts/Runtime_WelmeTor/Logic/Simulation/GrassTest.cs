/*
 * Spreads the work of CreateDetailAsync over frames: Start launches a coroutine that steps through
 * the returned sequence, and each time a 50 ms wall-clock budget runs out it sets a new deadline
 * and waits one frame.
 */
using GPUInstancer;
using UnityEngine;
using System.Collections;
using System;
using WelmeTor.UnityApp.AssetsLibrary;
using WelmeTor.UnityApp.Bridge;

namespace WelmeTor.UnityApp.Simulation
{
    public class GrassTest : MonoBehaviour
    {

        public float interval = .15f;
        /// <summary>
        /// Starting at long.MinValue makes the first item always exceed the deadline, so the first
        /// 50 ms window is set and a frame is yielded right away.
        /// </summary>
        private long gpuiMainThreadMaxTimeMilliseconds = long.MinValue;
        private const long GPUI_ACTION_MAX_TIME = 50;
        public GameObject prrefab;

        IEnumerator CreateInstances()
        {
            foreach (var item in InstancerManager.Instance.CreateDetailAsync(gameObject, prrefab, interval))
            {
                if (IsMainThreadTimeExceeded())
                {
                    gpuiMainThreadMaxTimeMilliseconds = CurrentMilliseconds() + GPUI_ACTION_MAX_TIME;
                    yield return null;
                }
            }
        }

        bool IsMainThreadTimeExceeded()
        {
            return CurrentMilliseconds() > gpuiMainThreadMaxTimeMilliseconds;
        }

        static long CurrentMilliseconds()
        {
            // A tick is 100 ns, so dividing by 10,000 gives whole UTC milliseconds.
            return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
        }

        void Start()
        {

            StartCoroutine(CreateInstances()); // Calls detail instancing;
        }

    }
}
