/*
 * Holds a 4x4 float matrix, indexed [row, column], and applies it to vectors, vertices and
 * bounding boxes. Points are treated as column vectors, so translation lives in column 3. The
 * bounding and vertex operators both build on the Vector3 product, and the Extract methods read
 * position, axes and scale straight out of the matrix columns. A new instance starts as all zeros,
 * so Identity is the usual starting point. WriteData and GetData move the 16 floats row by row and
 * must keep the same order.
 */
using System.Collections.Generic;
using System.IO;

namespace WelmeTor.Format.Resources.Geometry
{
    public class Transform : Formatter.ISerializable
    {
        /// <summary>
        /// Reads and writes one cell, where x is the row and y the column, each 0 to 3; any other
        /// index throws from the array.
        /// </summary>
        public float this[int x, int y]
        {
            get => _matrix4X4[x, y];
            set => _matrix4X4[x, y] = value;
        }

        /// <summary>
        /// Only the four diagonal cells are set; the rest stay at the zero the array starts with.
        /// </summary>
        public static Transform Identity => new Transform {[0, 0] = 1, [1, 1] = 1, [2, 2] = 1, [3, 3] = 1};

        /// <summary>
        /// Multiplies two transform matrices together.
        ///
        /// Effectively takes the given transform, and applies this transform on top of it,
        /// creating a new transform that won't remove your existing transformation.
        /// </summary>
        public static Transform operator *(Transform t1, Transform t2)
        {
            // Starts as all zeros, which the += below relies on to accumulate each dot product.
            var newMatrix = new Transform();
            for (var i = 0; i < 4; i++)
            for (var j = 0; j < 4; j++)
            for (var k = 0; k < 4; k++)
                newMatrix[i, j] += t1[i, k] * t2[k, j];

            return newMatrix;
        }

        /// <summary>
        /// Uses only the upper-left 3x3 block, so translation is ignored; the result is not
        /// normalized here.
        /// </summary>
        public static Vector3 RotateNormal(Transform t1, Vector3 v2)
        {
            return new Vector3(t1[0, 0] * v2.X + t1[0, 1] * v2.Y + t1[0, 2] * v2.Z,
                                          t1[1, 0] * v2.X + t1[1, 1] * v2.Y + t1[1, 2] * v2.Z,
                                          t1[2, 0] * v2.X + t1[2, 1] * v2.Y + t1[2, 2] * v2.Z);
        }

        public static Vector4 operator *(Transform t1, Vector4 v2)
        {
            // Full homogeneous product that includes row 3; no division by W is done.
            return new Vector4(t1[0, 0] * v2.X + t1[0, 1] * v2.Y + t1[0, 2] * v2.Z + t1[0, 3] * v2.W,
                               t1[1, 0] * v2.X + t1[1, 1] * v2.Y + t1[1, 2] * v2.Z + t1[1, 3] * v2.W,
                               t1[2, 0] * v2.X + t1[2, 1] * v2.Y + t1[2, 2] * v2.Z + t1[2, 3] * v2.W,
                               t1[3, 0] * v2.X + t1[3, 1] * v2.Y + t1[3, 2] * v2.Z + t1[3, 3] * v2.W);
        }

        /// <summary>
        /// Treats the point as having W = 1, so column 3 adds translation, and row 3 is never read.
        /// Example: a translation of (5, 0, 0) maps (1, 2, 3) to (6, 2, 3).
        /// </summary>
        public static Vector3 operator *(Transform t1, Vector3 v2)
        {
            return new Vector3(t1[0, 0] * v2.X + t1[0, 1] * v2.Y + t1[0, 2] * v2.Z + t1[0, 3],
                               t1[1, 0] * v2.X + t1[1, 1] * v2.Y + t1[1, 2] * v2.Z + t1[1, 3],
                               t1[2, 0] * v2.X + t1[2, 1] * v2.Y + t1[2, 2] * v2.Z + t1[2, 3]);
        }

