/*
 * Provides a 4×4 float matrix for placements and a container that pairs named, versioned material
 * data with a JSON payload. The matrix keeps translation in column 3 ([0,3], [1,3], [2,3]) and
 * treats vectors as columns. Compose(pos, quat, scale) therefore writes scaled rotation axes into
 * columns 0–2, and Decompose reads them back from there. Products, inverse and point transforms
 * all go through the indexer to the private float[4,4]. Identity, the operators, Inverse and the
 * axis-based Compose return new instances, while Compose(pos, quat, scale) overwrites the
 * receiver.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.IMF
{
    public class MaterialDataContainer
    {
        public string     Name;
        public string     Version;
        public SourceType Type;
        public JObject    Data;
    }

    public class Matrix4
    {
        /// <summary>
        /// Builds a new matrix on every access, so callers may change the result (the mirror in
        /// Compose does) without affecting anyone else.
        /// </summary>
        public static Matrix4 Identity => new Matrix4
        {
            [0, 0] = 1f,
            [1, 1] = 1f,
            [2, 2] = 1f,
            [3, 3] = 1f,
        };

        public float this[int x, int y]
        {
            get => _matrix[x, y];
            set => _matrix[x, y] = value;
        }

        /// <summary>
        /// Element-by-element copy into a new instance; later changes to either matrix do not reach
        /// the other.
        /// </summary>
        public Matrix4 Copy()
        {
            var m = new Matrix4();
            for (var i = 0; i < 4; i++)
            {
                for (var j = 0; j < 4; j++)
                {
                    m[i, j] = this[i, j];
                }
            }
            return m;
        }

        /// <summary>
        /// Fills this matrix from a [row, column] array and reports success. Only Length is
        /// checked, so a 2×8 array passes the check, writes rows 0 and 1, then throws at [2,0].
        /// That exception is logged and false is returned with those rows already overwritten. A
        /// null argument throws at Length, before the try block.
        /// </summary>
        public bool Set(float[,] floatArray)
        {
            if (floatArray.Length != 16)
            {
                return false;
            }
            try
            {
                for (var i = 0; i < 4; i++)
                {
                    for (var j = 0; j < 4; j++)
                    {
                        this[i, j] = floatArray[i, j];
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning($"[Matrix4][Set] Error: {e}");
                return false;
            }
            return true;
        }

        public float Determinant()
        {
            // Full 4×4 determinant by cofactor expansion along the bottom row. For an affine
            // matrix (bottom row 0,0,0,1) only the m33 term is left, which equals the determinant
            // of the upper 3×3.
            float m00 = this[0, 0], m01 = this[0, 1], m02 = this[0, 2], m03 = this[0, 3];
            float m10 = this[1, 0], m11 = this[1, 1], m12 = this[1, 2], m13 = this[1, 3];
            float m20 = this[2, 0], m21 = this[2, 1], m22 = this[2, 2], m23 = this[2, 3];
            float m30 = this[3, 0], m31 = this[3, 1], m32 = this[3, 2], m33 = this[3, 3];

            return m30 * (m03 * m12 * m21 - m02 * m13 * m21 - m03 * m11 * m22 + m01 * m13 * m22 + m02 * m11 * m23 - m01 * m12 * m23) +
                   m31 * (m00 * m12 * m23 - m00 * m13 * m22 + m03 * m10 * m22 - m02 * m10 * m23 + m02 * m13 * m20 - m03 * m12 * m20) +
                   m32 * (m00 * m13 * m21 - m00 * m11 * m23 - m03 * m10 * m21 + m01 * m10 * m23 + m03 * m11 * m20 - m01 * m13 * m20) +
                   m33 * (-m02 * m11 * m20 - m00 * m12 * m21 + m00 * m11 * m22 + m02 * m10 * m21 - m01 * m10 * m22 + m01 * m12 * m20);
        }

        /// <summary>
        /// Builds a TRS matrix in place. Column c of the quaternion's rotation matrix is multiplied
        /// by the matching scale component, translation goes to column 3 and the bottom row becomes
        /// 0,0,0,1. Example: rotation (0,0,0,1), scale (2,3,4) and position (5,6,7) give diagonal
        /// 2,3,4,1 with column 3 = (5,6,7,1). Returns this so calls can chain.
        /// </summary>
        public Matrix4 Compose(Vec3 pos, Quaternion quat, Vec3 scale)
        {
            var x = quat.X;
            var y = quat.Y;
            var z = quat.Z;
            var w = quat.W;
            // Doubled components make each product below one of the 2·a·b terms of the
            // quaternion-to-matrix formula without extra multiplies.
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

            this[0, 0] = (1.0f - (yy + zz)) * sx;
            this[1, 0] = (xy + wz) * sx;
            this[2, 0] = (xz - wy) * sx;
            this[3, 0] = 0.0f;

            this[0, 1] = (xy - wz) * sy;
            this[1, 1] = (1.0f - (xx + zz)) * sy;
            this[2, 1] = (yz + wx) * sy;
            this[3, 1] = 0.0f;

            this[0, 2] = (xz + wy) * sz;
            this[1, 2] = (yz - wx) * sz;
            this[2, 2] = (1.0f - (xx + yy)) * sz;
            this[3, 2] = 0.0f;

            this[0, 3] = pos.X;
            this[1, 3] = pos.Y;
            this[2, 3] = pos.Z;
            this[3, 3] = 1.0f;

            return this;
        }

        /// <summary>
        /// Builds a new matrix and does not use the receiver. Its rows are the right, up and
        /// forward axes, so it maps vectors into that frame, and column 3 holds the offset
        /// projected onto each axis. Example: axes equal to world X, Y and Z with offset (1,2,3)
        /// give an identity rotation and translation (1,2,3).
        /// </summary>
        public Matrix4 Compose(Vec3 upVector, Vec3 forwardVector, Vec3 rightVector, Vec3 offset)
        {
            var rightDot = offset.Dot(rightVector);
            var upDot = offset.Dot(upVector);
            var forwardDot = offset.Dot(forwardVector);

            var matrix = new Matrix4
            {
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

                [3, 0] = 0,
                [3, 1] = 0,
                [3, 2] = 0,
                [3, 3] = 1,
            };

            // When the forward components sum to less than zero, the result is premultiplied by
            // diag(-1, 1, -1, 1). That negates rows 0 and 2 (right and forward, translation
            // entries included) and leaves rows 1 and 3 as they were; both states are logged.
            if (forwardVector.X + forwardVector.Y + forwardVector.Z < 0)
            {
                Logger.Log($"Matrix before rotation: {matrix.Serialize()}");

                var mirror = Identity;

                mirror[0, 0] = -1;
                mirror[2, 2] = -1;

                matrix = mirror * matrix;

                Logger.Log($"Matrix after rotation: {matrix.Serialize()}");
            }

            return matrix;
        }

        /// <summary>
        /// Splits the matrix into position, rotation and scale without changing it and returns
        /// this. Each scale component is the length of the matching upper-3×3 column times [3,3];
        /// for the Compose example above that gives (2,3,4).
        /// </summary>
        public Matrix4 Decompose(out Vec3 pos, out Quaternion quat, out Vec3 scale)
        {
            var matrix = Copy();
            var sx = matrix[3, 3] * new Vec3(matrix[0, 0], matrix[1, 0], matrix[2, 0]).Magnitude;
            var sy = matrix[3, 3] * new Vec3(matrix[0, 1], matrix[1, 1], matrix[2, 1]).Magnitude;
            var sz = matrix[3, 3] * new Vec3(matrix[0, 2], matrix[1, 2], matrix[2, 2]).Magnitude;
            scale = new Vec3(sx, sy, sz);

            // A negative determinant means a reflection, which is folded into the X scale; a value
            // within 1e-6 of zero is not treated as negative.
            var det = Determinant();
            if (det < 0 && Math.Abs(det) > 0.000001)
            {
                scale.X = -sx;
            }
            pos = new Vec3(this[0, 3], this[1, 3], this[2, 3]);

            // Rotation comes from column 2 as forward and column 1 as up, read as stored with
            // their scale included.
            var forward = new Vec3(this[0, 2], this[1, 2], this[2, 2]);
            var up = new Vec3(this[0, 1], this[1, 1], this[2, 1]);
            quat = Quaternion.LookRotation(forward, up);
            return this;
        }

        /// <summary>
        /// Standard product: result[i,j] = Σk m1[i,k]·m2[k,j]. Applied to a column vector, m2 acts
        /// first and m1 second.
        /// </summary>
        public static Matrix4 operator *(Matrix4 m1, Matrix4 m2)
        {
            var mulMatrix = new Matrix4();
            for (var i = 0; i < 4; ++i)
            {
                for (var j = 0; j < 4; ++j)
                {
                    for (var k = 0; k < 4; ++k)
                    {
                        mulMatrix[i, j] += m1[i, k] * m2[k, j];
                    }
                }
            }

            return mulMatrix;
        }

        /// <summary>
        /// Scales every element, the bottom row and [3,3] included. Because the point operator
        /// divides by w, m * 2 still moves a point to the same place, whereas Decompose reports
        /// doubled scale.
        /// </summary>
        public static Matrix4 operator *(Matrix4 m1, float scale)
        {
            var mulMatrix = new Matrix4();
            for (var i = 0; i < 4; ++i)
            {
                for (var k = 0; k < 4; ++k)
                {
                    mulMatrix[i, k] += m1[i, k] * scale;
                }
            }

            return mulMatrix;
        }

        public static Matrix4 operator *(Matrix4 m1, double scale)
        {
            // Same as the float overload once scale is narrowed to float.
            var mulMatrix = new Matrix4();
            for (var i = 0; i < 4; ++i)
            {
                for (var k = 0; k < 4; ++k)
                {
                    mulMatrix[i, k] += m1[i, k] * (float)scale;
                }
            }

            return mulMatrix;
        }


        // Multiply m with v
        public static Vec3 operator *(Matrix4 m, Vec3 v)
        {
            // v is taken as a point with w = 1, so translation applies, and the result is divided
            // by the w that comes out. For an affine matrix w is 1; a w of 0 gives infinities or
            // NaN from the float division rather than an exception.
            var multResult = new float[4, 1];
            var matrixB    = new float[,] { { v.X }, { v.Y }, { v.Z }, { 1 } };
            for (var i = 0; i < 4; i++)
            {
                for (var j = 0; j < 1; j++)
                {
                    for (var k = 0; k < 4; k++)
                    {
                        multResult[i, j] += m[i, k] * matrixB[k, j];
                    }
                }
            }

            return new Vec3(multResult[0, 0] / multResult[3, 0], multResult[1, 0] / multResult[3, 0], multResult[2, 0] / multResult[3, 0]);
        }

        /// <summary>
        /// Inverts an affine matrix. Only the upper 3×3 is inverted, through its cofactors, and the
        /// translation becomes -(R⁻¹·t). The bottom row is set to 0,0,0,1, so whatever this matrix
        /// holds there is ignored.
        /// </summary>
        public Matrix4 Inverse()
        {
            // Taken from: http://www.euclideanspace.com/maths/algebra/matrix/functions/inverse/fourD/index.htm
            try
            {
                var invMatrix = new Matrix4();
                var subFactor00 = _matrix[1, 1] * _matrix[2, 2] - _matrix[2, 1] * _matrix[1, 2];
                var subFactor01 = _matrix[1, 0] * _matrix[2, 2] - _matrix[1, 2] * _matrix[2, 0];
                var subFactor02 = _matrix[1, 0] * _matrix[2, 1] - _matrix[1, 1] * _matrix[2, 0];

                // Determinant of the 3×3 part, expanded along row 0. Single.Epsilon is the
                // smallest positive float, so the null return below happens only when this value
                // is zero or subnormal; a nearly singular matrix is still inverted.
                var det = _matrix[0, 0] * subFactor00 - _matrix[0, 1] * subFactor01 + _matrix[0, 2] * subFactor02;

                // if determinant is zero (or close to zero, return null to indicate error
                if (Math.Abs(det) < Single.Epsilon)
                {
                    return null;
                }

                float oneOverDet = 1.0f / det;

                invMatrix[0, 0] = oneOverDet * subFactor00;
                invMatrix[0, 1] = oneOverDet * (_matrix[0, 2] * _matrix[2, 1] - _matrix[0, 1] * _matrix[2, 2]);
                invMatrix[0, 2] = oneOverDet * (_matrix[0, 1] * _matrix[1, 2] - _matrix[0, 2] * _matrix[1, 1]);
                // Negated dot product of this inverse row with the original translation column.
                // Example: a pure translation by (5,6,7) inverts to a translation by (-5,-6,-7).
                invMatrix[0, 3] = -1.0f * (invMatrix[0, 0] * _matrix[0, 3] + invMatrix[0, 1] * _matrix[1, 3] + invMatrix[0, 2] * _matrix[2, 3]);

                invMatrix[1, 0] = oneOverDet * -1 * subFactor01;
                invMatrix[1, 1] = oneOverDet * (_matrix[0, 0] * _matrix[2, 2] - _matrix[0, 2] * _matrix[2, 0]);
                invMatrix[1, 2] = oneOverDet * (_matrix[1, 0] * _matrix[0, 2] - _matrix[0, 0] * _matrix[1, 2]);
                invMatrix[1, 3] = -1.0f * (invMatrix[1, 0] * _matrix[0, 3] + invMatrix[1, 1] * _matrix[1, 3] + invMatrix[1, 2] * _matrix[2, 3]);

                invMatrix[2, 0] = oneOverDet * subFactor02;
                invMatrix[2, 1] = oneOverDet * (_matrix[2, 0] * _matrix[0, 1] - _matrix[0, 0] * _matrix[2, 1]);
                invMatrix[2, 2] = oneOverDet * (_matrix[0, 0] * _matrix[1, 1] - _matrix[1, 0] * _matrix[0, 1]);
                invMatrix[2, 3] = -1.0f * (invMatrix[2, 0] * _matrix[0, 3] + invMatrix[2, 1] * _matrix[1, 3] + invMatrix[2, 2] * _matrix[2, 3]);

                invMatrix[3, 0] = 0;
                invMatrix[3, 1] = 0;
                invMatrix[3, 2] = 0;
                invMatrix[3, 3] = 1;

                return invMatrix;
            }
            catch
            {
                // Any exception also yields null, so callers check for null in both the singular
                // and the failing case.
                return null;
            }
        }

        public string Serialize()
        {
            // Json.NET writes a float[4,4] as four nested arrays of four numbers, one per first
            // index (row).
            return Newtonsoft.Json.JsonConvert.SerializeObject(_matrix);
        }

        /// <summary>
        /// Indexed [row, column] and all zeros on construction, so new Matrix4() is the zero
        /// matrix, not identity.
        /// </summary>
        private readonly float[,] _matrix = new float[4, 4];
    }
}
