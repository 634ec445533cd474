// Stand-in for UnityEngine.LocationInfo: a location reading.
namespace UnityEngine
{
    public struct LocationInfo
    {
        public float latitude { get; set; }
        public float longitude { get; set; }
        public float altitude { get; set; }
        public float horizontalAccuracy { get; set; }
        public double timestamp { get; set; }
    }
}
