// Stand-in for MiddleVR's vrDeviceManager (SWIG wrapper of the native device manager): no joystick is present; the
// keyboard device is the machine's keyboard, which in the player is the engine's Input. Keys are the SDK's codes
// (DirectInput scan codes, as QuaviTra's VRK_* hand them);
// the keys that the engine's Input has are read.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class vrDeviceManager
{
    private static readonly Dictionary<uint, KeyCode> Keys = new Dictionary<uint, KeyCode>
    {
        { 0x10, KeyCode.Q }, { 0x11, KeyCode.W }, { 0x12, KeyCode.E }, { 0x19, KeyCode.P }, { 0x1E, KeyCode.A },
        { 0x1F, KeyCode.S }, { 0x20, KeyCode.D }, { 0x2A, KeyCode.LeftShift }, { 0x2E, KeyCode.C }, { 0x2F, KeyCode.V },
        { 0x31, KeyCode.N }, { 0x32, KeyCode.M },
    };

    private readonly HandleRef swigCPtr;

    internal vrDeviceManager(IntPtr cPtr, bool cMemoryOwn) { swigCPtr = new HandleRef(this, cPtr); }

    internal static HandleRef getCPtr(vrDeviceManager obj) => obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;

    /// <summary>The first joystick of the configuration: none is present.</summary>
    public vrJoystick GetJoystick() => null;

    /// <summary>
    /// Codes missing from Keys always read as released here; the SDK's keyboard reads every key.
    /// </summary>
    public bool IsKeyPressed(uint iKey) => Keys.TryGetValue(iKey, out var key) && Input.GetKey(key);
}
