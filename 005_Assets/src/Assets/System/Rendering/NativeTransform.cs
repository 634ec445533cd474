/*
 * Stores a 4x4 matrix indexed as [row, column], with translation in column 3. It transforms
 * points, reports whether it mirrors geometry, and copies position, scale and rotation onto a
 * Unity transform.
 */
using UnityEngine;

namespace WelmeTor.UnityApp
{
    public class NativeTransform
    {
        private readonly float[,] _matrix4X4 = new float[4, 4];

        public float this[int x, int y]
        {
            get => _matrix4X4[x, y];
            set => _matrix4X4[x, y] = value;
        }

        /// <summary>
        /// Applies the upper 3x3 plus translation; the bottom row is ignored, so no projective
        /// divide happens.
        /// </summary>
        public static Vector3 operator *(NativeTransform t1, Vector3 v2)
        {
            return new Vector3(
                t1[0, 0] * v2.x + t1[0, 1] * v2.y + t1[0, 2] * v2.z + t1[0, 3],
                t1[1, 0] * v2.x + t1[1, 1] * v2.y + t1[1, 2] * v2.z + t1[1, 3],
                t1[2, 0] * v2.x + t1[2, 1] * v2.y + t1[2, 2] * v2.z + t1[2, 3]
            );
        }

        public bool DoesMatrixNeedNormalFlip()
        {
            Vector3 x = new Vector3(this[0, 0], this[0, 1], this[0, 2]);
            Vector3 y = new Vector3(this[1, 0], this[1, 1], this[1, 2]);
            Vector3 z = new Vector3(this[2, 0], this[2, 1], this[2, 2]);
            // A negative triple product means a negative 3x3 determinant, a mirroring transform
            // whose triangles need reversed winding.
            return Vector3.Dot(Vector3.Cross(x, y), z) < 0;
        }

        public void ExtractTransform(Transform transform)
        {
            transform.position = new Vector3(this[0, 3], this[1, 3], this[2, 3]);
            // Scale is each column's length, and a mirror is expressed by negating only the x
            // scale.
            transform.localScale = new Vector3(
                (new Vector4(this[0, 0], this[1, 0], this[2, 0], this[3, 0]).magnitude) *
                (DoesMatrixNeedNormalFlip() ? -1 : 1),
                new Vector4(this[0, 1], this[1, 1], this[2, 1], this[3, 1]).magnitude,
                new Vector4(this[0, 2], this[1, 2], this[2, 2], this[3, 2]).magnitude
            );

            Vector3 v1 = new Vector3(this[0, 2], this[1, 2], this[2, 2]);
            Vector3 v2 = new Vector3(this[0, 1], this[1, 1], this[2, 1]);
            // Column 2 serves as forward and column 1 as up.
            transform.rotation = Quaternion.LookRotation(v1, v2);
        }
    }
}
