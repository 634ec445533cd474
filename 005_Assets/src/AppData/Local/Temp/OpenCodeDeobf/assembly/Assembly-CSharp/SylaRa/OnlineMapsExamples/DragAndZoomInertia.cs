/*
 * Adds inertia to dragging and zooming the map. While a touch is held, FixedUpdate records each
 * step's change in tile position at zoom 20 and in zoom, keeping only the latest five samples.
 * When the last touch is released, the averages of those samples become velocities. Later steps
 * apply these velocities and shrink them by friction until they fade. Start must run first to bind
 * the map and control, subscribe to press and release, and create the sample lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/DragAndZoomInertia")]
    public class DragAndZoomInertia : MonoBehaviour
    {
        private bool isInteract;
        private List<double> speedX;
        private List<double> speedY;
        private List<float> speedZ;
        private double inertiaX;
        private double inertiaY;
        private float inertiaZoom;
        private double lastTileX;
        private double lastTileY;
        private float lastZoom;
        private const int MaxSamples = 5;
        private OnlineMaps MapControl;
        private OnlineMapsControlBase ControlUpdater;
        public float friction = 0.9f;

        private void FixedUpdate()
        {
            // Ends the drag if every touch is gone even without a release callback.
            if (isInteract && ControlUpdater.GetTouchCount() == 0) isInteract = false;

            if (isInteract)
            {
                double tileX, tileY;
                MapControl.GetTilePosition(out tileX, out tileY, 20);
                double c = tileX - lastTileX;
                double e = tileY - lastTileY;
                float g = (float)(MapControl.floatZoom - lastZoom);

                // The world is 2^20 tiles wide at zoom 20, so a jump over half a world is a wrap:
                // going from 1048570 to 3 gives -1048567, corrected to +9.
                if (c > 524288) c -= 1048576;
                else if (c < -524288) c += 1048576;

                while (speedX.Count >= MaxSamples) speedX.RemoveAt(0);
                while (speedY.Count >= MaxSamples) speedY.RemoveAt(0);
                while (speedZ.Count >= MaxSamples) speedZ.RemoveAt(0);

                speedX.Add(c);
                speedY.Add(e);
                speedZ.Add(g);

                lastTileX = tileX;
                lastTileY = tileY;
                lastZoom = (float)MapControl.floatZoom;
            }
            else if (inertiaX * inertiaX + inertiaY * inertiaY > 0.01 || (double)inertiaZoom > 0.01)
            {
                lastTileX += inertiaX;
                lastTileY += inertiaY;

                // Keeps X inside [0, 1048576); Y is not wrapped.
                if (lastTileX >= 1048576) lastTileX -= 1048576;
                else if (lastTileX < 0) lastTileX += 1048576;

                MapControl.SetTilePosition(lastTileX, lastTileY, 20);
                MapControl.floatZoom += inertiaZoom;

                // With friction 0.9, a speed of 1.0 becomes 0.9 and then 0.81, and it keeps moving
                // until its square falls to 0.01 or below.
                inertiaX *= friction;
                inertiaY *= friction;
                inertiaZoom *= friction;
            }
        }

        private void Start()
        {
            MapControl = OnlineMaps.instance;
            ControlUpdater = OnlineMapsControlBase.instance;

            ControlUpdater.OnMapPress += OnMapPress;
            ControlUpdater.OnMapRelease += OnMapRelease;

            speedX = new List<double>(MaxSamples);
            speedY = new List<double>(MaxSamples);
            speedZ = new List<float>(MaxSamples);
        }

        private void OnMapPress()
        {
            MapControl.GetTilePosition(out lastTileX, out lastTileY, 20);
            lastZoom = (float)MapControl.floatZoom;
            isInteract = true;
        }

        private void OnMapRelease()
        {
            // A release while other fingers still touch keeps the gesture going.
            if (ControlUpdater.GetTouchCount() != 0) return;
            isInteract = false;
            // Empty lists give zero inertia.
            inertiaX = speedX.Count > 0 ? speedX.Average() : 0.0;
            inertiaY = speedY.Count > 0 ? speedY.Average() : 0.0;
            inertiaZoom = speedZ.Count > 0 ? speedZ.Average() : 0f;

            speedX.Clear();
            speedY.Clear();
            speedZ.Clear();
        }
    }
}
