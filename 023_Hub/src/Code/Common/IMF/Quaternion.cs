/*
 * Represents a rotation as a four-float quaternion that Json.NET serializes through its X, Y, Z
 * and W fields only. A quaternion can be built directly from components, from the upper-left 3x3
 * of a Matrix4, or from forward and up directions through LookRotation, which builds its own 3x3
 * basis and converts it with the same trace-based branching. Normalized rescales by Magnitude, and
 * equality, hashing and formatting all work component by component.
 */
using Newtonsoft.Json;
using System;

namespace WelmeTor.Common.IMF
{
    [JsonObject(MemberSerialization.OptIn)]
    public struct Quaternion
    {

        /// <summary>
        /// W = 1 with a zero vector part is the rotation that leaves every vector unchanged.
        /// </summary>
        public static Quaternion Identity = new Quaternion(0, 0, 0, 1);

        [JsonProperty] public float X;
        [JsonProperty] public float Y;
        [JsonProperty] public float Z;
        [JsonProperty] public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>
        /// Only the upper-left 3x3 entries are read, so any other part of the matrix is ignored.
        /// For the identity matrix the first branch gives sum 3, rootDouble 2 and
        /// oneOverRootDoubleTimesTwo 0.25, so W is 1 and X, Y, Z are 0.
        /// </summary>
        public Quaternion(Matrix4 matrix)
        {
            float m00 = matrix[0, 0];
            float m01 = matrix[0, 1];
            float m02 = matrix[0, 2];

            float m10 = matrix[1, 0];
            float m11 = matrix[1, 1];
            float m12 = matrix[1, 2];

            float m20 = matrix[2, 0];
            float m21 = matrix[2, 1];
            float m22 = matrix[2, 2];


            float sum = m00 + m11 + m22;

            // A positive trace means W is large enough to divide by. Otherwise the branch for the
            // largest diagonal entry is taken, which keeps the square-root argument well above
            // zero and the divisions well conditioned.
            if (sum > 0)
            {
                float rootDouble = (float)Math.Sqrt(sum + 1);

                float oneOverRootDoubleTimesTwo = (float)(1.0 / (2.0 * rootDouble));

                // rootDouble equals 2W here, so taking this reciprocal recovers W itself.
                W = 1 / (4 * oneOverRootDoubleTimesTwo);
                X = (m21 - m12) * oneOverRootDoubleTimesTwo;
                Y = (m02 - m20) * oneOverRootDoubleTimesTwo;
                Z = (m10 - m01) * oneOverRootDoubleTimesTwo;
            }
            else if ((m00 > m11) && (m00 > m22))
            {
                float rootDouble = (float)(2.0 * Math.Sqrt(1.0 + m00 - m11 - m22));

                W = (m21 - m12) / rootDouble;
                X = 0.25f * rootDouble;
                Y = (m01 + m10) / rootDouble;
                Z = (m02 + m20) / rootDouble;
            }
            else if (m11 > m22)
            {
                float rootDouble = (float)(2.0 * Math.Sqrt(1.0 + m11 - m00 - m22));

                W = (m02 - m20) / rootDouble;
                X = (m01 + m10) / rootDouble;
                Y = 0.25f * rootDouble;
                Z = (m12 + m21) / rootDouble;
            }
            else
            {
                float rootDouble = (float)(2.0 * Math.Sqrt(1.0 + m22 - m00 - m11));

                W = (m10 - m01) / rootDouble;
                X = (m02 + m20) / rootDouble;
                Y = (m12 + m21) / rootDouble;
                Z = 0.25f * rootDouble;
            }
        }

