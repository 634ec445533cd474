/*
 * A Unity editor component that registers itself as the IRuntimeEditor service and its
 * RTEAppearance as IRTEAppearance during Awake. It then drives window focus through a
 * Sim_WindowManager found on the same GameObject. Handlers for its notification events are
 * attached or detached through paired methods, each of which swaps the event's delegate with a
 * compare-and-swap retry loop instead of a lock. The window methods call the base implementation
 * first. They then raise the given window in the manager and re-enable its raycasts, or re-enable
 * raycasts on every window when given null. Awake must run before any window method, because the
 * manager and appearance references are only assigned there.
 */
using Battlehub.RTCommon;
using Battlehub.RTEditor;


using System.Collections.Generic;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Battlehub.UIControls;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace WelmeTor.UnityApp.Simulation
{
    /// <summary>
    /// Order -92 runs this component's Awake ahead of scripts left at the default order 0, so the
    /// IOC registrations already exist when their Awake runs.
    /// </summary>
    [DefaultExecutionOrder(-92)]
    [RequireComponent(typeof(RuntimeObjects))]
    public class Sim_RuntimeEditor : RTEBase, IRuntimeEditor
    {

        /// <summary>
        /// Inside the class, each field-like event name refers to its backing delegate field, which
        /// is what lets the methods below pass it by ref to Interlocked.CompareExchange.
        /// </summary>
        public event RTEEvent ProjectChanged;


        public event RTEEvent ItemSelected;


        public event RTEEvent SceneChanging;

        public event RTEEvent SceneSaved;


        public void AddSceneChanging(RTEEvent handler)
        {
            // Snapshot the current list; the loop retries until no other thread has replaced the
            // field between this read and the exchange.
            var oldEvent = SceneChanging;
            RTEEvent prevEvent;
            do
            {
                prevEvent = oldEvent;
                // Combining with a null list yields the handler alone; adding the same handler
                // twice makes it run twice.
                var newEvent = (RTEEvent)Delegate.Combine(prevEvent, handler);
                // CompareExchange writes newEvent only if the field still equals prevEvent, and it
                // returns what it found. Example: prevEvent is A, another thread stores A+B first,
                // so A+B comes back, the loop repeats and builds A+B+handler.
                oldEvent = System.Threading.Interlocked.CompareExchange(ref SceneChanging, newEvent, prevEvent);
            }
            while ((object)oldEvent != prevEvent);
        }


        public void AddSceneChangingListener(RTEEvent handler)
        {
            var oldEvent = SceneChanging;
            RTEEvent prevEvent;
            do
            {
                prevEvent = oldEvent;
                var newEvent = (RTEEvent)Delegate.Combine(prevEvent, handler);
                oldEvent = System.Threading.Interlocked.CompareExchange(ref SceneChanging, newEvent, prevEvent);
            }
            while ((object)oldEvent != prevEvent);
        }

        public void AddItemSelected(RTEEvent handler)
        {
            var oldEvent = ItemSelected;
            RTEEvent prevEvent;
            do
            {
                prevEvent = oldEvent;
                var newEvent = (RTEEvent)Delegate.Combine(prevEvent, handler);
                oldEvent = System.Threading.Interlocked.CompareExchange(ref ItemSelected, newEvent, prevEvent);
            }
            while ((object)oldEvent != prevEvent);
        }


        public void RemoveItemSelected(RTEEvent handler)
        {
            var oldEvent = ItemSelected;
            RTEEvent prevEvent;
            do
            {
                prevEvent = oldEvent;
                // Remove drops only the last occurrence of handler and returns the list unchanged
                // when handler is absent, so without concurrent changes the loop ends after one
                // pass.
                var newEvent = (RTEEvent)Delegate.Remove(prevEvent, handler);
                oldEvent = System.Threading.Interlocked.CompareExchange(ref ItemSelected, newEvent, prevEvent);
            }
            while ((object)oldEvent != prevEvent);
        }


        public void RemoveItemSelectedHandler(RTEEvent handler)
        {
            var oldEvent = ItemSelected;
            RTEEvent prevEvent;
            do
            {
                prevEvent = oldEvent;
                var newEvent = (RTEEvent)Delegate.Remove(prevEvent, handler);
                oldEvent = System.Threading.Interlocked.CompareExchange(ref ItemSelected, newEvent, prevEvent);
            }
            while ((object)oldEvent != prevEvent);
        }


        public void RemoveItemSelectedCallback(RTEEvent handler)
        {
            var oldEvent = ItemSelected;
            RTEEvent prevEvent;
            do
            {
                prevEvent = oldEvent;
                var newEvent = (RTEEvent)Delegate.Remove(prevEvent, handler);
                oldEvent = System.Threading.Interlocked.CompareExchange(ref ItemSelected, newEvent, prevEvent);
            }
            while ((object)oldEvent != prevEvent);
        }


        public void AddSceneSaved(RTEEvent handler)
        {
            var oldEvent = SceneSaved;
            RTEEvent prevEvent;
            do
            {
                prevEvent = oldEvent;
                var newEvent = (RTEEvent)Delegate.Combine(prevEvent, handler);
                oldEvent = System.Threading.Interlocked.CompareExchange(ref SceneSaved, newEvent, prevEvent);
            }
            while ((object)oldEvent != prevEvent);
        }


        public void RemoveSceneSaved(RTEEvent handler)
        {
            var oldEvent = SceneSaved;
            RTEEvent prevEvent;
            do
            {
                prevEvent = oldEvent;
                var newEvent = (RTEEvent)Delegate.Remove(prevEvent, handler);
                oldEvent = System.Threading.Interlocked.CompareExchange(ref SceneSaved, newEvent, prevEvent);
            }
            while ((object)oldEvent != prevEvent);
        }


        public void AddProjectChanged(RTEEvent handler)
        {
            var oldEvent = ProjectChanged;
            RTEEvent prevEvent;
            do
            {
                prevEvent = oldEvent;
                var newEvent = (RTEEvent)Delegate.Combine(prevEvent, handler);
                oldEvent = System.Threading.Interlocked.CompareExchange(ref ProjectChanged, newEvent, prevEvent);
            }
            while ((object)oldEvent != prevEvent);
        }


        public void RemoveProjectChanged(RTEEvent handler)
        {
            var oldEvent = ProjectChanged;
            RTEEvent prevEvent;
            do
            {
                prevEvent = oldEvent;
                var newEvent = (RTEEvent)Delegate.Remove(prevEvent, handler);
                oldEvent = System.Threading.Interlocked.CompareExchange(ref ProjectChanged, newEvent, prevEvent);
            }
            while ((object)oldEvent != prevEvent);
        }

        /// <summary>
        /// Declared as a plain event with no matching add or remove methods here, so subscribers
        /// use the event's own accessors.
        /// </summary>
        public event RTEEvent<Battlehub.UIControls.CancelArgs> ClosingRequested;


        public override void FocusWindow(RuntimeWindow window)
        {
            base.ActivateWindow(window);
            // A non-null window is raised in the manager through its transform and gets its
            // raycasts back; null means no window, so raycasts are re-enabled on all windows.
            if (window != null)
            {
                windowManager.ActivateWindow(window.transform);
                window.EnableRaycasts();
            }
            else
            {
                if (Windows != null)
                {
                    RuntimeWindow[] runtimeWindows = Windows;
                    for (int i = 0; i < runtimeWindows.Length; i++)
                    {
                        runtimeWindows[i].EnableRaycasts();
                    }
                }

            }
        }


        public override void UnfocusWindow(RuntimeWindow window)
        {
            // Unfocusing leaves the window manager untouched and only restores raycasts, on the
            // given window or on every window when null.
            base.UnfocusWindow(window);
            if (window != null)
            {
                window.EnableRaycasts();
            }
            else
            {
                if (Windows != null)
                {
                    RuntimeWindow[] runtimeWindows = Windows;
                    for (int i = 0; i < runtimeWindows.Length; i++)
                    {
                        runtimeWindows[i].EnableRaycasts();
                    }
                }

            }
        }

        /// <summary>
        /// This property and GetWindowManager expose the same Sim_WindowManager, which is null
        /// until Awake has run.
        /// </summary>
        public Sim_WindowManager WindowManager
        {
            get { return windowManager; }
        }

        public Sim_WindowManager GetWindowManager()
        {
            return windowManager;
        }

        public override void ActivateWindow(RuntimeWindow window)
        {
            // Same steps as FocusWindow, using foreach instead of an index loop over Windows.
            base.ActivateWindow(window);
            if (window != null)
            {
                windowManager.ActivateWindow(window.transform);
                window.EnableRaycasts();
            }
            else
            {
                if (Windows != null)
                {
                    foreach (RuntimeWindow runtimeWindow in Windows)
                    {
                        runtimeWindow.EnableRaycasts();
                    }
                }

            }

        }

        private Sim_WindowManager windowManager;
        private IRTEAppearance appearance;



        protected override void Awake()
        {

            base.Awake();
            // GetComponent searches only this GameObject; without a Sim_WindowManager there,
            // windowManager stays null, and any window method given a non-null window depends on
            // it.
            windowManager = GetComponent<Sim_WindowManager>();
            // The RTEAppearance component is held through its IRTEAppearance interface and handed
            // out by both Appearance and GetAppearance.
            appearance = GetComponent<RTEAppearance>();
            IOC.Register<IRuntimeEditor>(this);
            IOC.Register<IRTEAppearance>(appearance);
        }

        public IRTEAppearance Appearance
        {
            get { return appearance; }
        }


        public IRTEAppearance GetAppearance()
        {
            return appearance;
        }
    }

}
