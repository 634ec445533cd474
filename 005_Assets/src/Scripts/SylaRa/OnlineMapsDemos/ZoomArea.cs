/*
 * Unity component whose three public methods set, lower or raise the zoom level of the shared
 * OnlineMaps instance, one level per call when stepping.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsDemos
{
    [AddComponentMenu("SylaRa/Online Maps/Demos/ZoomArea")]
    public class ZoomArea : MonoBehaviour
    {
        public void SetZoom(int zoom)
        {
            OnlineMaps.instance.zoom = zoom;
        }

        public void ZoomOut()
        {
            OnlineMaps.instance.zoom--;
        }

        public void ZoomIn()
        {
            OnlineMaps.instance.zoom++;
        }
    }
}
