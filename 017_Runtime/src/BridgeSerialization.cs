/*
 * Wraps DateTime so Unity can serialize it as a fixed-format text field, and adds
 * BinaryWriter/BinaryReader extensions that write byte arrays, Vector2/Vector3 and UTF-8 strings
 * and read them back. Nothing in the stream marks where one field ends and the next begins, so
 * each Read call must follow the same order as the matching Write calls. Arrays and strings carry
 * an Int32 length prefix.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
    /// <summary>
    /// Unity stores the text field. Set and OnBeforeSerialize rewrite it from value, and
    /// OnAfterDeserialize parses it back. The format keeps only whole seconds, so a round trip
    /// through text drops any fractional part.
    /// </summary>
    [Serializable]
    public class SerializableDateTime : ISerializationCallbackReceiver
    {
        private const string Format = "yyyy-MM-dd HH:mm:ss";

        [SerializeField]
        private string text;

        public DateTime value;

        public SerializableDateTime() : this(default)
        {
        }

        public SerializableDateTime(DateTime value)
        {
            Set(value);
        }

        public void OnAfterDeserialize()
        {
            // If text does not parse, the existing value is kept and text is rewritten from it.
            Set(DateTime.TryParse(text, out var res) ? res : value);
        }

        public void OnBeforeSerialize()
        {
            text = ToString();
        }
        
        public static implicit operator DateTime(SerializableDateTime time)
        {
            return time.value;
        }

        public static implicit operator SerializableDateTime(DateTime value)
        {
            return new SerializableDateTime(value);
        }

        private void Set(DateTime time)
        {
            value = time;
            text = ToString();
        }

        public override string ToString()
        {
            return value.ToString(Format);
        }
    }

    public static class SerializationHelper
    {
        public static void WriteBytes(this BinaryWriter bw, byte[] bytes)
        {
            // A null array writes only a zero length, so ReadBytes later returns an empty array
            // rather than null.
            if (bytes == null)
            {
                bw.Write(0);
            }
            else
            {
                bw.Write(bytes.Length);
                bw.Write(bytes);
            }
        }

        public static byte[] ReadBytes(this BinaryReader br)
        {
            int length = br.ReadInt32();
            return br.ReadBytes(length);
        }

        public static void Write(this BinaryWriter bw, Vector3 v3)
        {
            bw.Write(v3.x);
            bw.Write(v3.y);
            bw.Write(v3.z);
        }

        public static Vector3 ReadVector3(this BinaryReader br)
        {
            // C# evaluates arguments left to right, so the three floats are consumed in x, y, z
            // order, matching Write.
            return new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
        }

        public static void Write(this BinaryWriter bw, Vector2 v2)
        {
            bw.Write(v2.x);
            bw.Write(v2.y);
        }

        public static Vector2 ReadVector2(this BinaryReader br)
        {
            return new Vector2(br.ReadSingle(), br.ReadSingle());
        }

        public static void WriteUTF8String(this BinaryWriter bw, string str)
        {
            // Null and empty strings both write length 0, so ReadUTF8String returns "" for either.
            // The prefix counts UTF-8 bytes, not characters: "é" writes a length of 2.
            if (string.IsNullOrEmpty(str))
            {
                bw.Write(0);
            }
            else
            {
                byte[] bytes = Encoding.UTF8.GetBytes(str);
                bw.Write(bytes.Length);
                bw.Write(bytes);
            }
        }

        public static string ReadUTF8String(this BinaryReader br)
        {
            int length = br.ReadInt32();
            if (length <= 0)
            {
                // this case is not always an error
                // btw, UTF-8 string is not null-terminated
                return "";
            }

            var bytes = br.ReadBytes(length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
