using System.Collections.Generic;

namespace WelmeTor.UGC
{
    // Freehand strokes drawn in the model: each list holds a stroke's points as x, y, z triples.
    public class AnnotationFreehand
    {
        public List<List<float>> CoordLists = new List<List<float>>();
        public Dictionary<string, object> props = new Dictionary<string, object>();
    }
}
