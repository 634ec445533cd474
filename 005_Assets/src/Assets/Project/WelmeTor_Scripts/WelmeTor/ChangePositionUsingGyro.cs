/*
 * Pans the map while an on-screen button is held, moving it by the gyroscope's rotation rate each
 * frame. OnGUI sets the drag flag that Update reads. Start turns off user map control, enables the
 * gyro and caches the map.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/ChangePositionUsingGyro")]
    public class ChangePositionUsingGyro : MonoBehaviour
    {
        public float speed;

        private bool drag;
        private OnlineMaps MapControl;

        private void OnGUI()
        {
            GUIStyle style = new GUIStyle(GUI.skin.button);
            // RepeatButton is true only while held, and drag is rewritten on every GUI pass.
            drag = GUI.RepeatButton(new Rect(5, 5, 100, 100), "Drag", style);

            GUI.Label(new Rect(5, Screen.height - 50, Screen.width - 10, 50), Input.gyro.rotationRate.ToString("F4"));
        }

        private void Start()
        {
            OnlineMapsControlBase.instance.allowUserControl = false;
            Input.gyro.enabled = true;
            MapControl = OnlineMaps.instance;
        }

        private void Update()
        {
            if (!drag) return;

            Vector3 rotationRate = Input.gyro.rotationRate;

            double tlx, tly;
            MapControl.GetTilePosition(out tlx, out tly);
            // With rotation x 0.5 and speed 2, the tile x moves by 1 per frame.
            tlx += rotationRate.x * speed;
            tly += rotationRate.y * speed;

            double lng, lat;
            MapControl.projection.TileToCoords(tlx, tly, MapControl.zoom, out lng, out lat);
            MapControl.SetPosition(lng, lat);
        }
    }
}
