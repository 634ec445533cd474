/*
 * Every frame, passes the mouse's screen position to the shared map control's GetCoords and logs
 * the result as a Vector3.
 */
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/ScreenToGeoExample")]
    public class ScreenToGeoExample : MonoBehaviour
    {
        private void Update()
        {
            Vector3 v = Input.mousePosition;
            Debug.Log((Vector3) OnlineMapsControlBase.instance.GetCoords(v));
        }
    }
}
