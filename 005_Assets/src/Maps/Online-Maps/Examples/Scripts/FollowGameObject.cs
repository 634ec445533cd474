/*
 * Keeps an Online Maps tileset scrolling under a moving GameObject. Each time the target moves,
 * its offset from the map is converted from scene units to tile units, the stored tile position is
 * shifted by that amount, and the map object is moved back under the target. Start turns off user
 * pan and zoom and reads the initial tile position, which is read again after every zoom change.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/FollowGameObject")]
    public class FollowGameObject : MonoBehaviour
    {
        public GameObject target;

        private Vector3 target_position;
        private OnlineMaps api;
        private OnlineMapsTileSetControl tsc;
        private double tx, ty;

        private void UpdateMap()
        {
            target_position = target.transform.position;

            Vector2 sizeInScene = tsc.sizeInScene;
            // Offset of the target from the map origin, rotated by the map's rotation.
            Vector3 pos = api.transform.rotation * (target_position - api.transform.position - tsc.positionOffset);
            pos.x = pos.x / 256f / sizeInScene.x * api.width * api.zoomCoof;
            pos.z = pos.z / 256f / sizeInScene.y * api.height * api.zoomCoof;

            tx -= pos.x;
            ty += pos.z;

            if (Mathf.Abs(pos.x) > float.Epsilon || Mathf.Abs(pos.z) > float.Epsilon) api.SetTilePosition(tx, ty);

            // Recentering the map makes the next offset measure only new movement.
            api.transform.position = target_position - tsc.positionOffset;
        }

        private void OnChangeZoom()
        {
            api.GetTilePosition(out tx, out ty);
        }

        private void Update()
        {
            if (target.transform.position != target_position) UpdateMap();
        }

        private void Start()
        {
            api = OnlineMaps.instance;
            tsc = OnlineMapsTileSetControl.instance;
            tsc.allowUserControl = false;
            tsc.allowZoom = false;
            api.OnChangeZoom += OnChangeZoom;
            api.GetTilePosition(out tx, out ty);
            UpdateMap();
        }
    }
}
