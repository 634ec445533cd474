/*
 * Stores one mesh vertex as eight floats: position at indices 0 to 2, normal at 3 to 5 and UV at 6
 * and 7. The properties and setter methods all write into that one array. Color and instanceId are
 * separate fields outside it, so Copy, WriteData and GetData leave them out.
 */
using System;
using System.IO;

namespace WelmeTor.Format.Resources.Geometry
{
    public class Vertex : Formatter.ISerializable
    {
        private float[] _rawVertexFloats = new float[8];

        public Vector4 Color;
        public int instanceId;

        public Vector3 Position
        {
            // Each get builds a new Vector3, so changing the returned value does not alter the
            // vertex; assign the property or call SetPosition instead.
            get => new Vector3(_rawVertexFloats[0], _rawVertexFloats[1], _rawVertexFloats[2]);
            set
            {
                _rawVertexFloats[0] = value.X;
                _rawVertexFloats[1] = value.Y;
                _rawVertexFloats[2] = value.Z;
            }
        }

        public void SetPosition(float x, float y, float z)
        {
            _rawVertexFloats[0] = x;
            _rawVertexFloats[1] = y;
            _rawVertexFloats[2] = z;
        }

        public Vector3 Normal
        {
            get => new Vector3(_rawVertexFloats[3], _rawVertexFloats[4], _rawVertexFloats[5]);
            set
            {
                _rawVertexFloats[3] = value.X;
                _rawVertexFloats[4] = value.Y;
                _rawVertexFloats[5] = value.Z;
            }
        }

        public void SetNormal(float x, float y, float z)
        {
            _rawVertexFloats[3] = x;
            _rawVertexFloats[4] = y;
            _rawVertexFloats[5] = z;
        }

        public Vector2 UV
        {
            get => new Vector2(_rawVertexFloats[6], _rawVertexFloats[7]);
            set
            {
                _rawVertexFloats[6] = value.X;
                _rawVertexFloats[7] = value.Y;
            }
        }

        public void SetUV(float x, float y)
        {
            _rawVertexFloats[6] = x;
            _rawVertexFloats[7] = y;
        }
        
        /// <summary>
        /// Shifts the position in place by the given offsets. For example, (1, 2, 3) with an offset
        /// of (0, 0, 0.01) becomes (1, 2, 3.01).
        /// </summary>
        public void ResolveZFighting(float offsetX, float offsetY, float offsetZ)
        {
            _rawVertexFloats[0] += offsetX;
            _rawVertexFloats[1] += offsetY;
            _rawVertexFloats[2] += offsetZ;
        }

        public Vertex Copy()
        {
            // Only the eight packed floats are copied, into the new vertex's own array; Color and
            // instanceId keep their defaults.
            var newVertex = new Vertex();

            Array.Copy(_rawVertexFloats, newVertex._rawVertexFloats, _rawVertexFloats.Length);

            return newVertex;
        }

        #region Serialization

        /// <summary>
        /// Writes 8 floats, 32 bytes, in index order; isPipe is not used.
        /// </summary>
        public void WriteData(BinaryWriter writer, bool isPipe = false)
        {
            for (var i = 0; i < _rawVertexFloats.Length; i++)
                writer.Write(_rawVertexFloats[i]);
        }

        public void GetData(BinaryReader reader, bool isPipe = false)
        {
            // A null array is replaced with a new 8-float one before reading, so the read length
            // matches what WriteData writes.
            if (_rawVertexFloats == null)
                _rawVertexFloats = new float[8];

            for (var i = 0; i < _rawVertexFloats.Length; i++)
                _rawVertexFloats[i] = reader.ReadSingle();
        }

        #endregion
    }
}
