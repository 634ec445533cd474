// Stand-in for Expanse's AtmosphereLayer: a fog layer of the sky.
using UnityEngine;

namespace Expanse
{
    public class AtmosphereLayer : MonoBehaviour
    {
        public float m_density;
    }
}
