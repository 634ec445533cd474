/*
 * Position, rotation and scale record. With OptIn, only these three fields go to JSON, and the
 * record converts to and from Matrix4 through Compose and Decompose.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Formatting = Newtonsoft.Json.Formatting;

namespace WelmeTor.Common.IMF
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Transform
    {
        [JsonProperty]
        public Vec3 Position;
        [JsonProperty]
        public Quaternion Rotation;
        [JsonProperty]
        public Vec3 Scale;

        public Transform()
        {
            Position = Vec3.Zero;
            Scale = Vec3.One;
            Rotation = Quaternion.Identity;
        }

        public Transform(Vec3 position, Vec3 scale, Quaternion rotation)
        {
            Position = position;
            Scale    = scale;
            Rotation = rotation;
        }

        public Transform(Matrix4 matrix)
        {
            // The out parameters write straight into the three fields; the matrix itself is only
            // read.
            matrix.Decompose(out Position, out Rotation, out Scale);
        }

        public static Transform Identity => new Transform();

        public Matrix4 GetMatrix()
        {
            return new Matrix4().Compose(Position, Rotation, Scale);
        }
    }
}
