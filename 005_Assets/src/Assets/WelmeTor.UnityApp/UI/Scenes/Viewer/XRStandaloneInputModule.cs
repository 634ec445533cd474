using UnityEngine;
using UnityEngine.EventSystems;

namespace WelmeTor.UnityApp.UI
{
    // The input module that lets the XR controller's pointer act on the UI as the mouse does: its pointer, camera and
    // click button, and where the pointer last met the UI. With no XR device present the pointer meets nothing and
    // the module works as the standalone (mouse) module.
    public class XRStandaloneInputModule : StandaloneInputModule
    {
        public const KeyCode DEFAULT_XR_KEYCODE = KeyCode.JoystickButton14;

        public Transform m_xrPointerTransform;
        public Camera m_xrCamera;
        public KeyCode m_xrClickButton = DEFAULT_XR_KEYCODE;

        public static bool Helper_isPointerOnUI { get; private set; }
        public static Vector3 Helper_pointerOnUIWorldPosition { get; private set; }
    }
}
