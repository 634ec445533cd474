using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    /// <summary>
    /// Example of how to return a camera to default rotation.
    ///
    /// This script is based on AnimationCurve. But you can animate this process in a different way.
    /// For example, through a coroutine or through a tweener.
    /// </summary>
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/ResetCameraRotationExample")]
    public class ResetCameraRotationExample : MonoBehaviour
    {
        /// <summary>
        /// Default rotation. In this example 0.0.
        /// </summary>
        public Vector2 defaultRotation = Vector2.zero;

        /// <summary>
        /// How long the animation should last. In this example 3 seconds.
        /// </summary>
        public float animationTime = 3;

        /// <summary>
        /// Curve animation.
        /// </summary>
        public AnimationCurve animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        private float elapsedTime;
        private bool isAnimating;
        private float startRotationX;
        private float startRotationY;
        private OnlineMapsCameraOrbit cameraOrbit;

        private void Start()
        {
            // Cached once here, and used on every Reset press and animation frame.
            cameraOrbit = OnlineMapsCameraOrbit.GetInstanceO;
        }

        private void OnGUI()
        {
            // When the 'Reset' button is pressed, the Update method starts animating the camera rotation.
            if (GUI.Button(new Rect(5, 5, 100, 30), "Reset") && !isAnimating)
            {
                // The initial rotation of the camera is stored.
                startRotationX = cameraOrbit.rotation.x;
                // The start values stay fixed for the whole animation, so each frame blends from
                // the same origin and the curve alone shapes the easing.
                startRotationY = cameraOrbit.rotation.y;
                // Animation starts. To prevent repeated animation launches, the animation parameter is switched to true.
                isAnimating = true;
            }
        }

        private void Update()
        {
            // Work the Update method only if the animation is active.
            if (!isAnimating) return;

            elapsedTime += Time.deltaTime;

            // For example, 1.5 s elapsed of 3 s gives 0.5. With animationTime 0 and a positive
            // elapsed time, the ratio is infinite and the animation ends in its first frame.
            float ratio = elapsedTime / animationTime;
            if (ratio >= 1)
            {
                // Elapsed time is cleared here so the next Reset starts from the beginning of the
                // curve.
                elapsedTime = 0;
                isAnimating = false;
                // If the elapsed time has exceeded the set limit, we complete the animation.
                ratio = 1;
            }

            // We get the value at the current time from the curve animation.
            float v = animationCurve.Evaluate(ratio);

            // We convert the value to the desired value and assign the camera its angle of rotation.
            cameraOrbit.rotation.x = Mathf.LerpAngle(startRotationX, defaultRotation.x, v);
            cameraOrbit.rotation.y = Mathf.Lerp(startRotationY, defaultRotation.y, v);
        }
    }
}
