using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// This script shows how to change the direction of the map, 
    /// based on the compass of the device (the compass in iOS and Android is available with Debug build only).
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/RotateCameraByCompassExample")]
    public class RotateCameraByCompassExample : MonoBehaviour
    {
        private OnlineMapsCameraOrbit _cameraOrbit;
        
        /// <summary>
        /// Initialization method.
        /// Performed at the start of an example.
        /// </summary>
        private void Start()
        {
            OnlineMapsLocationService.instance.OnCompassChanged += OnCompassChanged;
            // Cached once so each compass event updates this orbit without another lookup.
            _cameraOrbit = OnlineMapsCameraOrbit.GetInstanceO;
        }

        private void OnCompassChanged(float newDirection)
        {
            // The compass value is scaled as a fraction of a full turn, so 0.25 sets the camera
            // yaw to 90 degrees.
            _cameraOrbit.rotation.y = newDirection*360;
        }
    }
}
