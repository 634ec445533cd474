/*
 * Represents a rotation quaternion as X, Y, Z, W floats. It can be built from components, from the
 * 3x3 rotation part of a Matrix4, or from forward and up directions. Only the four fields go into
 * JSON. Equality compares components within float.Epsilon, which in practice means exact matches,
 * so q and -q count as unequal even though they describe the same rotation.
 */
using System;
using Newtonsoft.Json;

namespace WelmeTor.Format.Resources.Geometry
{
    [JsonObject(MemberSerialization.OptIn)]
    public struct Quaternion
    {
        public static Quaternion Identity = new Quaternion(0f, 0f, 0f, 1f);

        [JsonProperty]
        public float X;
        [JsonProperty]
        public float Y;
        [JsonProperty]
        public float Z;
        [JsonProperty]
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;   
        }

        /// <summary>
        /// The upper 3x3 block must be a pure rotation, which is why Matrix4 divides out the scale
        /// first. When the trace is positive the W-first formula is used; otherwise the largest
        /// diagonal entry picks the branch, keeping the square-root argument large. For the
        /// identity matrix, the trace is 3, scale is 0.5 / 2 = 0.25, W is 1 and X, Y and Z are 0.
        /// </summary>
        public Quaternion(Matrix4 matrix)
        {
            float m00 = matrix[0, 0], m01 = matrix[0, 1], m02 = matrix[0, 2];
            float m10 = matrix[1, 0], m11 = matrix[1, 1], m12 = matrix[1, 2];
            float m20 = matrix[2, 0], m21 = matrix[2, 1], m22 = matrix[2, 2];

            float trace = m00 + m11 + m22;
            float scale;

            if (trace > 0)
            {
                scale = (float)(0.5 / Math.Sqrt(trace + 1));
                W = 0.25f / scale;
                X = (m21 - m12) * scale;
                Y = (m02 - m20) * scale;
                Z = (m10 - m01) * scale;
            }
            else if ((m00 > m11) && (m00 > m22))
            {
                scale = (float)(2.0 * Math.Sqrt(1.0 + m00 - m11 - m22));
                W = (m21 - m12) / scale;
                X = 0.25f * scale;
                Y = (m01 + m10) / scale;
                Z = (m02 + m20) / scale;
            }
            else if (m11 > m22)
            {
                scale = (float)(2.0 * Math.Sqrt(1.0 + m11 - m00 - m22));
                W = (m02 - m20) / scale;
                X = (m01 + m10) / scale;
                Y = 0.25f * scale;
                Z = (m12 + m21) / scale;
            }
            else
            {
                scale = (float)(2.0 * Math.Sqrt(1.0 + m22 - m00 - m11));
                W = (m10 - m01) / scale;
                X = (m02 + m20) / scale;
                Y = (m12 + m21) / scale;
                Z = 0.25f * scale;
            }
        }

        public float Magnitude => (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);     
        /// <summary>
        /// A zero quaternion divides zero by zero here, giving NaN components.
        /// </summary>
        public Quaternion Normalized => new Quaternion(X / this.Magnitude, Y / this.Magnitude, Z / this.Magnitude, W / this.Magnitude);

        /// <summary>
        /// Builds an orthonormal basis with rows right, up and forward. Up is re-derived so that it
        /// is perpendicular to forward. In every branch X, Y and Z have the opposite sign to the
        /// matrix constructor on the same rows, which gives the conjugate of that result. Forward
        /// (0,0,1) with up (0,1,0) yields identity rows, num8 of 4 and the quaternion (0,0,0,1).
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            forward = forward.Normalized();
            up = up.Normalized();
            Vector3 right = Vector3.Cross(up, forward).Normalized();
            up = Vector3.Cross(forward, right);

            var m00 = right.X;
            var m01 = right.Y;
            var m02 = right.Z;
            var m10 = up.X;
            var m11 = up.Y;
            var m12 = up.Z;
            var m20 = forward.X;
            var m21 = forward.Y;
            var m22 = forward.Z;

            float num8 = (1f + m00 + m11 + m22);
            // When num8 is not positive, this value is not used, because each remaining branch
            // recomputes quatNum.
            float quatNum = 2f * (float)Math.Sqrt(num8);
            var quat = new Quaternion();

            if (num8 > 0f) {
                quat.W = .25f * quatNum;
                quat.X = -(m21 - m12) / quatNum;
                quat.Y = -(m02 - m20) / quatNum;
                quat.Z = -(m10 - m01) / quatNum;
            }
            else if ((m00 > m11) && (m00 > m22))
            {
                quatNum = 2.0f * (float)Math.Sqrt(1.0f + m00 - m11 - m22);
                quat.W = (m21 - m12) / quatNum;
                quat.X = -.25f * quatNum;
                quat.Y = -(m10 + m01) / quatNum;
                quat.Z = -(m02 + m20) / quatNum;
            }
            else if (m11 > m22)
            {
                quatNum = 2.0f * (float)Math.Sqrt(1.0f + m11 - m00 - m22);
                quat.W = (m02 - m20) / quatNum;
                quat.X = -(m10 + m01) / quatNum;
                quat.Y = -.25f * quatNum;
                quat.Z = -(m21 + m12) / quatNum;
            }
            else
            {
                quatNum = 2.0f * (float)Math.Sqrt(1.0f + m22 - m00 - m11);
                quat.W = (m10 - m01) / quatNum;
                quat.X = -(m02 + m20) / quatNum;
                quat.Y = -(m21 + m12) / quatNum;
                quat.Z = -.25f * quatNum;
            }
            return quat;
        }


        public static bool operator ==(Quaternion lhs, Quaternion rhs)
        {
            return Math.Abs(lhs.X - rhs.X) < float.Epsilon
                && Math.Abs(lhs.Y - rhs.Y) < float.Epsilon
                && Math.Abs(lhs.Z - rhs.Z) < float.Epsilon
                && Math.Abs(lhs.W - rhs.W) < float.Epsilon;
        }
        public static bool operator !=(Quaternion lhs, Quaternion rhs)
        {
            return !(lhs == rhs);
        }
        public override bool Equals(object obj)
        {
            return obj is Quaternion && this == (Quaternion)obj;
        }
        public override int GetHashCode()
        {
            // XOR of the component hashes, so equal components give equal hashes.
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode() ^ W.GetHashCode();
        }
        public override string ToString()
        {
            // Rounds each component to two decimals, so distinct quaternions may print the same.
            return string.Format("({0:0.00}, {1:0.00}, {2:0.00}, {3:0.00})", X, Y, Z, W);
        }
    }
}