        public float Magnitude
        {
            get
            {
                // The Euclidean length of all four components, which is 1 for any unit quaternion
                // such as Identity.
                return (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
            }
        }

        public Quaternion Normalized
        {
            get
            {
                // A zero quaternion has magnitude 0, so every component becomes NaN from 0/0.
                float factor = Magnitude;

                return new Quaternion(
                          X / factor,
                          Y / factor,
                          Z / factor,
                          W / factor
                          );
            }
        }

        /// <summary>
        /// Builds a basis from the two directions, with n2 from up cross forward and n3 from
        /// forward cross n2, and uses them as matrix rows. With the usual cross product, forward
        /// (0,0,1) and up (0,1,0) give the identity rows, sum 4 and crt 4, and so return Identity.
        /// </summary>
        public static Quaternion LookRotation(Vec3 forward, Vec3 up)
        {
            Vec3 dir = forward.Normalized;
            up = up.Normalized;
            Vec3 n2 = Vec3.Cross(up, dir).Normalized;
            Vec3 n3 = Vec3.Cross(dir, n2).Normalized;
            float m00 = n2.X;
            float m01 = n2.Y;
            float m02 = n2.Z;
            float m10 = n3.X;
            float m11 = n3.Y;
            float m12 = n3.Z;
            float m20 = dir.X;
            float m21 = dir.Y;
            float m22 = dir.Z;
            float sum = 1f + m00 + m11 + m22;
            // This crt is used only when sum is positive; each of the other branches recomputes it
            // from its own diagonal.
            float crt = 2f * (float)Math.Sqrt(sum);
            Quaternion result = new Quaternion();
            if (sum > 0)
            {
                result.W = .25f * crt;
                // The vector part has the opposite sign from the Matrix4 constructor's formula for
                // the same entries, which gives the conjugate rotation.
                result.X = -(m21 - m12) / crt;
                result.Y = -(m02 - m20) / crt;
                result.Z = -(m10 - m01) / crt;
            }
            else if ((m00 > m11) && (m00 > m22))
            {
                crt = 2.0f * (float)Math.Sqrt(1.0f + m00 - m11 - m22);
                result.W = (m21 - m12) / crt;
                result.X = -.25f * crt;
                result.Y = -(m01 + m10) / crt;
                result.Z = -(m02 + m20) / crt;
            }
            else if (m11 > m22)
            {
                crt = 2.0f * (float)Math.Sqrt(1.0f + m11 - m00 - m22);
                result.W = (m02 - m20) / crt;
                result.X = -(m01 + m10) / crt;
                result.Y = -.25f * crt;
                result.Z = -(m12 + m21) / crt;
            }
            else
            {
                crt = 2.0f * (float)Math.Sqrt(1.0f + m22 - m00 - m11);
                result.W = (m10 - m01) / crt;
                result.X = -(m02 + m20) / crt;
                result.Y = -(m12 + m21) / crt;
                result.Z = -.25f * crt;
            }

            // Normalizing absorbs rounding so the result comes out close to unit length.
            return result.Normalized;
        }

        public static bool operator ==(Quaternion lhs, Quaternion rhs)
        {
            // Returns false in the presence of NaN values.
            return Math.Abs(lhs.X - rhs.X) < Single.Epsilon && Math.Abs(lhs.Y - rhs.Y) < Single.Epsilon && Math.Abs(lhs.Z - rhs.Z) < Single.Epsilon && Math.Abs(lhs.W - rhs.W) < Single.Epsilon;
        }

        public static bool operator !=(Quaternion lhs, Quaternion rhs)
        {
            // Returns true in the presence of NaN values.
            return !(lhs == rhs);
        }

        /// <summary>
        /// Anything that is not a boxed Quaternion, including null, is unequal; otherwise the
        /// component comparison in == decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Quaternion))
            {
                return false;
            }

            Quaternion quaternion = (Quaternion)obj;

            // Returns false in the presence of NaN values.
            return ((this == quaternion));
        }

        public override int GetHashCode()
        {
            // Because the component hashes are XORed, quaternions holding the same values in a
            // different order share a hash.
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode() ^ W.GetHashCode();
        }

        public override string ToString()
        {
            // Each component is rounded to two decimals, so this text does not hold the exact
            // value.
            return string.Format("({0:0.00}, {1:0.00}, {2:0.00}, {3:0.00})", new object[] { X, Y, Z, W });
        }
    }
}
