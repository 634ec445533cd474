using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plugin for determining the device's current position.
/// The plugin is cross-platform, but has mobile platform orientation - gets information from GPS.
/// </summary>
[AddComponentMenu("SylaRa/Online Maps/Plugins/Location Service")]
[Serializable]
public class OnlineMapsLocationService : OnlineMapsLocationServiceGenericBase<OnlineMapsLocationService>
{
    /// <summary> The desired accuracy of Location Service, in meters </summary>
    public float desiredAccuracy = 10;

    /// <summary> Flag showing if user can be asked for permission </summary>
    public bool requestPermissionRuntime = true;

    /// <summary> Update distance, in meters, determines when the service will return new information </summary>
    public float updateDistance = 10;

    private List<LocationSample> lastPositions;
    private double lastLocationInfoTimestamp;
    private bool isPermissionRequested;

    /// <summary> Distance of progress (calculated when lastPositions holds 2 or more objects) </summary>
    private double _distance;

    public void StartLocationService(float? desiredAccuracy = null, float? updateDistance = null)
    {
        // Null arguments fall back to the serialized fields.
        if (!desiredAccuracy.HasValue) desiredAccuracy = this.desiredAccuracy;
        if (!updateDistance.HasValue) updateDistance = this.updateDistance;

        Input.location.Start(desiredAccuracy.Value, updateDistance.Value);
    }

    public override void StopLocationService()
    {
        Input.location.Stop();
    }

    public override bool TryStartLocationService()
    {
        if (!Input.location.isEnabledByUser) return false;

        StartLocationService();
        return true;
    }

    public override bool IsLocationServiceRunning()
    {
        return Input.location.status == LocationServiceStatus.Running;
    }

    protected override void GetLastLocation(out float lng, out float lat)
    {
        LocationInfo info = Input.location.lastData;

        lng = info.longitude;
        lat = info.latitude;
    }

    protected override JsonNode2 SaveSettings()
    {
        return base.SaveSettings().AppendObject(new { desiredAccuracy, updateDistance });
    }

    /// <summary> Distance of progress (calculated when lastPositions holds 2 or more objects) </summary>
    public double distance => _distance;

    /// <summary> Update speed </summary>
    public override void UpdateSpeed()
    {
        double timestamp;

        float lng;
        float lat;

        if (useGPSEmulator)
        {
            // Time.time is in seconds, matching the unit of the hardware timestamp.
            timestamp = Time.time;
            lng = emulatorPosition.x;
            lat = emulatorPosition.y;
        }
        else
        {
            if (Input.location.status != LocationServiceStatus.Running) return;
            LocationInfo info = Input.location.lastData;
            timestamp = info.timestamp;
            // Skip a reading whose timestamp matches the last one, so the same fix is never
            // recorded twice in the window.
            if (Math.Abs(lastLocationInfoTimestamp - timestamp) < double.Epsilon) return;

            lng = info.longitude;
            lat = info.latitude;
            lastLocationInfoTimestamp = timestamp;
        }

        // A subscribed handler may replace the coordinates before they are recorded.
        if (OnGetLocation != null) OnGetLocation(out lng, out lat);

        // The list is created lazily, and the oldest samples are dropped so it never holds more
        // than maxPositionCount entries.
        if (lastPositions == null) lastPositions = new List<LocationSample>();
        lastPositions.Add(new LocationSample(lng, lat, timestamp));
        while (lastPositions.Count > maxPositionCount) lastPositions.RemoveAt(0);

        // With a single sample, speed is zero and _distance keeps its previous value.
        if (lastPositions.Count < 2)
        {
            _speed = 0;
            return;
        }

        // Speed is averaged over the whole window, from the oldest to the newest sample, rather
        // than over the last step only.
        LocationSample p0 = lastPositions[0];
        LocationSample p1 = lastPositions[lastPositions.Count - 1];
        double dx, dy;
        MapGeometry.GeoDistanceParts(p0.Longitude, p0.Latitude, p1.Longitude, p1.Latitude, out dx, out dy);
        _distance = Math.Sqrt(dx * dx + dy * dy);

        // Timestamps are in seconds, so dividing by 3600 gives hours. For example, samples 1800 s
        // apart give 0.5 h, and a distance of 2 gives a speed of 4 per hour.
        double deltaTime = (p1.Timestamp - p0.Timestamp) / 3600; //Delta Time in hours
        _speed = Mathf.Abs((float)(_distance / deltaTime));
    }

    internal struct LocationSample
    {
        public float Latitude;
        public float Longitude;
        public double Timestamp;

        public LocationSample(float longitude, float latitude, double timestamp)
        {
            Longitude = longitude;
            Latitude = latitude;
            Timestamp = timestamp;
        }
    }
}
