/*
 * Represents a mutable 4x4 float matrix indexed as [row, column], with translation stored in
 * column 3 and points multiplied as column vectors on the right. Transforms are built either from
 * position, rotation quaternion and scale, or from three basis vectors and an offset. The same
 * matrix can be split back into position, signed scale and a rotation quaternion, where the
 * rotation is taken from a scale-free copy. Operators cover matrix, scalar and point products, and
 * Inverse handles affine matrices.
 */
using System;
using Newtonsoft.Json;

namespace WelmeTor.Format.Resources.Geometry
{
    public class Matrix4
    { 
        // General helper functions

        private readonly float[,] _matrix = new float[4,4];
        /// <summary>
        /// Builds a new instance on every access, so callers such as the mirror step below can edit
        /// the result without affecting later uses.
        /// </summary>
        public static Matrix4 Identity => new Matrix4 { [0, 0] = 1, [1, 1] = 1, [2, 2] = 1, [3, 3] = 1 };
        /// <summary>
        /// The first index is the row and the second the column; indices outside 0..3 throw from
        /// the underlying array.
        /// </summary>
        public float this[int x, int y]
        {
            get => _matrix[x, y];
            set => _matrix[x, y] = value;
        }
        /// <summary>
        /// Copies all 16 entries into a new instance, so the copy can be rescaled without changing
        /// this matrix.
        /// </summary>
        public Matrix4 Copy()
        {
            var copy = new Matrix4();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    copy[i, j] = this[i, j];
                }
            }
            return copy;
        }
        /// <summary>
        /// Full 4x4 determinant by cofactor expansion along the bottom row; a negative value means
        /// the transform includes a reflection.
        /// </summary>
        public float Determinant()
        {
            float m00 = this[0, 0], m01 = this[0, 1], m02 = this[0, 2], m03 = this[0, 3];
            float m10 = this[1, 0], m11 = this[1, 1], m12 = this[1, 2], m13 = this[1, 3];
            float m20 = this[2, 0], m21 = this[2, 1], m22 = this[2, 2], m23 = this[2, 3];
            float m30 = this[3, 0], m31 = this[3, 1], m32 = this[3, 2], m33 = this[3, 3];

            return (
                m30 * (m03 * m12 * m21 - m02 * m13 * m21 - m03 * m11 * m22 + m01 * m13 * m22 + m02 * m11 * m23 - m01 * m12 * m23) +
                m31 * (m00 * m12 * m23 - m00 * m13 * m22 + m03 * m10 * m22 - m02 * m10 * m23 + m02 * m13 * m20 - m03 * m12 * m20) +
                m32 * (m00 * m13 * m21 - m00 * m11 * m23 - m03 * m10 * m21 + m01 * m10 * m23 + m03 * m11 * m20 - m01 * m13 * m20) +
                m33 * (-m02 * m11 * m20 - m00 * m12 * m21 + m00 * m11 * m22 + m02 * m10 * m21 - m01 * m10 * m22 + m01 * m12 * m20)
            );
        }
        /// <summary>
        /// Overwrites this matrix with translation times rotation times scale and returns the same
        /// instance. Each rotation column is multiplied by its axis scale. For example, quaternion
        /// (0,0,0,1), scale (2,3,4) and pos (5,6,7) give diagonal 2,3,4,1 and column 3 of
        /// (5,6,7,1).
        /// </summary>
        public Matrix4 Compose(Vector3 pos, Quaternion quat, Vector3 scale)
        {
            var x = quat.X;
            var y = quat.Y;
            var z = quat.Z;
            var w = quat.W;
            var x2 = x + x;
            var y2 = y + y;
            var z2 = z + z;
            var xx = x * x2;
            var xy = x * y2;
            var xz = x * z2;
            var yy = y * y2;
            var yz = y * z2;
            var zz = z * z2;
            var wx = w * x2;
            var wy = w * y2;
            var wz = w * z2;

            var sx = scale.X;
            var sy = scale.Y;
            var sz = scale.Z;

            this[0, 0] = (1 - (yy + zz)) * sx;
            this[1, 0] = (xy + wz) * sx;
            this[2, 0] = (xz - wy) * sx;
            this[3, 0] = 0f;

            this[0, 1] = (xy - wz) * sy;
            this[1, 1] = (1 - (xx + zz)) * sy;
            this[2, 1] = (yz + wx) * sy;
            this[3, 1] = 0f;

            this[0, 2] = (xz + wy) * sz;
            this[1, 2] = (yz - wx) * sz;
            this[2, 2] = (1 - (xx + yy)) * sz;
            this[3, 2] = 0f;

            this[0, 3] = pos.X;
            this[1, 3] = pos.Y;
            this[2, 3] = pos.Z;
            this[3, 3] = 1f;

            return this;
        }
        /// <summary>
        /// Does not read or change this instance; it returns a new matrix whose rows are the right,
        /// up and forward vectors. Column 3 holds the offset projected onto each axis by dot
        /// product.
        /// </summary>
        public Matrix4 Compose(Vector3 upVector, Vector3 forwardVector, Vector3 rightVector, Vector3 offset)
        {
            var rightDot = offset.Dot(rightVector);
            var upDot = offset.Dot(upVector);
            var forwardDot = offset.Dot(forwardVector);

            var matrix = new Matrix4 {
                [0, 0] = rightVector.X,
                [0, 1] = rightVector.Y,
                [0, 2] = rightVector.Z,
                [0, 3] = rightDot,

                [1, 0] = upVector.X,
                [1, 1] = upVector.Y,
                [1, 2] = upVector.Z,
                [1, 3] = upDot,

                [2, 0] = forwardVector.X,
                [2, 1] = forwardVector.Y,
                [2, 2] = forwardVector.Z,
                [2, 3] = forwardDot,

                [3, 0] = 0f,
                [3, 1] = 0f,
                [3, 2] = 0f,
                [3, 3] = 1f
            };

            // When the forward components sum below zero, premultiplying by diag(-1,1,-1,1)
            // negates rows 0 and 2, including their translation entries. For example, forward
            // (0,0,-1) sums to -1 and is mirrored.
            if (forwardVector.X + forwardVector.Y + forwardVector.Z < 0)
            {
                var mirror = Identity;
                mirror[0, 0] = -1;
                mirror[2, 2] = -1;
                matrix = mirror * matrix;
            }

            return matrix;
        }
        /// <summary>
        /// Fills pos, quat and scale from this matrix, and returns this instance unchanged. The
        /// scale of each axis is the length of its rotation column times element [3,3]. For
        /// example, column 0 of (0,2,0) with [3,3] equal to 1 gives scale.X of 2.
        /// </summary>
        public Matrix4 Decompose(out Vector3 pos, out Quaternion quat, out Vector3 scale)
        {
            var mat4 = this.Copy();
            scale = new Vector3(
                mat4[3, 3] * new Vector3(
                    mat4[0, 0],
                    mat4[1, 0],
                    mat4[2, 0]
                ).Magnitude,
                mat4[3, 3] * new Vector3(
                    mat4[0, 1],
                    mat4[1, 1],
                    mat4[2, 1]
                ).Magnitude,
                mat4[3, 3] * new Vector3(
                    mat4[0, 2],
                    mat4[1, 2],
                    mat4[2, 2]
                ).Magnitude
            );
            // A reflection is recorded as a negative X scale only, so that the remaining columns
            // divide out to a proper rotation; near-zero determinants are ignored.
            if (Determinant() < 0 && Math.Abs(this.Determinant()) > 0.000001)
            {
                scale.X = -scale.X;
            }

            // A zero axis scale makes these reciprocals infinite, and the resulting quaternion is
            // then not meaningful.
            var invSX = 1 / scale.X;
            var invSY = 1 / scale.Y;
            var invSZ = 1 / scale.Z;

            pos = new Vector3(
                this[0, 3],
                this[1, 3],
                this[2, 3]
            );

            mat4[0, 0] = mat4[0, 0] * invSX;
            mat4[1, 0] = mat4[1, 0] * invSX;
            mat4[2, 0] = mat4[2, 0] * invSX;
            mat4[0, 1] = mat4[0, 1] * invSY;
            mat4[1, 1] = mat4[1, 1] * invSY;
            mat4[2, 1] = mat4[2, 1] * invSY;
            mat4[0, 2] = mat4[0, 2] * invSZ;
            mat4[1, 2] = mat4[1, 2] * invSZ;
            mat4[2, 2] = mat4[2, 2] * invSZ;

            // Only the upper 3x3 block is read by the constructor, after each column has been
            // divided by its scale.
            quat = new Quaternion(mat4);

            return this;
        }
        /// <summary>
        /// Uses the same column-length and reflection rule as Decompose, without touching the
        /// rotation.
        /// </summary>
        public Vector3 Scale()
        {
            var scale = new Vector3(
                this[3, 3] * new Vector3(
                    this[0, 0],
                    this[1, 0],
                    this[2, 0]
                ).Magnitude,
                this[3, 3] * new Vector3(
                    this[0, 1],
                    this[1, 1],
                    this[2, 1]
                ).Magnitude,
                this[3, 3] * new Vector3(
                    this[0, 2],
                    this[1, 2],
                    this[2, 2]
                ).Magnitude
            );
            if (Determinant() < 0 && Math.Abs(this.Determinant()) > 0.000001)
            {
                scale.X = -scale.X;
            }
            return scale;
        }
        public Vector3 Position()
        {
            return new Vector3(this[0, 3], this[1, 3], this[2, 3]);
        }
        /// <summary>
        /// Same as the rotation part of Decompose: divides the columns of a copy by Scale() and
        /// converts the result.
        /// </summary>
        public Quaternion Rotation()
        {
            var scale = this.Scale();
            var invSX = 1 / scale.X;
            var invSY = 1 / scale.Y;
            var invSZ = 1 / scale.Z;

            var mat4 = this.Copy();

            mat4[0, 0] = mat4[0, 0] * invSX;
            mat4[1, 0] = mat4[1, 0] * invSX;
            mat4[2, 0] = mat4[2, 0] * invSX;
            mat4[0, 1] = mat4[0, 1] * invSY;
            mat4[1, 1] = mat4[1, 1] * invSY;
            mat4[2, 1] = mat4[2, 1] * invSY;
            mat4[0, 2] = mat4[0, 2] * invSZ;
            mat4[1, 2] = mat4[1, 2] * invSZ;
            mat4[2, 2] = mat4[2, 2] * invSZ;
            
            return new Quaternion(mat4);
        }

        // Operators for algebraic category

        public static Matrix4 operator *(Matrix4 m1, Matrix4 m2)
        {
            // Standard row-by-column product; for a point v, (m1 * m2) * v applies m2 first.
            var matrix = new Matrix4();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        matrix[i, j] += m1[i, k] * m2[k, j];
                    }
                }
            }
            return matrix;
        }
        /// <summary>
        /// Multiplies every entry, including the bottom row and translation, by the scalar.
        /// </summary>
        public static Matrix4 operator *(Matrix4 m1, float scale)
        {
            var matrix = new Matrix4();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    matrix[i, j] += m1[i, j] * scale;
                }
            }
            return matrix;
        }
        public static Matrix4 operator *(Matrix4 m1, double scale)
        {
            var matrix = new Matrix4();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    // The double is narrowed to float before multiplying.
                    matrix[i, j] += m1[i, j] * (float) scale;
                }
            }
            return matrix;
        }
        public static Vector3 operator *(Matrix4 m, Vector3 v)
        {
            var product = new float[4, 1];
            // The point is extended with w = 1, so translation applies. The three results are
            // divided by the computed fourth component, which stays 1 for affine matrices.
            var vector = new float[4, 1]
            {
              {v.X },
              {v.Y },
              {v.Z },
              {1f }
            };

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 1; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        product[i, j] += m[i, k] * vector[k, j];
                    }
                }
            }
            return new Vector3(
                product[0, 0] / product[3, 0],
                product[1, 0] / product[3, 0],
                product[2, 0] / product[3, 0]
            );
        }


        /// <summary>
        /// Reads only the upper 3x4 block and writes the bottom row as 0,0,0,1, so the result is
        /// the inverse of an affine transform. It returns null when the 3x3 part is singular or
        /// when any exception is raised.
        /// </summary>
        public Matrix4 Inverse()
        {
            try
            {
                var invOut = new Matrix4();

                // cramers rule - for conceptual explanation, see https://en.wikipedia.org/wiki/Invertible_matrix#Cramer's_rule

                var A2323 = _matrix[1, 1] * _matrix[2, 2] - _matrix[2, 1] * _matrix[1, 2];
                var A1323 = _matrix[1, 0] * _matrix[2, 2] - _matrix[1, 2] * _matrix[2, 0];
                var A1223 = _matrix[1, 0] * _matrix[2, 1] - _matrix[1, 1] * _matrix[2, 0];
                var det = _matrix[0, 0] * A2323 - _matrix[0, 1] * A1323 + _matrix[0, 2] * A1223;

                // float.Epsilon is the smallest positive float, so only a determinant of exactly
                // zero, or one that has underflowed, is rejected here.
                if (Math.Abs(det) < float.Epsilon)
                {
                    // no solution exists - uninvertible matrix
                    return null;
                }

                var idet = 1.0f / det;

                invOut[0, 0] = idet * A2323;
                invOut[0, 1] = idet * (_matrix[0, 2] * _matrix[2, 1] - _matrix[0, 1] * _matrix[2, 2]);
                invOut[0, 2] = idet * (_matrix[0, 1] * _matrix[1, 2] - _matrix[0, 2] * _matrix[1, 1]);
                // The inverse translation is minus the inverted 3x3 block applied to the original
                // column 3; rows 1 and 2 below follow the same rule.
                invOut[0, 3] = -1f * (invOut[0, 0] * _matrix[0, 3] + invOut[0, 1] * _matrix[1, 3] + invOut[0, 2] * _matrix[2, 3]);
                invOut[1, 0] = idet * -1f * A1323;
                invOut[1, 1] = idet * (_matrix[0, 0] * _matrix[2, 2] - _matrix[0, 2] * _matrix[2, 0]);
                invOut[1, 2] = idet * (_matrix[1, 0] * _matrix[0, 2] - _matrix[0, 0] * _matrix[1, 2]);
                invOut[1, 3] = -1f * (invOut[1, 0] * _matrix[0, 3] + invOut[1, 1] * _matrix[1, 3] + invOut[1, 2] * _matrix[2, 3]);
                invOut[2, 0] = idet * A1223;
                invOut[2, 1] = idet * (_matrix[2, 0] * _matrix[0, 1] - _matrix[0, 0] * _matrix[2, 1]);
                invOut[2, 2] = idet * (_matrix[0, 0] * _matrix[1, 1] - _matrix[1, 0] * _matrix[0, 1]);
                invOut[2, 3] = -1f * (invOut[2, 0] * _matrix[0, 3] + invOut[2, 1] * _matrix[1, 3] + invOut[2, 2] * _matrix[2, 3]);
                invOut[3, 0] = 0.0f;
                invOut[3, 1] = 0.0f;
                invOut[3, 2] = 0.0f;
                invOut[3, 3] = 1.0f;

                return invOut;
            }
            catch
            {
                return null;
            }
        }

        public string Serialize()
        {
            // Writes the raw 4x4 array as JSON through Json.NET.
            return JsonConvert.SerializeObject(_matrix);
        }
    }
}
