/*
 * Describes one texture reference for JSON export, with every public field serialized by
 * Newtonsoft.Json under the OptOut setting.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeTor.FileStream
{
  [JsonObject(memberSerialization: MemberSerialization.OptOut)]
  public class Texture
  {
    public enum TextureType
    {
      Normal,
      Bump,
      Cutout,
      CutoutInv,
      Transparency
    }

    public const string DefaultName = "<Unnamed>";

    public bool IsOriginal = false;

    /// <summary>
    /// Serialized as the enum name, such as "Bump", instead of its number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public TextureType Type = TextureType.Normal;

    /// <summary>
    /// Only Bump, Cutout and CutoutInv get a text; Normal and Transparency fall to the default and
    /// give an empty string.
    /// </summary>
    public string GetTypeAsString()
    {
      switch (Type)
      {
        case TextureType.Bump: return "bump";
        case TextureType.Cutout: return "cutout";
        case TextureType.CutoutInv: return "cutoutInv";
        default: return "";
      }
    }

    public string TextureName = DefaultName;

    public string TextureFileName = "";

    public string CutOutColorInputName = "";

    public Texture()
    {
    }

    /// <summary>
    /// TextureFileName is set to the same value as TextureName, and IsOriginal defaults to true
    /// here, while the parameterless constructor leaves it false.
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
