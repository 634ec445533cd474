// Stand-in for UnityEngine.Gyroscope: the device's gyroscope (the player has none: it stays at rest).
namespace UnityEngine
{
    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Vector3 rotationRate => Vector3.zero;
        public Quaternion attitude => Quaternion.identity;
    }
}
