/*
 * Packs a position, rotation and scale taken from a transform matrix into four 32-bit words, and
 * expands them back into a matrix. Position is stored as three 16-bit fractions of a
 * caller-supplied range above a base corner. Rotation is stored as four 16-bit components shifted
 * from [-1, 1] to [0, 2], and scale as two 8-bit values over [0, 16], with z scale reusing x. The
 * base and range are not stored, so Compress and Decompress must be given the same ones. Each
 * value is clamped and truncated on the way in, so a round trip loses precision.
 */
using System;
using System.Linq;
using Unity.Collections;
using UnityEngine;

namespace BrisaFen.Rendering
{
    public struct CompressedMatrix
    {
        /// <summary>
        /// Shift that moves a 16-bit half into the high half of a uint in Pack and Unpack; it also
        /// equals the byte size of the four uint fields.
        /// </summary>
        public const int Stride = 16;
        uint _positionXY;
        /// <summary>
        /// The high 16 bits hold the z position; the low 16 hold a packed pair of bytes, x scale
        /// above y scale.
        /// </summary>
        uint _positionZ_scale;
        uint _rotationXY;
        uint _rotationZW;
            
        /// <summary>
        /// Converts the first count matrices, so both arrays must hold at least count elements.
        /// Translation comes from column 3, and rotation and scale come from the matrix's own
        /// decomposition.
        /// </summary>
        public static void Compress(NativeArray<Matrix4x4> matrix, NativeArray<CompressedMatrix> compressed, int count, in Vector3 positionBase, in Vector3 positionRange)
        {
            for (int i = 0; i < count; i++)
            {                    
                var original = matrix[i];
                
                CompressedMatrix compressed_ = new CompressedMatrix();
                compressed_.Set((Vector3)original.GetColumn(3), positionBase, positionRange, original.rotation, original.lossyScale);
                compressed[i] = compressed_;
            }
        }
        
        public static CompressedMatrix Compress(Matrix4x4 matrix, Vector3 positionBase, Vector3 positionRange)                
        {
            CompressedMatrix compressed_ = new CompressedMatrix();
            compressed_.Set((Vector3)matrix.GetColumn(3), positionBase, positionRange, matrix.rotation, matrix.lossyScale);
            return compressed_;
        }                
        
        /// <summary>
        /// Divides each component by the quaternion's length. Decompress needs this because
        /// quantizing the four components separately leaves the result slightly off unit length.
        /// </summary>
        public static Quaternion GetNormalized(Quaternion q)
        {            
            var f = 1.0f / Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x * f, q.y * f, q.z * f, q.w * f);
        }
        
        public static Matrix4x4 Decompress(CompressedMatrix matrix, Vector3 positionBase, Vector3 positionRange)
        {
            Vector3 resultPos; 
            Quaternion resultRot;
            Vector3 resultScale;                    
            matrix.Get(positionBase, positionRange, out resultPos, out resultRot, out resultScale);
            return Matrix4x4.TRS(resultPos, GetNormalized(resultRot), resultScale);
        }

        public void Set(in Vector3 position, in Vector3 positionBase, in Vector3 positionRange, in Quaternion rotation, in Vector3 scale)
        {
            // Each axis stores its offset from positionBase as a fraction of positionRange, and
            // offsets below zero or above the range clamp to the ends. For example, x = 5 with
            // base 0 and range 10 gives 0.5 * 65535 = 32767.5, truncated to 32767, which decodes
            // to about 4.99992.
            _positionXY = Pack(CompressToUshort(position.x - positionBase.x, positionRange.x), CompressToUshort(position.y - positionBase.y, positionRange.y));
            // Scale is limited to [0, 16] in 256 steps and negative scales clamp to 0. Only x and
            // y are kept; z is dropped here and read back as equal to x.
            _positionZ_scale = Pack(CompressToUshort(position.z - positionBase.z, positionRange.z), Pack(CompressToByte(scale.x, 16), CompressToByte(scale.y, 16)));
            // Adding 1 moves each unit-quaternion component from [-1, 1] into [0, 2], so it fits
            // the unsigned range.
            _rotationXY = Pack(CompressToUshort(rotation.x + 1, 2), CompressToUshort(rotation.y + 1, 2));
            _rotationZW = Pack(CompressToUshort(rotation.z + 1, 2), CompressToUshort(rotation.w + 1, 2));
        }        
        
        /// <summary>
        /// Rescales the stored x and y scale while keeping the z position in the high half. It
        /// changes this instance and returns a copy, so calling it on a copy leaves the original
        /// unchanged. Truncation repeats: a stored byte of 15 (about 0.941) scaled by 2 becomes
        /// 1.882 / 16 * 255 = 29.99, stored as 29.
        /// </summary>
        public CompressedMatrix Scale(float amount)
        {                                               
            Unpack(_positionZ_scale, out var x, out var y);  
            Unpack(y, out var sx, out var sy);
            float scx = Decompress(sx, 16.0f);
            float scy = Decompress(sy, 16.0f);
            Vector3 scale = new Vector3(scx, scy, scx);
            scale *= amount;
            
            _positionZ_scale = Pack(x, Pack(CompressToByte(scale.x, 16), CompressToByte(scale.y, 16)));
            return this;
        }
        
