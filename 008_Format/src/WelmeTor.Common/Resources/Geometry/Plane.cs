/*
 * Presents a clipping plane as a normal and a point, kept in the inherited Direction and Location
 * float arrays. Both properties are left out of JSON, so only the arrays are serialized.
 */
using Newtonsoft.Json;
using WelmeTor.Common.Hub;
using WelmeTor.Format.Extensions;

namespace WelmeTor.Format.Resources.Geometry
{
    [JsonObject(MemberSerialization.OptOut)]
    public class Plane : ClippingPlane
    {
        [JsonIgnore]
        public new Vector3 Normal
        {
            // Returns null unless the array holds exactly three entries; setting null stores an
            // empty array.
            get => Direction == null || Direction.Length != 3
                ? null
                : new Vector3(Direction[0], Direction[1], Direction[2]);
            set => Direction = value == null
                ? new float[0]
                : new[] { value.X, value.Y, value.Z };
        }

        [JsonIgnore]
        public new Vector3 PointOnPlane
        {
            get => Location == null || Location.Length != 3
                ? null
                : new Vector3(Location[0], Location[1], Location[2]);
            set => Location = value == null
                ? new float[0]
                : new[] { value.X, value.Y, value.Z };
        }

        /// <summary>
        /// Gives the plane's signed distance from the origin along the normal: dot(normal, point)
        /// divided by the normal's length. For example, normal (0,0,2) and point (0,0,5) give 10 /
        /// 2 = 5.
        /// </summary>
        public float Distance()
        {
            var dist = Vector3.Dot(Normal, PointOnPlane);
            var normUnit = new Vector3(Normal.X / Normal.Magnitude,
                                Normal.Y / Normal.Magnitude,
                                Normal.Z / Normal.Magnitude);
            return dist / Normal.Magnitude;
        }

        public Plane() { }

        public Plane(Vector3 normal, Vector3 pointOnPlane)
        {
            Direction = new[] { normal.X, normal.Y, normal.Z };
            Location = new[] { pointOnPlane.X, pointOnPlane.Y, pointOnPlane.Z };
        }
    }
}