        public static Bounding operator *(Transform t1, Bounding b)
        {
            // All eight corners are transformed, since after a rotation any corner can become an
            // extreme.
            var verts = new List<Vector3>
            {
                t1 * new Vector3(b.MinX, b.MinY, b.MinZ),
                t1 * new Vector3(b.MinX, b.MinY, b.MaxZ),
                t1 * new Vector3(b.MaxX, b.MinY, b.MinZ),
                t1 * new Vector3(b.MaxX, b.MinY, b.MaxZ),
                t1 * new Vector3(b.MinX, b.MaxY, b.MinZ),
                t1 * new Vector3(b.MinX, b.MaxY, b.MaxZ),
                t1 * new Vector3(b.MaxX, b.MaxY, b.MinZ),
                t1 * new Vector3(b.MaxX, b.MaxY, b.MaxZ)
            };

            // Seeding from the first corner avoids needing infinities as the starting min and max.
            var newBounding = new Bounding
            {
                MinX = verts[0].X,
                MaxX = verts[0].X,
                MinY = verts[0].Y,
                MaxY = verts[0].Y,
                MinZ = verts[0].Z,
                MaxZ = verts[0].Z
            };
            // The result is axis-aligned again. A 45-degree turn of a unit cube about Z gives an X
            // extent of about 1.414, wider than the cube itself.
            foreach (var vert in verts)
            {
                if (newBounding.MinX > vert.X)
                    newBounding.MinX = vert.X;
                if (newBounding.MaxX < vert.X)
                    newBounding.MaxX = vert.X;
                if (newBounding.MinY > vert.Y)
                    newBounding.MinY = vert.Y;
                if (newBounding.MaxY < vert.Y)
                    newBounding.MaxY = vert.Y;
                if (newBounding.MinZ > vert.Z)
                    newBounding.MinZ = vert.Z;
                if (newBounding.MaxZ < vert.Z)
                    newBounding.MaxZ = vert.Z;
            }

            return newBounding;
        }

        public static Vertex operator *(Transform t1, Vertex v2)
        {
            // Position gets the full transform. The normal gets only the 3x3 part and is
            // renormalized to undo scaling, and UV passes through. Color and instanceId are not
            // set, so the result keeps their defaults.
            return new Vertex
            {
                Position = t1 * v2.Position,
                Normal = RotateNormal(t1, v2.Normal).Normalized(),
                UV = v2.UV
            };
        }

        public bool DoesMatrixNeedNormalFlip()
        {
            // The cross of rows 0 and 1, dotted with row 2, is the determinant of the 3x3 block.
            // For a diagonal of (-1, 1, 1) it is (0, 0, -1) dotted with (0, 0, 1), which is -1, so
            // a mirroring matrix returns true.
            var cross1 = new Vector3(this[0, 0], this[0, 1], this[0, 2]);
            var cross2 = new Vector3(this[1, 0], this[1, 1], this[1, 2]);

            return Vector3.Dot(Vector3.Cross(cross1, cross2), new Vector3(this[2, 0], this[2, 1], this[2, 2])) < 0;
        }

        public void ExtractPosition(out Vector3 position)
        {
            // Translation is read from column 3.
            position = new Vector3(this[0, 3], this[1, 3], this[2, 3]);
        }

        public void ExtractLookRotation(out Vector3 forward, out Vector3 upwards)
        {
            // Columns 2 and 1 are taken as the forward and up axes. They are not normalized, so
            // they carry any scale.
            forward = new Vector3(this[0, 2], this[1, 2], this[2, 2]);
            upwards = new Vector3(this[0, 1], this[1, 1], this[2, 1]);
        }

        public void ExtractScale(out Vector3 scale)
        {
            // Each axis column's length is its scale, and row 3 is included in that length.
            var column0 = new Vector4(this[0, 0], this[1, 0], this[2, 0], this[3, 0]);
            var column1 = new Vector4(this[0, 1], this[1, 1], this[2, 1], this[3, 1]);
            var column2 = new Vector4(this[0, 2], this[1, 2], this[2, 2], this[3, 2]);

            // The mirror sign is put on X only. Example: a diagonal of (2, 3, 4) gives (2, 3, 4),
            // while (-2, 3, 4) has a negative determinant and gives (-2, 3, 4).
            scale = new Vector3(column0.Magnitude * (DoesMatrixNeedNormalFlip() ? -1 : 1), column1.Magnitude,
                column2.Magnitude);
        }
	    
		#region Serialization

        /// <summary>
        /// Row-major storage behind the indexer.
        /// </summary>
        private float[,] _matrix4X4 = new float[4, 4];

        /// <summary>
        /// Writes the 16 cells row by row as 4-byte floats, 64 bytes in all; isPipe is not used.
        /// </summary>
        public void WriteData(BinaryWriter writer, bool isPipe = false)
        {
            for (var i = 0; i < 4; i++)
            for (var j = 0; j < 4; j++)
                writer.Write(_matrix4X4[i, j]);
        }

        public void GetData(BinaryReader reader, bool isPipe = false)
        {
            // Recreates the array if it is null, then fills it in the same row-by-row order that
            // WriteData uses.
            if (_matrix4X4 == null)
                _matrix4X4 = new float[4, 4];

            for (var i = 0; i < 4; i++)
            for (var j = 0; j < 4; j++)
                _matrix4X4[i, j] = reader.ReadSingle();
        }

		#endregion
    }
}
