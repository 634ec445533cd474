using UnityEngine;

namespace BrisaFen.Nature
{
    /// <summary>
    /// The scene's wind for the nature shaders. Instance is the enabled one; SetFloatingOrigin keeps the wind's
    /// world offset in step with a moved world origin.
    /// </summary>
    public class GlobalWind : MonoBehaviour
    {
        public static GlobalWind Instance { get; private set; }

        public Vector2 FloatingOrigin { get; private set; }

        public void SetFloatingOrigin(double x, double z)
        {
            FloatingOrigin = new Vector2((float)x, (float)z);
        }

        void OnEnable()
        {
            Instance = this;
        }

        void OnDisable()
        {
            if (Instance == this) Instance = null;
        }
    }
}
