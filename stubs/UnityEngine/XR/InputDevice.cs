// Stand-in for UnityEngine.XR.InputDevice: a device slot; with no headset none is valid and haptics go nowhere.
namespace UnityEngine.XR
{
    public struct InputDevice
    {
        public bool isValid => false;
        public bool SendHapticImpulse(uint channel, float amplitude, float duration = 1f) => isValid;
    }
}
