// Stand-in for Expanse's UniversalCloudLayer: a cloud preset (coverage and wind) that a cloud volume takes over.
using UnityEngine;

namespace Expanse
{
    public class UniversalCloudLayer : ScriptableObject
    {
        public float coverageIntensity;
        public Vector2 baseVelocity;
        public Vector2 coverageVelocity;
    }
}
