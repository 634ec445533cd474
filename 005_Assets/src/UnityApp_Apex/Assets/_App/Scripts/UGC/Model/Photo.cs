using System.Collections.Generic;

namespace WelmeTor.UGC
{
    // A screenshot with the camera's position and rotation.
    public class Photo
    {
        public string Screenshot;
        public float x, y, z;
        public float rx, ry, rz, rw;
        public Dictionary<string, object> props = new Dictionary<string, object>();
    }
}
