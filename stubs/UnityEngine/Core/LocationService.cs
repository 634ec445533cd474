// Stand-in for UnityEngine.LocationService: the device's location service (the player has no location device, so the
// user has not enabled it and it stays stopped).
namespace UnityEngine
{
    public class LocationService
    {
        public bool isEnabledByUser => false;
        public LocationServiceStatus status { get; private set; } = LocationServiceStatus.Stopped;
        public LocationInfo lastData => default(LocationInfo);

        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters) => status = LocationServiceStatus.Failed;
        public void Start() => status = LocationServiceStatus.Failed;
        public void Stop() => status = LocationServiceStatus.Stopped;
    }
}
