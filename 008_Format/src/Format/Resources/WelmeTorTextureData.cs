/*
 * Describes one texture reference and serializes it as a UTF-8 name, a bool, the type as an int32
 * and a second UTF-8 string. GetData reads those four values back in the same order WriteData
 * writes them. The isPipe argument does not change what is written or read.
 */
using System;
using System.IO;
using WelmeTor.Format.Formatter;

namespace WelmeTor.Format.Resources
{
    public class WelmeTorTextureData : ISerializable
    {
        public enum TextureType
        {
            Normal,
            Bump,
            Cutout,
            CutoutInv,
            Transparency,
        }

        public string TextureName;
        public bool IsOriginal;
        public TextureType Type;

        /// <summary>
        /// Normal and Transparency both reach the default arm, so Bump gives "bump" while
        /// Transparency gives an empty string.
        /// </summary>
        public string GetTypeAsString() => Type switch
        {
            TextureType.Bump    => "bump",
            TextureType.Cutout  => "cutout",
            TextureType.CutoutInv => "cutoutInv",
            _ => "",
        };

        public string CutOutColorInputName = "";

        /// <summary>
        /// WelmeTorMaterialData.GetData creates textures with this constructor and then overwrites
        /// these defaults by reading from the stream.
        /// </summary>
        public WelmeTorTextureData()
        {
            TextureName = "<Unnamed>";
            IsOriginal = false;
            Type = TextureType.Normal;
            CutOutColorInputName = "";
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one sets IsOriginal to true unless the caller
        /// passes false.
        /// </summary>
        public WelmeTorTextureData(string textureName, bool isOriginal = true, TextureType type = TextureType.Normal, string cutOutColorInputName = "")
        {
            this.TextureName = textureName;
            this.IsOriginal = isOriginal;
            this.Type       = type;
            this.CutOutColorInputName = cutOutColorInputName;
        }
        public void WriteData(BinaryWriter writer, bool isPipe = false)
        {
            writer.WriteUTF8String(TextureName);

            writer.Write(IsOriginal);

            // Type is stored as an int32 and GetData casts it back with no range check.
            writer.Write((int)Type);
            writer.WriteUTF8String(CutOutColorInputName);
        }
        public void GetData(BinaryReader reader, bool isPipe = false)
        {
            TextureName =
                reader.ReadUTF8String();

            IsOriginal =
                reader.ReadBoolean();

            Type =
                (TextureType)reader.ReadInt32();
            CutOutColorInputName =
                reader.ReadUTF8String();
        }
    }
}
