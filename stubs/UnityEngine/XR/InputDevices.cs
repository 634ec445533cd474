// Stand-in for UnityEngine.XR.InputDevices: no device is attached at any node.
namespace UnityEngine.XR
{
    public static class InputDevices
    {
        public static InputDevice GetDeviceAtXRNode(XRNode node) => new InputDevice();
    }
}
