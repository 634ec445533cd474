/*
 * A 4x4 float matrix stored row-major, used as the transform of a mesh instance. It multiplies
 * with other matrices, with points and with directions. It also splits out position, axis
 * directions and scale, treating the last column as translation and the upper-left 3x3 as rotation
 * and scale. Equality compares all 16 elements exactly.
 */
namespace WelmeTor.FileStream
{
    public class Transform
    {
        public float[,] matrix4x4 = new float[4, 4];
        public float this[int x, int y]
        {
            get { return matrix4x4[x, y]; }
            set { matrix4x4[x, y] = value; }
        }

        /// <summary>
        /// Flat index in row-major order: index 6 gives row 6/4 = 1 and column 6%4 = 2. The ==
        /// operator walks the elements in this order.
        /// </summary>
        public float this[int x]
        {
            get 
            {
                int row = x / 4;
                int col = x % 4;
                return matrix4x4[row, col];
            }

            set
            {
                int row = x / 4;
                int col = x % 4;
                matrix4x4[row, col] = value;
            }
        }

        /// <summary>
        /// With x and y both 1, the chained assignment sets [0,0], [1,1], [2,2] and [3,3] to 1,
        /// which gives an identity matrix. A read from a stream overwrites all 16 values.
        /// </summary>
        public Transform()
        {
            int x = 1;
            int y = 1;

            this[0, 0] = this[1, x] = this[x + 1, y + 1] = this[3, 3] = 1;
        }
        public static Transform identity
        {
            get { return new Transform(); }
        }

        /// <summary>
        /// Perfoms Multiplication matrix (t1 x t2)
        /// </summary>
        public static Transform operator *(Transform t1, Transform t2)
        {
            // Row-by-column product. For column vectors, (t1 * t2) * v applies t2 first and then
            // t1.
            Transform t3 = new Transform();

            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                {
                    float sum = 0;
                    for (int i = 0; i < 4; i++)
                        sum += t1[row, i] * t2[i, col];
                    t3[row, col] = sum;
                }
            return t3;
        }
        /// <summary>
        /// Uses only the upper-left 3x3, so translation is ignored, unlike the Vector3 operator
        /// below.
        /// </summary>
        public static Vector3 RotateNormal(Transform t1, Vector3 v2)
        {
            return new Vector3
            {
                x = t1[0, 0] * v2.x + t1[0, 1] * v2.y + t1[0, 2] * v2.z,
                y = t1[1, 0] * v2.x + t1[1, 1] * v2.y + t1[1, 2] * v2.z,
                z = t1[2, 0] * v2.x + t1[2, 1] * v2.y + t1[2, 2] * v2.z
            };
        }

        public static Vector4 operator *(Transform t1, Vector4 v2)
        {
            return new Vector4
            {
                x = t1[0, 0] * v2.x + t1[0, 1] * v2.y + t1[0, 2] * v2.z + t1[0, 3] * v2.w,
                y = t1[1, 0] * v2.x + t1[1, 1] * v2.y + t1[1, 2] * v2.z + t1[1, 3] * v2.w,
                z = t1[2, 0] * v2.x + t1[2, 1] * v2.y + t1[2, 2] * v2.z + t1[2, 3] * v2.w,
                w = t1[3, 0] * v2.x + t1[3, 1] * v2.y + t1[3, 2] * v2.z + t1[3, 3] * v2.w
            };
        }

        /// <summary>
        /// Treats v2 as a point with w = 1 and adds the translation column. Row 3 is not applied,
        /// so there is no perspective divide.
        /// </summary>
        public static Vector3 operator *(Transform t1, Vector3 v2)
        {
            return new Vector3
            {
                x = t1[0, 0] * v2.x + t1[0, 1] * v2.y + t1[0, 2] * v2.z + t1[0, 3],
                y = t1[1, 0] * v2.x + t1[1, 1] * v2.y + t1[1, 2] * v2.z + t1[1, 3],
                z = t1[2, 0] * v2.x + t1[2, 1] * v2.y + t1[2, 2] * v2.z + t1[2, 3]
            };
        }


        /// <summary>
        /// The triple product of the first three rows is the determinant of the upper-left 3x3. A
        /// negative value means the matrix mirrors; for example, a scale of (-1, 1, 1) gives -1.
        /// </summary>
        public bool DoesMatrixNeedNormalFlip()
        {
            var c0 = new Vector3(this[0, 0], this[0, 1], this[0, 2]);
            var c1 = new Vector3(this[1, 0], this[1, 1], this[1, 2]);
            var c2 = new Vector3(this[2, 0], this[2, 1], this[2, 2]);

            return Vector3.Dot(Vector3.Cross(c0, c1), c2) < 0;
        }

        public void ExtractPosition(out Vector3 position)
        {
            position = new Vector3(this[0, 3], this[1, 3], this[2, 3]);
        }

        /// <summary>
        /// Forward is the third column and up is the second, neither normalized, so any scale stays
        /// in their lengths.
        /// </summary>
        public void ExtractLookRotation(out Vector3 forward, out Vector3 upwards)
        {
            forward = new Vector3(this[0, 2], this[1, 2], this[2, 2]);
            upwards = new Vector3(this[0, 1], this[1, 1], this[2, 1]);
        }

        /// <summary>
        /// Each scale is the length of a full column, row 3 included, and the mirror sign goes on x
        /// only. So diag(-2, 3, 4) yields (-2, 3, 4), and diag(2, 3, 4) yields (2, 3, 4).
        /// </summary>
        public void ExtractScale(out Vector3 scale)
        {
            float scale0 = new Vector4(this[0, 0], this[1, 0], this[2, 0], this[3, 0]).magnitude * (this.DoesMatrixNeedNormalFlip() ? -1 : 1);
            float scale1 = new Vector4(this[0, 1], this[1, 1], this[2, 1], this[3, 1]).magnitude;
            float scale2 = new Vector4(this[0, 2], this[1, 2], this[2, 2], this[3, 2]).magnitude;
            scale = new Vector3(scale0, scale1, scale2);
        }

        // The extracted parts as values, as the live link's builders read them.
        public Vector3 GetPosition() { ExtractPosition(out var position); return position; }
        public Vector3 GetForward() { ExtractLookRotation(out var forward, out _); return forward; }
        public Vector3 GetUpwards() { ExtractLookRotation(out _, out var upwards); return upwards; }
        public Vector3 GetScale() { ExtractScale(out var scale); return scale; }

        public static bool operator ==(Transform lhs, Transform rhs)
        {
            for (var i = 0; i < 16; i++)
                if (lhs[i] != rhs[i])
                    return false;
            return true;
        }

        public static bool operator !=(Transform lhs, Transform rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is Transform t))
                return false;

            return this == t;
        }

        public override int GetHashCode()
        {
            return matrix4x4.GetHashCode();
        }
    }
}
