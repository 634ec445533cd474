/*
 * Adds inertial panning to the map. While the map is being dragged, FixedUpdate records how far
 * the tile position moved each fixed step, keeping the last five steps. On release, the average of
 * those steps becomes a velocity. Each later fixed step adds that velocity to the tile position
 * and then multiplies it by friction, until it is nearly zero. Smooth zoom events clear all stored
 * motion and suspend inertia while the zoom runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// For work with the control must be added OnlineMapsTileSetControl script
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/InertiaExample")]
    public class InertiaExample : MonoBehaviour
    {
        /// <summary>
        /// Friction map
        /// When the friction is decreasing, the inertial motion will be longer.
        /// </summary>
        public float friction = 0.9f;

        /// <summary>
        /// True between a map press and the next release; it switches FixedUpdate between recording
        /// motion and applying inertia.
        /// </summary>
        private bool dragging;

        /// <summary>
        /// Per-step X shifts in tile units, oldest first, holding at most minOffset entries.
        /// </summary>
        private List<double> lastOffsetX;
        private List<double> lastOffsetY;

        // Current offsets for the map's shift
        private double offsetX;
        private double offsetY;

        // Last position of the cursor, scaled down to the current zoom
        private double previousTileX;
        private double previousTileY;

        private const int minOffset = 5;
        /// <summary>
        /// Set when a smooth zoom finishes with fingers still down, so that lifting them after a
        /// pinch does not fling the map.
        /// </summary>
        private bool lockZoom;

        private bool disableInertia;
        private OnlineMaps       MapControl;
        private OnlineMapsControlBase ControlUpdater;

        private void Start()
        {
            MapControl     = OnlineMaps.instance;
            ControlUpdater = OnlineMapsControlBase.instance;
            ControlUpdater.OnMapPress += OnPress;
            ControlUpdater.OnMapRelease += OnRelease;

			// We do not need to do the movements when zooming
			if (OnlineMapsTileSetControl.instance != null)
            {
                OnlineMapsTileSetControl.instance.OnSmoothZoomBegin += OnZoomBegin;
                OnlineMapsTileSetControl.instance.OnSmoothZoomFinish += OnZoomFinish;
            }

            lastOffsetX = new List<double>(5);
            lastOffsetY = new List<double>(5);
        }

        private void OnPress()
        {
            //Remember the position of the cursor when pressed
            MapControl.GetTilePosition(out previousTileX, out previousTileY);
            dragging = true;
        }

        private void OnRelease()
        {
            dragging = false;

            //Calculate the offset
            offsetX = lastOffsetX.Count > 0 ? lastOffsetX.Average() : 0;
            offsetY = lastOffsetY.Count > 0 ? lastOffsetY.Average() : 0;

            // Only the release that leaves no touches clears the lock, and it discards the
            // computed velocity.
            if (lockZoom && ControlUpdater.GetTouchCount() == 0)
            {
                lockZoom = false;
                offsetX = offsetY = 0;
            }

            lastOffsetX.Clear();
            lastOffsetY.Clear();
        }

        private void OnZoomBegin()
        {
            lastOffsetX.Clear();
            lastOffsetY.Clear();
            offsetX      = 0;
            offsetY      = 0;
            disableInertia = true;
        }

        private void OnZoomFinish()
        {
            lastOffsetX.Clear();
            lastOffsetY.Clear();
            offsetX      = 0;
            offsetY      = 0;
            disableInertia = false;

            if (ControlUpdater.GetTouchCount() != 0) lockZoom = true;
        }

        private void FixedUpdate()
        {
            if (disableInertia || lockZoom) return;

            if (dragging)
            {
                //When drag the map, I remember the position
                double tlx, tly;
                MapControl.GetTilePosition(out tlx, out tly);

                double dx = tlx - previousTileX;
                double dy = tly - previousTileY;
                
                // Subtraction binds tighter than the shift, so this is 1 << (zoom - 1).
                int halfWidth = 1 << MapControl.zoom - 1;
                int width = 1 << MapControl.zoom;

                // Corrects steps that cross the map's horizontal seam: at zoom 3 (width 8), moving
                // from 7.5 to 0.5 gives dx = -7, which becomes 1.
                if (dx > halfWidth) dx -= width;
                else if (dx < -halfWidth) dx += width;
                
                while (lastOffsetX.Count >= minOffset) lastOffsetX.RemoveAt(0);
                while (lastOffsetY.Count >= minOffset) lastOffsetY.RemoveAt(0);
                
                // Together with the removal loops above, this keeps each list at five entries or
                // fewer.
                lastOffsetX.Add(dx);
                lastOffsetY.Add(dy);

                previousTileX = tlx;
                previousTileY = tly;
            }
            else if (offsetX * offsetX + offsetY * offsetY > 0.001)
            {
                // After releasing the map must continue to move
                double tlx, tly;
                MapControl.GetTilePosition(out tlx, out tly);

                tlx += offsetX;
                tly += offsetY;

                int width = 1 << MapControl.zoom;
                // Only X wraps, because the map repeats horizontally; Y is passed on unchanged.
                if (tlx >= width) tlx -= width;
                else if (tlx < 0) tlx += width;

                MapControl.SetTilePosition(tlx, tly);
                
                // With friction 0.9, a speed of 1 tile per step falls below the threshold after
                // about 33 steps.
                offsetX *= friction;
                offsetY *= friction;
            }
        }
    }
}
