using System.Collections.Generic;

namespace WelmeTor.UGC
{
    // A measured distance between two points of the model.
    public class Measurement
    {
        public float x1, y1, z1;
        public float x2, y2, z2;
        public Dictionary<string, object> props = new Dictionary<string, object>();
    }
}
