/*
 * Keeps a UI compass arrow in step with the orbit camera's yaw and lets buttons turn that yaw to
 * quarter turns or north. Changes are applied at once or interpolated in Update over duration
 * seconds. Start needs a camera orbit instance, or the object destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SylaRa.OnlineMapsDemos
{
    [AddComponentMenu("SylaRa/Online Maps/Demos/UICompass")]
    public class UICompass : MonoBehaviour
    {
        public RectTransform arrow;
        private OnlineMapsCameraOrbit cameraOrbit;
        private float targetRotation;
        private float startRotation;
        private float progress;
        private bool isAnimating;
        public void RotateLeft() {
            // The next multiple of 90 above the current yaw: 135 gives 180, and exactly 90 also
            // gives 180.
            SetRotation(((int)(rotation / 90f) + 1) * 90);
        }
        /// <summary>
        /// Wraps yaw into [0, 360), so -30 becomes 330.
        /// </summary>
        private float rotation => Mathf.Repeat(cameraOrbit.rotation.y, 360f);
        public void SetNorth() {
            // Above 180 the target is 360, not 0, so 300 animates 60 degrees forward instead of
            // 300 back.
            SetRotation(rotation > 180f ? 360 : 0);
        }
        public void RotateRight() {
            // The next multiple of 90 below the current yaw: 135 gives 90, and exactly 90 gives 0.
            SetRotation((Mathf.CeilToInt(rotation / 90f) - 1) * 90);
        }
        private void Start() {
            cameraOrbit = OnlineMapsCameraOrbit.GetInstanceO;
            if (cameraOrbit == null) {
                Debug.LogWarning("UI Compass requires Online Maps Camera Orbit.");
                Destroy(gameObject);
                return;
            }
            cameraOrbit.OnCameraControl += UpdateArrow;
        }
        private void UpdateArrow() {
            arrow.rotation = Quaternion.Euler(0f, 0f, cameraOrbit.rotation.y);
        }
        private void Update() {
            if (!isAnimating) return;
            progress += Time.deltaTime / duration;
            // Clamping makes the last Lerp land exactly on the target.
            if (progress >= 1f) {
                progress = 1f;
                isAnimating = false;
            }
            cameraOrbit.rotation.y = Mathf.Lerp(startRotation, targetRotation, progress);
        }
        public bool animated = true;
        public float duration = 0.3f;
        private void SetRotation(float value) {
            if (!animated) {
                cameraOrbit.rotation.y = value;
                return;
            }
            targetRotation = value;
            // The start uses the wrapped yaw, so it is in the same 0–360 range as the targets.
            startRotation = rotation;
            progress = 0f;
            isAnimating = true;
        }
    }
}
