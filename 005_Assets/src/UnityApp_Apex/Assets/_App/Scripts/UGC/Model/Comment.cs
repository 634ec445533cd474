using System.Collections.Generic;

namespace WelmeTor.UGC
{
    // A comment pinned in the model: its text, screenshot, the element and the point (x, y, z) with its normal, and
    // where the camera stood (sx, sy, sz).
    public class Comment
    {
        public string Text;
        public string Screenshot;
        public int? ElementId;
        public float? x, y, z;
        public float? nx, ny, nz;
        public float sx, sy, sz;
        public Dictionary<string, object> props = new Dictionary<string, object>();
    }
}
