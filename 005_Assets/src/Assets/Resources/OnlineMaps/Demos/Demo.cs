using UnityEngine;
using UnityEngine.UI;

namespace SylaRa.OnlineMapsDemos
{
    [AddComponentMenu("Example Studio/Online Maps/Demos/Demo")]
    public class Demo : MonoBehaviour
    {
        public Text twoThreeDText; // Reference to the Text component that will display the current elevation mode
        public Toggle labelsToggle; // Reference to the Toggle component that controls label display
        public Toggle trafficToggle; // Reference to the Toggle component that controls traffic display
        public Toggle elevationsToggle; // Reference to the Toggle component that controls elevation display

        public Transform camera2D; // Reference to the 2D camera transform
        public Transform camera3D; // Reference to the 3D camera transform

        public float CameraChangeTime = 1f; // Time taken to change camera between 2D and 3D modes

        private float elapsedCameraTransition; // Time elapsed since camera transition started
        private OnlineMaps MapControl; // Reference to the OnlineMaps instance
        private bool is2DMode = true; // Flag indicating if the map is in 2D mode
        private bool isCameraTransitioning; // Flag indicating if camera transition is in progress
        private Transform fromCamera; // Reference to the camera transform from which to change
        private Transform toCamera; // Reference to the camera transform to which to change

        public void ChangeMode() // Changes the elevation mode between 2D and 3D
        {
            // Ignored while a transition runs, because flipping the mode mid-lerp would swap the
            // from/to cameras and make the view jump.
            if (isCameraTransitioning) return;

            is2DMode = !is2DMode;
            // The label shows the mode the button switches to.
            twoThreeDText.text = is2DMode ? "3D" : "2D";
            elevationsToggle.gameObject.SetActive(!is2DMode);
            elapsedCameraTransition = 0;
            isCameraTransitioning = true;

            Camera camera = Camera.main;
            fromCamera = is2DMode ? camera3D : camera2D;
            toCamera = is2DMode ? camera2D : camera3D;

            // Perspective is needed during the lerp, since fieldOfView has no visible effect on an
            // orthographic camera.
            camera.orthographic = false;
            // Entering 3D starts at 28, the same value Update uses as fromAngle, so the first
            // frame does not jump.
            if (!is2DMode) camera.fieldOfView = 28;
        }

        public void SetElevations() // Toggles elevation
        {
            OnlineMapsElevationManagerBase.instance.enabled = elevationsToggle.isOn;
            MapControl.Redraw();
        }

        public void SetLabels() // Toggles labels
        {
            MapControl.labels = labelsToggle.isOn;
            MapControl.Redraw();
        }

        public void SetTraffic() // Toggles the traffic
        {
            MapControl.traffic = trafficToggle.isOn;
            MapControl.Redraw();
        }

        private void Start()
        {
            MapControl = OnlineMaps.instance;
            OnlineMapsElevationManagerBase.instance.enabled = false;
        }

        private void Update() // Updates the camera position and FOV during transition
        {
            if (!isCameraTransitioning) return;
            // Progress runs from 0 to 1. For example, CameraChangeTime 0.5 at 0.02 s per frame
            // adds 0.04 per frame and finishes in 25 frames.
            elapsedCameraTransition += Time.deltaTime / CameraChangeTime;
            // Clamped so the last frame lands exactly on the target pose.
            if (elapsedCameraTransition > 1)
            {
                elapsedCameraTransition = 1;
                isCameraTransitioning = false;
            }
            Camera camera = Camera.main;
            camera.transform.position = Vector3.Lerp(fromCamera.position, toCamera.position, elapsedCameraTransition);
            camera.transform.rotation = Quaternion.Lerp(fromCamera.rotation, toCamera.rotation, elapsedCameraTransition);
            float fromAngle = is2DMode ? 60 : 28;
            float toAngle = is2DMode ? 28 : 60;
            camera.fieldOfView = Mathf.Lerp(fromAngle, toAngle, elapsedCameraTransition);
            // Orthographic is restored only after the final 2D pose is reached.
            if (!isCameraTransitioning && is2DMode) camera.orthographic = true;
        }
    }
}
