using System.Collections.Generic;

namespace WelmeTor.UGC
{
    // An object from the object library placed in the model, repeated on a grid.
    public class PlacedPrefab
    {
        public string Prefab;
        public float x, y, z;
        public float rotY;
        public float scale;
        public int repeatX, repeatY;
        public Dictionary<string, object> props = new Dictionary<string, object>();
    }
}
