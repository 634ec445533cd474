// Stand-in for Unity's VisualEffect (VFX Graph): a component whose exposed properties are set by name.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value) { floats[name] = value; }

        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
    }
}
