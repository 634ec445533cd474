/*
 * Moves a camera transform from a motion-sensing controller read through JSL, with gyro rates
 * rotating it and the stick translating it. Start connects devices and stores their handles, and
 * Update reads only the first handle each frame. With no device connected, the transform instead
 * follows the desktop camera's position and yaw.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.Cave
{
    public class VRCIglooCaveAdapter : BaseCaveAdapter
    {
        [SerializeField] Transform _camTransform;
        [SerializeField] JSL.JOY_SHOCK_STATE _buttonState;
        [SerializeField] JSL.IMU_STATE _state;

        [SerializeField] int[] deviceHandles;
        [SerializeField] float[] _sticks;
        int numDevice;
        /// <summary>
        /// When no device connects, deviceHandles is left unset and Update always takes the
        /// follow-the-desktop-camera path.
        /// </summary>
        private void Start()
        {
            numDevice = JSL.JslConnectDevices();
            Debug.Log(numDevice);
            if (numDevice == 0)
            {
                return;
            }
            deviceHandles = new int[numDevice];
            JSL.JslGetConnectedDeviceHandles(deviceHandles, numDevice);
        }

        private void Update()
        {
            if (numDevice == 0)
            {
                if (DesktopCameraController.Instance != null)
                {
                    _camTransform.position = DesktopCameraController.Instance.Cam.transform.position;
                    _camTransform.eulerAngles = new Vector3(0, DesktopCameraController.Instance.Cam.transform.eulerAngles.y, 0);
                }
                return;
            }

            _state = JSL.JslGetIMUState(deviceHandles[0]);
            _buttonState = JSL.JslGetSimpleState(deviceHandles[0]);

            // Bit 64 of the button mask resets local rotation to zero.
            if ((_buttonState.buttons & 64) == 64)
            {
                _camTransform.localEulerAngles = Vector3.zero;
            }

            // Gyro rates apply only when |gyroY| exceeds 2; then all three axes apply, Y negated,
            // scaled by frame time.
            if (Mathf.Abs(_state.gyroY) > 2)
            {
                _camTransform.localEulerAngles += new Vector3(_state.gyroX, -_state.gyroY, _state.gyroZ) * Time.deltaTime;
            }

            _sticks = JoyconManager.Instance.j[0].GetStick();

            // Stick input under 0.2 on both axes is ignored, and the offset is clamped to length
            // 1, so movement is at most 1 unit per second.
            if (Mathf.Abs(_sticks[0]) > 0.2 || Mathf.Abs(_sticks[1]) > 0.2)
            {
                Vector3 joyOffset = Vector3.ClampMagnitude(_camTransform.forward * _sticks[1] + _camTransform.right * _sticks[0], 1);
                _camTransform.position += joyOffset * Time.deltaTime;
            }
        }
    }
}
