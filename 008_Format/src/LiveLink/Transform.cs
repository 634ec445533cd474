/*
 * Wraps a 4x4 float matrix indexed [row, column] and reads position, forward, up and signed scale
 * out of its columns. Equality compares all 16 cells rather than references, and == and Equals
 * share that rule.
 */
using System;
using WelmeTor.Format.Resources.Geometry;

namespace WelmeTor.LiveLink
{
    public class Transform
    {
        public static Transform Identity => new Transform {[0, 0] = 1, [1, 1] = 1, [2, 2] = 1, [3, 3] = 1};

        /// <summary>
        /// readonly fixes only the array reference; its cells stay writable through the indexer or
        /// directly.
        /// </summary>
        public readonly float[,] Matrix = new float[4, 4];

        public float this[int x, int y]
        {
            get => Matrix[x, y];
            set => Matrix[x, y] = value;
        }

        public bool DoesMatrixNeedNormalFlip()
        {
            var cross1 = new Vector3(Matrix[0, 0], Matrix[0, 1], Matrix[0, 2]);
            var cross2 = new Vector3(Matrix[1, 0], Matrix[1, 1], Matrix[1, 2]);

            // The triple product of the rows is the determinant of the 3x3 block. A negative value
            // means the matrix mirrors, which GetScale shows as a negative X.
            return Vector3.Dot(Vector3.Cross(cross1, cross2),
                new Vector3(Matrix[2, 0], Matrix[2, 1], Matrix[2, 2])) < 0;
        }

        public Vector3 GetPosition()
        {
            return new Vector3(Matrix[0, 3], Matrix[1, 3], Matrix[2, 3]);
        }

        public Vector3 GetScale()
        {
            var column0 = new Vector4(Matrix[0, 0], Matrix[1, 0], Matrix[2, 0], Matrix[3, 0]);
            var column1 = new Vector4(Matrix[0, 1], Matrix[1, 1], Matrix[2, 1], Matrix[3, 1]);
            var column2 = new Vector4(Matrix[0, 2], Matrix[1, 2], Matrix[2, 2], Matrix[3, 2]);

            // Column lengths, row 3 included, give the scale, and the mirror sign goes on X only.
            return new Vector3(column0.Magnitude * (DoesMatrixNeedNormalFlip() ? -1 : 1), column1.Magnitude,
                column2.Magnitude);
        }

        /// <summary>
        /// Column 2 is returned unnormalized, so it includes scale.
        /// </summary>
        public Vector3 GetForward()
        {
            return new Vector3(Matrix[0, 2], Matrix[1, 2], Matrix[2, 2]);
        }

        public Vector3 GetUpwards()
        {
            return new Vector3(Matrix[0, 1], Matrix[1, 1], Matrix[2, 1]);
        }

        public static bool operator ==(Transform lhs, Transform rhs)
        {
            var lhsNull = ReferenceEquals(lhs, null);
            var rhsNull = ReferenceEquals(rhs, null);
            // One null and one not is unequal, and both null is equal; cells are compared only
            // when both are present.
            if (lhsNull && !rhsNull || !lhsNull && rhsNull)
                return false;
            if (lhsNull)
                return true;
            
            for (var i = 0; i < 4; i++)
            for (var j = 0; j < 4; j++)
            {
                // float.Epsilon is the smallest positive float, so this is in effect an exact
                // comparison. A NaN difference never exceeds it, so NaN cells do not make the
                // transforms unequal.
                if (Math.Abs(lhs[i, j] - rhs[i, j]) > float.Epsilon)
                    return false;
            }

            return true;
        }

        public static bool operator !=(Transform lhs, Transform rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact same runtime type, so a derived instance never equals a base one.
            if (obj.GetType() != GetType())
                return false;

            var transform = (Transform) obj;

            for (var i = 0; i < 4; i++)
            for (var j = 0; j < 4; j++)
            {
                if (Math.Abs(this[i, j] - transform[i, j]) > float.Epsilon)
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return Matrix != null ? Matrix.GetHashCode() : 0;
        }
    }
}
