/*
 * Data holders for material textures and for the image bytes they point to. Texture is embedded in
 * a material record and refers to a TextureData resource through textureDataId, while TextureData
 * carries the encoded image file itself. Each type's ComputeDataLength must sum the same fields
 * Serializer writes for it, because the serialized length is predicted from these sums rather than
 * measured.
 */
using System;
using System.IO;

namespace WelmeTor.FileStream
{
    public class Texture
    {
        public const string DefaultName = "<Unnamed>";
        public string TextureName = DefaultName;
        public string TextureFileName = DefaultName;
        public Guid textureDataId = System.Guid.Empty;
        public bool IsOriginal = false;
        public TextureType textureType = TextureType.Normal;
        public TextureType Type { get => textureType; set => textureType = value; }

        /// <summary>
        /// Normal falls into the default branch and yields an empty string.
        /// </summary>
        public string GetTypeAsString()
        {
            switch(textureType)
            {
                case TextureType.Bump:
                    return "bump";
                case TextureType.Cutout:
                    return "cutout";
                case TextureType.CutoutInv:
                    return "cutoutInv";
                default:
                    return "";
            }
        }

        /// <summary>
        /// If current texture type is a cutout (Alpha/AlphaInv), this will represent the Color track
        /// </summary>
        public string CutOutColorInputName = "";

        public Texture()
        {
        }
        
        public Texture(
            string textureName,
            bool isOriginal = true,
            TextureType type = TextureType.Normal,
            string cutOutColorInputName = ""
            )
        {
            TextureName = textureName;
            TextureFileName = textureName;
            IsOriginal = isOriginal;
            textureType = type;
            CutOutColorInputName = cutOutColorInputName;
        }

        public enum TextureType
        {
            Normal,
            Bump,
            Cutout,
            CutoutInv
        }


        /// <summary>
        /// Makes the same name choice as Serializer's texture writer, using TextureName while
        /// TextureFileName is still the default. The terms are summed, so their order need not
        /// match the write order.
        /// </summary>
        public uint ComputeDataLength()
        {
            return 
                (TextureFileName == DefaultName ? TextureName : TextureFileName).ComputeDataLength() +
                IsOriginal.ComputeDataLength() +
                ((int)textureType).ComputeDataLength() + 
                textureDataId.ComputeDataLength() +
                CutOutColorInputName.ComputeDataLength();
        }
    }

    public class TextureData : Resource
    {
        public const string DefaultName = "<Unnamed>";
        public string name = DefaultName;
        public FileType fileType = FileType.Unknown;
        public byte[] data;

        public enum FileType
        {
            Unknown,
            PNG,
            JPG
        }

        public TextureData() : base(ResourceType.TextureData)
        {
        }

        public TextureData(string name, FileType fileType, byte[] data) : base(ResourceType.TextureData)
        {
            this.name = name;
            this.fileType = fileType;
            this.data = data;
        }

        public override uint ComputeDataLength()
        {
            return 
                name.ComputeDataLength() +
                ((int)fileType).ComputeDataLength() +
                data.ComputeDataLength();
        }

        /// <summary>
        /// Accepts an extension with or without a leading dot and in any case, so ".JPEG" becomes
        /// "jpeg" and maps to JPG. Null, empty, a lone "." and unlisted extensions all give
        /// Unknown.
        /// </summary>
        public static FileType GetFileTypeFromExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return FileType.Unknown; 
            }

            if (extension[0] == '.')
            {
                extension = extension.Substring(1);
            }

            extension = extension.ToLower();

            switch (extension)
            {
                case "jpg":
                    return FileType.JPG;
                case "jpeg":
                    return FileType.JPG;
                case "png":
                    return FileType.PNG;
                default:
                    return FileType.Unknown;
            }
        }
    }
}
