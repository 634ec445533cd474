using UnityEngine;

namespace BrisaFen.Nature
{
    /// <summary>
    /// What the nature runtime shares with its shaders; the floating origin is the world offset they add back.
    /// </summary>
    public class RuntimeResources
    {
        public Vector2 FloatingOrigin { get; private set; }

        public void SetFloatingOrigin(double x, double z)
        {
            FloatingOrigin = new Vector2((float)x, (float)z);
        }
    }
}
