/*
 * Flies a camera-followed aircraft over an Online Maps tile set. Keys bank and climb it, and each
 * frame its heading and speed advance a stored map coordinate that recenters the map. Start caches
 * the map, the tile-set control and the optional elevation manager, places the aircraft at the map
 * centre and seeds the coordinate, and Update relies on those cached references. Altitude drives
 * both the zoom, through a curve, and the aircraft's scene height, which is scaled by elevation
 * when that is present. The map object is then moved under the aircraft and the main camera is
 * placed behind it.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsDemos
{
    [AddComponentMenu("SylaRa/Online Maps/Demos/Aircraft")]
    public class Aircraft : MonoBehaviour
    {
        /// <summary>
        /// Container for aircraft rotation.
        /// </summary>
        public GameObject container;

        /// <summary>
        /// Altitude of the aircraft.
        /// </summary>
        public float altitude = 1000;

        /// <summary>
        /// Horizontal speed of the aircraft.
        /// </summary>
        public float speed = 900;

        /// <summary>
        /// Initial camera offset
        /// </summary>
        public Vector3 cameraOffset = new Vector3(-10, -3, 0);

        /// <summary>
        /// Speed of rotation forward/backward
        /// </summary>
        public float tiltSpeed = 1;

        /// <summary>
        /// Speed of altitude change
        /// </summary>
        public float altitudeChangeSpeed = 100;

        /// <summary>
        /// Zoom level for different altitudes.
        /// </summary>
        public AnimationCurve altitudeZoomCurve = AnimationCurve.Linear(0, 19, 1, 13);

        /// <summary>
        /// Maximum altitude.
        /// </summary>
        public float maxAltitude = 4000;

        /// <summary>
        /// Aircraft rotate speed
        /// </summary>
        public float rotateSpeed = 1;

        /// <summary>
        /// Running map position, seeded from the map in Start, advanced by each frame's step and
        /// then pushed back to the map.
        /// </summary>
        private double sx;
        private double sy;
        /// <summary>
        /// Bank angle in degrees, clamped to ±50; it also sets the yaw rate.
        /// </summary>
        public float tilt;

        private OnlineMaps map;
        private OnlineMapsElevationManagerBase elevation;
        private OnlineMapsTileSetControl control;

        private void Update()
        {
            double tlx, tly, brx, bry;
            double w, h;
            Vector2 s;
            Vector3 pos;

            if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
            {
                tilt -= Time.deltaTime * tiltSpeed * 50;
            }
            else if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
            {
                tilt += Time.deltaTime * tiltSpeed * 50;
            }
            else if (tilt != 0)
            {
                // With no bank key held, tilt returns toward zero at the same rate; with tiltSpeed
                // 1 and a 0.02 s frame the step is 1 degree, so a tilt of 0.5 becomes 0 instead of
                // overshooting.
                var t = Time.deltaTime * tiltSpeed * 50;

                if (Mathf.Abs(tilt) > t) tilt -= t * Mathf.Sign(tilt);
                else tilt = 0;
            }

            // Altitude is not clamped, so above maxAltitude or below zero the zoom curve is
            // evaluated outside 0..1.
            if (Input.GetKey(KeyCode.W))
            {
                altitude += altitudeChangeSpeed * Time.deltaTime;
            }
            else if (Input.GetKey(KeyCode.S))
            {
                altitude -= altitudeChangeSpeed * Time.deltaTime;
            }

            tilt = Mathf.Clamp(tilt, -50, 50);
            container.transform.localRotation = Quaternion.Euler(tilt, 0, 0);

            if (Mathf.Abs(tilt) > float.Epsilon) transform.Rotate(Vector3.up, tilt * rotateSpeed * Time.deltaTime);

            map.GetTopLeftPosition(out tlx, out tly);
            map.GetBottomRightPosition(out brx, out bry);

            MapGeometry.GeoDistanceParts(tlx, tly, brx, bry, out w, out h);

            // Map units per unit of geographic distance across the current view, used to turn a
            // distance step into a coordinate step.
            var csx = (brx - tlx) / w;
            var csy = (tly - bry) / h;

            // Distance covered this frame, with speed divided by 3600 as if given per hour; speed
            // 900 and a 0.02 s frame give 0.005.
            var m = ((double)speed * Time.deltaTime / 3600);

            double dx = csx * m * System.Math.Cos(transform.rotation.eulerAngles.y * (System.Math.PI / 180));
            // Heading 0 gives dx = csx*m and dy = 0; heading 90 gives dx = 0 and dy = -csy*m,
            // since sin(270°) is -1.
            double dy = csy * m * System.Math.Sin((360 - transform.rotation.eulerAngles.y) * (System.Math.PI / 180));

            sx += dx;
            sy += dy;

            // With the default curve, altitude 1000 of 4000 evaluates at 0.25, which gives zoom
            // 17.5.
            map.SetPositionAndZoom(sx, sy, altitudeZoomCurve.Evaluate(altitude / maxAltitude));

            pos = transform.position;
            pos.y = altitude;
            if (elevation != null)
            {
                // Altitude becomes scene height through the same scale the elevation manager uses
                // for the visible area.
                double meterScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(tlx, tly, brx, bry) * elevation.scale;
                pos.y *= (float)meterScale;
            }
            transform.position = pos;

            s = MapGeometry.GeoDistanceVector(map.topLeftPosition, map.bottomRightPosition);
            OnlineMapsControlBaseDynamicMesh.instance.sizeInScene = s * 1000;

            var offset = transform.position - OnlineMapsControlBaseDynamicMesh.instance.positionOffset;
            // Only x and z follow the aircraft; the map keeps its own height.
            map.transform.position = new Vector3(offset.x, map.transform.position.y, offset.z);

            // cameraOffset is rotated by the aircraft's orientation before it is subtracted, so
            // the camera keeps its place relative to the heading.
            Camera.main.transform.position = transform.position - transform.rotation * cameraOffset;
            Camera.main.transform.LookAt(transform);
        }

        private void Start()
        {
            map = OnlineMaps.instance;
            control = OnlineMapsTileSetControl.instance;
            elevation = OnlineMapsElevationManagerBase.instance;
            double tlx, tly, brx, bry;
            map.GetCorners(out tlx, out tly, out brx, out bry);

            Vector3 pos = control.GetWorldPosition(map.position);
            pos.y = altitude;
            if (elevation != null)
            {
                double meterScale = OnlineMapsElevationManagerBase.GetBestElevationYScale(tlx, tly, brx, bry) * elevation.scale;
                pos.y *= (float)meterScale;
            }
            gameObject.transform.position = pos;

            // Seeds sx and sy so the first Update continues from the current map centre.
            map.GetPosition(out sx, out sy);
        }
    }
}
