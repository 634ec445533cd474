// Stand-in for Expanse's ProceduralCloudVolume: the cloud layer's coverage, wind and reprojection.
using UnityEngine;

namespace Expanse
{
    public class ProceduralCloudVolume : MonoBehaviour
    {
        public Vector2 m_baseVelocity;
        public float m_coverageIntensity;
        public Vector2 m_coverageVelocity;
        public int m_reprojectionFrames;
        public float m_shadowPersistence;

        /// <summary>Takes over a cloud preset's coverage and wind.</summary>
        public void FromUniversal(UniversalCloudLayer layer, bool includeLighting)
        {
            m_coverageIntensity = layer.coverageIntensity;
            m_baseVelocity = layer.baseVelocity;
            m_coverageVelocity = layer.coverageVelocity;
        }
    }
}
