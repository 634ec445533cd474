/*
 * Extension methods that give colors, textures and materials the same binary WriteData and GetData
 * pair that the serializable types use, so a material can be written field by field into a stream
 * and read back. Each reader consumes values in exactly the order its writer emitted them, with no
 * tags or lengths for fields. Any change on one side must therefore be mirrored on the other. A
 * material nests four colors and up to two textures, and each optional texture is guarded by a
 * leading presence flag.
 */
using System;
using System.IO;
using WelmeTor.Format.Formatter;
using WelmeTor.Json;
using WelmeTor.LiveLink;
using WelmeTor.Format.Resources.Geometry;


namespace WelmeTor.Format.Resources
{
    public static class FileStreamExt
    {
        /// <summary>
        /// Writes the four channels in r, g, b, a order. GetData below reads them back as four
        /// singles in that same order.
        /// </summary>
        public static void WriteData(this Color c, System.IO.BinaryWriter writer, bool isPipe = false)
        {
            writer.Write(c.r);
            writer.Write(c.g);
            writer.Write(c.b);
            writer.Write(c.a);
        }
    
        /// <summary>
        /// Reads four singles and assigns them to c's r, g, b and a, mirroring the writer above.
        /// </summary>
        public static void GetData(this Color c, System.IO.BinaryReader reader, bool isPipe = false)
        {
            c.r = reader.ReadSingle();
            c.g = reader.ReadSingle();
            c.b = reader.ReadSingle();
            c.a = reader.ReadSingle();
        }
        
        /// <summary>
        /// Layout is a length-prefixed UTF-8 name, a bool, the texture type as an Int32, then a
        /// second length-prefixed string. Both strings must be non-null, because WriteUTF8String
        /// encodes them directly.
        /// </summary>
        public static void WriteData(this Texture t, System.IO.BinaryWriter writer, bool isPipe = false)
        {
            writer.WriteUTF8String(t.TextureName);
            writer.Write(t.IsOriginal);
            writer.Write((int)t.Type);
            writer.WriteUTF8String(t.CutOutColorInputName);
        }
    
        public static void GetData(this Texture t, System.IO.BinaryReader reader, bool isPipe = false)
        {
            t.TextureName = reader.ReadUTF8String();
            t.IsOriginal = reader.ReadBoolean();
            // The Int32 is cast back with no range check, so an unknown number yields an undefined
            // TextureType value rather than an error.
            t.Type = (Texture.TextureType)reader.ReadInt32();
            t.CutOutColorInputName = reader.ReadUTF8String();
        }

        /// <summary>
        /// The isPipe flag is passed only to the two textures. The four colors use the default.
        /// </summary>
        public static void WriteData(this LiveLink.Material m, System.IO.BinaryWriter writer, bool isPipe = false)
        {
            writer.WriteUTF8String(m.Name);
            writer.Write((int)m.MaterialSource);
            writer.Write((int)m.Mode);
            writer.Write(m.IsAnimatedWater);
            writer.Write(m.SwitchToCutoutWithAlphaIfTransparentTexture);
            writer.Write(m.SpecularAmount);
            writer.Write(m.SpecularSize);
            writer.Write(m.SpecularMetal);
            writer.Write(m.MainTex_Angle);
            writer.Write(m.MainTex_UVRotationCenter.X);
            writer.Write(m.MainTex_UVRotationCenter.Y);
            writer.Write(m.MainTex_ScaleAndOffset.X);
            writer.Write(m.MainTex_ScaleAndOffset.Y);
            writer.Write(m.MainTex_ScaleAndOffset.Z);
            writer.Write(m.MainTex_ScaleAndOffset.W);
            writer.Write(m.BumpAmount);
            writer.Write(m.ReflectAmount);
            writer.Write(m.ReflectMetal);
            writer.Write(m.ReflectByAngle);
            writer.Write(m.OpacityStyle);
            writer.Write(m.ReflectGlossiness);
            writer.Write(m.Opacity);
            writer.Write(m.MainTexAmount);
            writer.Write(m.MainTexGain);
            writer.Write(m.Cull);
            m.Color.WriteData(writer);
            m.ConceptualColor.WriteData(writer);
            m.EmissionColor.WriteData(writer);
            m.Tint.WriteData(writer);
            // Each optional texture is preceded by a bool. True means the texture's fields follow;
            // false means nothing follows, so a null texture costs a single byte.
            writer.Write(m.MainTex!=null);
            if (m.MainTex != null)
                m.MainTex.WriteData(writer, isPipe);
            writer.Write(m.BumpMap != null);
            if (m.BumpMap != null)
                m.BumpMap.WriteData(writer, isPipe);
        }
        
        /// <summary>
        /// Mirrors WriteData exactly. Reading a stream written with a different field order or
        /// count shifts every later value.
        /// </summary>
        public static void GetData(this LiveLink.Material m, System.IO.BinaryReader reader, bool isPipe = false)
        {
            m.Name = reader.ReadUTF8String();
            m.MaterialSource = (Source.Types)reader.ReadInt32();
            m.Mode = (BlendModePortable)reader.ReadInt32();
            m.IsAnimatedWater = reader.ReadBoolean();
            m.SwitchToCutoutWithAlphaIfTransparentTexture = reader.ReadBoolean();
            m.SpecularAmount = reader.ReadSingle();
            m.SpecularSize = reader.ReadSingle();
            m.SpecularMetal = reader.ReadSingle();
            m.MainTex_Angle = reader.ReadSingle();
            // C# evaluates arguments left to right, so X gets the first single written and Y the
            // second. The Vector4 below relies on the same order.
            m.MainTex_UVRotationCenter = new Vector2(reader.ReadSingle() , reader.ReadSingle());
            m.MainTex_ScaleAndOffset = new Vector4(reader.ReadSingle() , reader.ReadSingle() , reader.ReadSingle() , reader.ReadSingle());
            m.BumpAmount = reader.ReadSingle();
            m.ReflectAmount = reader.ReadSingle();
            m.ReflectMetal = reader.ReadSingle();
            m.ReflectByAngle = reader.ReadSingle();
            m.OpacityStyle = reader.ReadSingle();
            m.ReflectGlossiness = reader.ReadSingle();
            m.Opacity = reader.ReadSingle();
            m.MainTexAmount = reader.ReadSingle();
            m.MainTexGain = reader.ReadSingle();
            m.Cull = reader.ReadInt32();
            m.Color.GetData(reader);
            m.ConceptualColor.GetData(reader);
            m.EmissionColor.GetData(reader);
            m.Tint.GetData(reader);
            // A true flag creates a new Texture before filling it. On false the existing MainTex
            // is left as it was, and the same holds for BumpMap below.
            if (reader.ReadBoolean())
            {
                m.MainTex = new Texture();
                m.MainTex.GetData(reader, isPipe);
            }
            if (reader.ReadBoolean())
            {
                m.BumpMap = new Texture();
                m.BumpMap.GetData(reader, isPipe);
            }
        }
    }
}
