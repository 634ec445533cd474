/*
 * Describes an axis-aligned box by its minimum and maximum corners and flattens it to bytes for
 * storage. TriangleMesh.CalculateBoundingBox is one producer of these boxes.
 */
using System;
using System.Collections.Generic;

namespace WelmeTor.FileStream
{
    /// <summary>
    /// Axis-aligned bounding box
    /// </summary>
    public struct BoundingBox
    {
        public readonly Vector3 Min;
        public readonly Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        public byte[] ToByteArray()
        {
            var data = new List<byte>();
            // Writes Min X, Y, Z and then Max X, Y, Z back to back, each in BitConverter's machine
            // byte order, so any reader must use the same order.
            data.AddRange(BitConverter.GetBytes(Min.X));
            data.AddRange(BitConverter.GetBytes(Min.Y));
            data.AddRange(BitConverter.GetBytes(Min.Z));
            data.AddRange(BitConverter.GetBytes(Max.X));
            data.AddRange(BitConverter.GetBytes(Max.Y));
            data.AddRange(BitConverter.GetBytes(Max.Z));
            return data.ToArray();
        }

        public override string ToString()
        {
            return String.Format("(Min: {0}, Max: {1})", Min, Max);
        }
    }
}