        public Vector3 GetPosition(in Vector3 positionBase, in Vector3 positionRange)
        {
            Unpack(_positionXY, out var x, out var y);            
            Unpack(_positionZ_scale, out var z, out var _);            
            return new Vector3(Decompress(x, positionRange.x) + positionBase.x, Decompress(y, positionRange.y) + positionBase.y, Decompress(z, positionRange.z) + positionBase.z);                                                
        }                
        
        public Vector3 GetScale()
        {
            Unpack(_positionZ_scale, out var x, out var y);  
            Unpack(y, out var sx, out var sy);                                  
            float scx = Decompress(sx, 16.0f);
            float scy = Decompress(sy, 16.0f);            
            return new Vector3(scx, scy, scx);
        }

        public void Get(in Vector3 positionBase, in Vector3 positionRange, out Vector3 position, out Quaternion rotation,
            out Vector3 scale)
        {                        
            Unpack(_positionXY, out var x, out var y);            
            Unpack(_positionZ_scale, out var z, out var sca);
            Unpack(_rotationXY, out var rotationx_, out var rotationy_);
            Unpack(_rotationZW, out var rotationz_, out var rotationw_);
            Unpack(sca, out var sx, out var sy);            
            position = new Vector3(Decompress(x, positionRange.x) + positionBase.x, Decompress(y, positionRange.y) + positionBase.y, Decompress(z, positionRange.z) + positionBase.z);                                                
            // Reverses the +1 shift from Set. No renormalization happens here; Decompress runs the
            // result through GetNormalized.
            rotation = new Quaternion(Decompress(rotationx_, 2) - 1, Decompress(rotationy_, 2) - 1, Decompress(rotationz_, 2) - 1, Decompress(rotationw_, 2) - 1);            
            float scx = Decompress(sx, 16.0f);
            float scy = Decompress(sy, 16.0f);
            scale = new Vector3(scx, scy, scx);                                                            
        }                
        
        /// <summary>
        /// Maps a byte back to [0, precision], so 255 decodes to exactly precision.
        /// </summary>
        public static float Decompress(byte value, float precision)
        {
            return (value / 255f) * precision;
        }

        public static float Decompress(ushort value, float precision)
        {
            return (value / 65535f) * precision;
        }        
        
        /// <summary>
        /// The high byte is the first value; the cast to byte keeps only the low eight bits for the
        /// second.
        /// </summary>
        public static void Unpack(ushort packed, out byte first, out byte second)
        {
            first = (byte)((packed >> 8) & 0xff);
            second = (byte)((packed << 8) >> 8);
        }               
        
        public static void Unpack(uint packed, out ushort first, out ushort second)
        {
            var value = packed;
            first = (ushort)((value >> Stride) & 0xffff);
            second = (ushort)((value << Stride) >> Stride);
        }
        
        /// <summary>
        /// The value is scaled to [0, 1], clamped, then truncated toward zero. So CompressToByte(1,
        /// 16) gives 15.9375, stored as 15, which decodes to about 0.941 instead of 1.
        /// </summary>
        public static byte CompressToByte(float value, float precision)
        {
            return (byte)(Mathf.Clamp01(value / precision) * 255);
        }
        public static ushort CompressToUshort(float value, float precision)
        {
            return (ushort)(Mathf.Clamp01(value / precision) * 65535);
        }
        
        /// <summary>
        /// Places first in the high byte, matching the order Unpack(ushort) reads.
        /// </summary>
        public static ushort Pack(byte first, byte second)
        {
            ushort f = first;
            ushort s = second;
            return (ushort)((f << 8) | s);
        }

        public static uint Pack(ushort first, ushort second)
        {
            return ((uint)first << Stride) | second;
        }                
        
        /// <summary>
        /// Builds the binary text least significant bit first, inserting a space after bit 15. It
        /// then reverses the array, so the string reads most significant bit first with the two
        /// 16-bit halves separated.
        /// </summary>
        private static string PrintBits(uint num)
        {            
            byte[] bytes = BitConverter.GetBytes(num);
            char[] bits = new char[bytes.Length * 8 + 1];
            for (int i = 0, l = 0; i < 8 * bytes.Length; i++)
            {
                int byteIndex = i / 8;
                int bitIndex = (i % 8);
                bool bit = (bytes[byteIndex] & (1 << bitIndex)) != 0;
                bits[i + l] = bit ? '1' : '0';
                if (i == (bytes.Length * 8 * 0.5f - 1) && l == 0)
                {
                    l = 1;
                    bits[i + 1] = ' ';
                }
            }
            return new string(bits.AsEnumerable().Reverse().ToArray());
        }

        private static string PrintBits(ushort num)
        {
            byte[] bytes = BitConverter.GetBytes(num);
            char[] bits = new char[bytes.Length * 8];
            for (int i = 0; i < 8 * bytes.Length; i++)
            {
                int byteIndex = i / 8;
                int bitIndex = (i % 8);
                bool bit = (bytes[byteIndex] & (1 << bitIndex)) != 0;
                bits[i] = bit ? '1' : '0';
            }
            return new string(bits.AsEnumerable().Reverse().ToArray());
        }                        
    }    
}
