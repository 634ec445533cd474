// Stand-in for UnityEngine.Rendering.SphericalHarmonicsL2: the 27 coefficients (3 colour channels x 9) of a light probe.
namespace UnityEngine.Rendering
{
    public struct SphericalHarmonicsL2
    {
        /// <summary>
        /// Copies share this array once it exists, unlike Unity's independent value copies.
        /// </summary>
        private float[] m_Coefficients;

        public float this[int rgb, int coefficient]
        {
            get => m_Coefficients == null ? 0f : m_Coefficients[rgb * 9 + coefficient];
            set { if (m_Coefficients == null) m_Coefficients = new float[27]; m_Coefficients[rgb * 9 + coefficient] = value; }
        }
    }
}
