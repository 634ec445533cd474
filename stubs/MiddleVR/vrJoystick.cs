// Stand-in for MiddleVR's vrJoystick (SWIG wrapper of a native joystick device). No joystick is present here
// (vrDeviceManager.GetJoystick gives none), so nothing reads one.
using System;

public class vrJoystick
{
    private vrJoystick() { }

    public float GetAxisValue(uint iAxisIndex) => throw new NotSupportedException("MiddleVR native library is not present (vrJoystick.GetAxisValue)");

    public bool IsButtonPressed(uint iButtonIndex) => throw new NotSupportedException("MiddleVR native library is not present (vrJoystick.IsButtonPressed)");
}
