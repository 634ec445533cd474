/*
 * Clicking the button reads the map's position and the location service's position, converts both
 * to tile units at the current zoom, then animates the move if they are under 4 tiles apart or
 * jumps there otherwise. Each frame, Update advances progress, interpolates between the two tile
 * positions, converts back to coordinates and moves the map.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// Example smooth move map
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/SmoothMoveExample")]
    public class SmoothMoveExample : MonoBehaviour
    {
        /// <summary>
        /// Duration in seconds: with time = 3 at 60 fps, each frame adds about 0.0056 to progress.
        /// </summary>
        public float time = 3;
        private float progress;
        private bool isMovement;
        private Vector2 fromPosition;
        private Vector2 toPosition;
        private double fromTileX;
        private double fromTileY;
        private double toTileX;
        private double toTileY;
        private int moveZoom;

        private void Update()
        {
            if (!isMovement)
            {
                return;
            }
            progress += Time.deltaTime / time;
            // Clamping makes the last frame land exactly on the target and end the movement.
            if (progress > 1f)
            {
                isMovement = false;
                progress = 1f;
            }
            // Interpolation uses the zoom captured on click, so the path stays fixed even if the
            // map zoom changes mid-move.
            double a = (toTileX - fromTileX) * progress + fromTileX;
            double b = (toTileY - fromTileY) * progress + fromTileY;
            OnlineMaps.instance.projection.TileToCoordinates(a, b, moveZoom, out a, out b);
            OnlineMaps.instance.SetPosition(a, b);
        }

        private void OnGUI()
        {
            if (GUI.Button(new Rect(5, 5, 100, 30), "Goto marker"))
            {
                fromPosition = OnlineMaps.instance.position;
                toPosition = OnlineMapsLocationServiceGenericBase<OnlineMapsLocationService>.instance.position;
                moveZoom = OnlineMaps.instance.zoom;

                OnlineMaps.instance.projection.CoordinatesToTile(fromPosition.x, fromPosition.y, moveZoom,
                    out fromTileX, out fromTileY);
                OnlineMaps.instance.projection.CoordinatesToTile(toPosition.x, toPosition.y, moveZoom,
                    out toTileX, out toTileY);

                // From tile (10,10) to (12,11) is about 2.24 tiles, so that move animates.
                if (MapGeometry.EuclideanDistance(fromTileX, fromTileY, toTileX, toTileY) < 4)
                {
                    progress = 0;
                    isMovement = true;
                }
                else OnlineMaps.instance.position = toPosition;
            }
        }
    }
}
