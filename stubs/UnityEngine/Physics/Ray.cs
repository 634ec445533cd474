// Stand-in for UnityEngine.Ray: an origin and a normalized direction.
namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin { get; set; }
        private Vector3 m_Direction;
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + m_Direction * distance;
    }
}
