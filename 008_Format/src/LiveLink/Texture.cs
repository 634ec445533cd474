/*
 * Describes a material's texture reference. Newtonsoft.Json serializes every public field, and
 * writes Type as its enum name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeTor.LiveLink
{
    [JsonObject(MemberSerialization.OptOut)]
    public class Texture
    {
        public enum TextureType
        {
            Normal,
            Bump,
            Cutout,
            CutoutInv
        };

        public const string DefaultName = "<Unnamed>";

        public string TextureName = DefaultName;
        public string TextureFileName = "";
        public bool IsOriginal = false;
        [JsonConverter(typeof(StringEnumConverter))]
        public TextureType Type;
        public string CutOutColorInputName = "";


        public string GetTypeAsString()
        {
            // Normal, and any value outside the enum, map to an empty string.
            switch(Type)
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
        
        public Texture()
        {
        }
        
        /// <summary>
        /// The file name starts out equal to the texture name. IsOriginal defaults to true here,
        /// while the parameterless constructor leaves it false.
        /// </summary>
        public Texture(string textureName, bool isOriginal = true, TextureType type = TextureType.Normal, string cutOutColorInputName = "")
        {
            TextureName = textureName;
            TextureFileName = textureName;
            IsOriginal = isOriginal;
            Type = type;
            CutOutColorInputName = cutOutColorInputName;
        }
    }
}
