using WelmeTor.Format.Resources.Geometry;

namespace WelmeTor.Integration.Navisworks
{
    /// <summary>
    /// Key of a vertex in a mesh's vertex map: two vertices with the same position, normal and UV are one vertex.
    /// </summary>
    public struct VertKey : System.IEquatable<VertKey>
    {
        private readonly float px, py, pz, nx, ny, nz, u, v;

        public VertKey(Vertex vertex)
        {
            px = vertex.Position.X; py = vertex.Position.Y; pz = vertex.Position.Z;
            nx = vertex.Normal.X; ny = vertex.Normal.Y; nz = vertex.Normal.Z;
            u = vertex.UV.X; v = vertex.UV.Y;
        }

        public bool Equals(VertKey o)
        {
            return px == o.px && py == o.py && pz == o.pz && nx == o.nx && ny == o.ny && nz == o.nz && u == o.u && v == o.v;
        }

        public override bool Equals(object obj)
        {
            return obj is VertKey && Equals((VertKey)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int h = px.GetHashCode();
                h = h * 31 + py.GetHashCode();
                h = h * 31 + pz.GetHashCode();
                h = h * 31 + nx.GetHashCode();
                h = h * 31 + ny.GetHashCode();
                h = h * 31 + nz.GetHashCode();
                h = h * 31 + u.GetHashCode();
                return h * 31 + v.GetHashCode();
            }
        }
    }
}
