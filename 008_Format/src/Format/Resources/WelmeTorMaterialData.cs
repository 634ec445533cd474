/*
 * Holds one material's settings and moves them to and from a binary stream, while the JsonObject
 * attribute also lets Json.NET serialize its public fields. WriteData emits every field in a fixed
 * order and GetData reads them back in exactly that order, so the two methods together define one
 * binary layout: a field added, removed or reordered in one must be changed the same way in the
 * other. The two textures come last, each behind a bool presence flag, and are handled by
 * WelmeTorTextureData with the same isPipe value.
 */
using Newtonsoft.Json;
using System.IO;
using WelmeTor.Format.Formatter;
using WelmeTor.Format.Resources.Geometry;

namespace WelmeTor.Format.Resources
{
    [JsonObject(MemberSerialization.OptOut)]
    public class WelmeTorMaterialData : ISerializable
    {
        [JsonIgnore] public const string DEFAULT_NAME = "<Unnamed>";

        /// <summary>
        /// Starts as DEFAULT_NAME, so a material that is never given a name still has a string to
        /// write.
        /// </summary>
        public string Name = DEFAULT_NAME;

        public Source.Types MaterialSource;
        public BlendModePortable   Mode;
        public bool IsAnimatedWater;
        public bool SwitchToCutoutWithAlphaIfTransparentTexture;

        public float SpecularAmount;
        public float SpecularSize;
        public float SpecularMetal;

        public WelmeTorTextureData MainTex;
        public WelmeTorTextureData BumpMap;

        // MainTextureUVTransform
        public float MainTex_Angle;
        /// <summary>
        /// By default the rotation center sits at (0.5, 0.5), and ScaleAndOffset holds 1 in X and Y
        /// and 0 in Z and W.
        /// </summary>
        public Vector2 MainTex_UVRotationCenter = new Vector2(0.5f, 0.5f);
        public Vector4 MainTex_ScaleAndOffset   = new Vector4(1.0f, 1.0f, 0.0f, 0.0f);

        public float BumpAmount;

        public float ReflectAmount;
        public float ReflectMetal;
        public float ReflectByAngle;
        public float OpacityStyle;
        public float ReflectGlossiness;

        public Color Color          = Color.white;
        public Color ConceptualColor = Color.white;
        public Color EmissionColor  = Color.black;
        public Color Tint           = Color.white;

        public float Opacity         = 1.0f;
        public int   Cull            = 2;
        public float MainTexAmount = 1.0f;
        public float MainTexGain   = 1.0f;

        /// <summary>
        /// Only the blend mode is set here, so every other field keeps its initializer value.
        /// </summary>
        public void Init(BlendModePortable mode = BlendModePortable.Opaque)
        {
            Mode = mode;
        }

        public void WriteData(BinaryWriter writer, bool isPipe = false)
        {
            writer.WriteUTF8String(Name);

            // Enums go out as int32 and GetData casts them back; a stored number with no matching
            // enum member still casts without error.
            writer.Write((int)MaterialSource);

            writer.Write((int)Mode);

            writer.Write(
                IsAnimatedWater);
            writer.Write(
                SwitchToCutoutWithAlphaIfTransparentTexture);

            writer.Write(SpecularAmount);
            writer.Write(SpecularSize);
            writer.Write(SpecularMetal);


            writer.Write(MainTex_Angle);

            // The center is written as X then Y, followed by the four ScaleAndOffset components,
            // which makes six floats (24 bytes) that GetData rebuilds into new vectors in the same
            // order.
            writer.Write(MainTex_UVRotationCenter.X);
            writer.Write(MainTex_UVRotationCenter.Y);

            writer.Write(MainTex_ScaleAndOffset.X);
            writer.Write(MainTex_ScaleAndOffset.Y);
            writer.Write(MainTex_ScaleAndOffset.Z);
            writer.Write(MainTex_ScaleAndOffset.W);


            writer.Write(
                BumpAmount);

            writer.Write(
                ReflectAmount);
            writer.Write(
                ReflectMetal);
            writer.Write(
                ReflectByAngle);
            writer.Write(
                OpacityStyle);
            writer.Write(
                ReflectGlossiness);

            writer.Write(
                Opacity);
            writer.Write(
                MainTexAmount);
            writer.Write(
                MainTexGain);
            // Cull is the only int in this run of numbers, so GetData has to read it with
            // ReadInt32 at this same position.
            writer.Write(
                Cull);

            // Each color writes its own data, in the order Color, ConceptualColor, EmissionColor,
            // Tint, and GetData reads them in that order.
            Color.WriteData(writer);
            ConceptualColor.WriteData(writer);
            EmissionColor.WriteData(writer);
            Tint.WriteData(writer);


            // A bool comes before each texture: true is followed by that texture's data and false
            // by nothing, which lets GetData tell whether to read one.
            writer.Write(
                MainTex != null);

            if (MainTex != null)
                MainTex.WriteData(writer, isPipe);

            writer.Write(
                BumpMap != null);

            if (BumpMap != null)
                BumpMap.WriteData(writer, isPipe);
        }

        /// <summary>
        /// Fills this existing instance in place, replacing each field with the next value from the
        /// stream in WriteData's order.
        /// </summary>
        public void GetData(BinaryReader reader, bool isPipe = false)
        {
            Name = reader.ReadUTF8String();

            MaterialSource = (Source.Types)reader.ReadInt32();

            Mode =
                (BlendModePortable)reader.ReadInt32();


            IsAnimatedWater =
                reader.ReadBoolean();
            SwitchToCutoutWithAlphaIfTransparentTexture =
                reader.ReadBoolean();

            SpecularAmount =
                reader.ReadSingle();
            SpecularSize =
                reader.ReadSingle();
            SpecularMetal =
                reader.ReadSingle();

            MainTex_Angle =
                reader.ReadSingle();

            MainTex_UVRotationCenter =
                new Vector2(
                    reader.ReadSingle(),
                    reader.ReadSingle());

            MainTex_ScaleAndOffset =
                new Vector4(
                    reader.ReadSingle(),
                    reader.ReadSingle(),
                    reader.ReadSingle(),
                    reader.ReadSingle());

            BumpAmount =
                reader.ReadSingle();

            ReflectAmount =
                reader.ReadSingle();
            ReflectMetal =
                reader.ReadSingle();

            ReflectByAngle =
                reader.ReadSingle();
            OpacityStyle =
                reader.ReadSingle();
            ReflectGlossiness =
                reader.ReadSingle();

            Opacity =
                reader.ReadSingle();
            MainTexAmount =
                reader.ReadSingle();
            MainTexGain =
                reader.ReadSingle();
            Cull =
                reader.ReadInt32();

            Color.GetData(reader);
            ConceptualColor.GetData(reader);
            EmissionColor.GetData(reader);
            Tint.GetData(reader);

            // When the flag is false, nothing is read and MainTex keeps whatever value it had
            // before GetData was called; BumpMap below works the same way.
            if (reader.ReadBoolean())
            {
                MainTex = new WelmeTorTextureData();
                MainTex.GetData(reader, isPipe);
            }

            if (reader.ReadBoolean())
            {
                BumpMap = new WelmeTorTextureData();
                BumpMap.GetData(reader, isPipe);
            }
        }
    }
}
