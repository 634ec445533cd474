// Stand-in for the Online Maps core's location service base (absent from the repository): the device's position and
// compass heading, an emulated position for a device without GPS (as in the player), the speed computed from the
// last positions, and the events that tell the scripts about changes.
using System;
using UnityEngine;

public abstract partial class OnlineMapsLocationServiceGenericBase<T> : MonoBehaviour where T : OnlineMapsLocationServiceGenericBase<T>
{
    public delegate void LocationProvider(out float longitude, out float latitude);

    public static T instance;

    public Action<Vector2> OnLocationChanged;
    public Action<float> OnCompassChanged;
    /// <summary>Gives the position instead of the device (e.g. a recorded track).</summary>
    public LocationProvider OnGetLocation;

    /// <summary>Use emulatorPosition instead of the device.</summary>
    public bool useGPSEmulator = true;
    public Vector2 emulatorPosition;
    public float emulatorCompass;
    public int maxPositionCount = 3;

    /// <summary>The last known position (longitude, latitude).</summary>
    public Vector2 position;
    protected float _speed;
    public float speed { get { return _speed; } }

    /// <summary>The service's settings as JSON (the subclass appends its own).</summary>
    protected virtual JsonNode2 SaveSettings()
    {
        return JsonReader.WrapNode(new { useGPSEmulator, emulatorPosition = new { emulatorPosition.x, emulatorPosition.y }, emulatorCompass, maxPositionCount });
    }
    protected abstract void GetLastLocation(out float lng, out float lat);
    public abstract bool IsLocationServiceRunning();
    public abstract bool TryStartLocationService();
    public abstract void StopLocationService();
    public virtual void UpdateSpeed() { }

    protected virtual void Awake()
    {
        instance = (T)this;
    }

    /// <summary>Each frame: reads the position (device or emulator) and tells the listeners when it changed.</summary>
    protected virtual void Update()
    {
        float lng, lat;
        if (useGPSEmulator) { lng = emulatorPosition.x; lat = emulatorPosition.y; }
        else if (IsLocationServiceRunning()) GetLastLocation(out lng, out lat);
        else return;
        if (OnGetLocation != null) OnGetLocation(out lng, out lat);
        UpdateSpeed();
        Vector2 p = new Vector2(lng, lat);
        if (p == position) return;
        position = p;
        if (OnLocationChanged != null) OnLocationChanged(position);
        if (OnCompassChanged != null) OnCompassChanged(emulatorCompass);
    }
}
