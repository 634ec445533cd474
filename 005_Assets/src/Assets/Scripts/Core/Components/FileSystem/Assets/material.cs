/*
 * Holds the settings of one material resource, such as name, source application, culling, blend
 * mode, colors, specular, reflection and texture parameters, as public fields with defaults,
 * tagged as ResourceType.Material through the Resource base. ComputeDataLength adds up the sizes
 * of the serialized fields, and counts the main and bump textures only when they are set. Two
 * static helpers map strings to the SourceType and blend-mode enums, and fall back to Generic and
 * Opaque for unrecognised input.
 */
namespace WelmeTor.FileStream
{
    public class Material : Resource
    {
        public const string DefaultName = "<Unnamed>";

        public string  Name = Material.DefaultName;
        public SourceType MaterialSource = SourceType.Generic;
        public int Cull = 2;

        public MaterialConverter.BlendModePortable Mode = MaterialConverter.BlendModePortable.Opaque;

        // COMMON
        public float MainTexAmount = 1.0f;
        public float MainTexGain = 1.0f;
        public float Opacity = 1.0f;
        public Color Color = Color.white;
        public bool IsAnimatedWater = false;
        public Color ConceptualColor = Color.white;
        public Color EmissionColor = Color.black;
        public bool SwitchToCutoutWithAlphaIfTransparentTexture;
        public Color Tint = Color.white;
        public float SpecularAmount;
        public float SpecularSize;
        public float SpecularMetal;
        public Vector2 MainTex_UVRotationCenter = new Vector2(0.5f, 0.5f);
        public float MainTex_Angle = 0.0f;
        public Vector4 MainTex_ScaleAndOffset = new Vector4(1f, 1f, 0f, 0f);

        public float BumpAmount = 0.0f;
        public Texture BumpMap;
        public float ReflectAmount = 0.0f;
        public float ReflectMetal = 0.0f;
        public float ReflectByAngle = 0.0f;
        public float OpacityStyle = 0.0f;
        public float ReflectGlossiness = 0.0f;

        public Texture MainTex;

        public enum SourceType
        {
            Generic,
            Revit,
            SketchUp,
            ArchiCAD,
            Navisworks,
            Rhino,
            Obj,
            FBX,
            Standard,
        }

        /// <summary>
        /// The base constructor tags the resource as Material, then Init applies the blend mode, so
        /// new Material() is Opaque.
        /// </summary>
        public Material(MaterialConverter.BlendModePortable mode = MaterialConverter.BlendModePortable.Opaque) : base(ResourceType.Material)
        {
            Init(mode);
        }

        /// <summary>
        /// Init overwrites only Mode and leaves every other field as it is, so calling it on a
        /// reused instance changes the blend mode and nothing else.
        /// </summary>
        public void Init(MaterialConverter.BlendModePortable mode = MaterialConverter.BlendModePortable.Opaque)
        {
            Mode = mode;
        }

        /// <summary>
        /// Sums the per-field ComputeDataLength results plus a fixed 8, starting from 0 so that
        /// each term sits on its own line. The texture terms add 0 when MainTex or BumpMap is null,
        /// so a material without textures is measured by its scalar, color and vector fields alone.
        /// </summary>
        public override uint ComputeDataLength()
        {
            return 0
                + Name.ComputeDataLength()
                + 8
                + Cull.ComputeDataLength()
                + IsAnimatedWater.ComputeDataLength()
                + SwitchToCutoutWithAlphaIfTransparentTexture.ComputeDataLength()
                + SpecularAmount.ComputeDataLength()
                + SpecularSize.ComputeDataLength()
                + SpecularAmount.ComputeDataLength()
                + MainTexAmount.ComputeDataLength()
                + MainTexGain.ComputeDataLength()
                + MainTex_Angle.ComputeDataLength()
                + BumpAmount.ComputeDataLength()
                + ReflectAmount.ComputeDataLength()
                + ReflectMetal.ComputeDataLength()
                + ReflectByAngle.ComputeDataLength()
                + OpacityStyle.ComputeDataLength()
                + ReflectGlossiness.ComputeDataLength()
                + OpacityStyle.ComputeDataLength()
                + Color.ComputeDataLength()
                + ConceptualColor.ComputeDataLength()
                + EmissionColor.ComputeDataLength()
                + Tint.ComputeDataLength()
                + MainTex_UVRotationCenter.ComputeDataLength()
                + MainTex_ScaleAndOffset.ComputeDataLength()
                + (MainTex != null ? MainTex.ComputeDataLength() : 0)
                + (BumpMap != null ? BumpMap.ComputeDataLength() : 0);
        }

        /// <summary>
        /// A C# string switch matches exactly and is case-sensitive. "BIM360" and "Standard" both
        /// give Standard, while null, empty or any other string, for example "revit" in lower case,
        /// gives Generic.
        /// </summary>
        public static SourceType GetSourceType(string str)
        {
            switch (str)
            {
                case "BIM360":
                case "Standard":
                    return SourceType.Standard;
                case "Revit":
                    return SourceType.Revit;
                case "SketchUp":
                    return SourceType.SketchUp;
                case "ArchiCAD":
                    return SourceType.ArchiCAD;
                case "Navisworks":
                    return SourceType.Navisworks;
                case "Rhino":
                    return SourceType.Rhino;
                case "Obj":
                    return SourceType.Obj;
                case "FBX":
                    return SourceType.FBX;
                default:
                    return SourceType.Generic;
            }
        }

        /// <summary>
        /// Uses the same exact match as GetSourceType. Any unlisted name gives Opaque through the
        /// default branch, and that includes "Opaque" itself, null, and a differently cased
        /// "cutout".
        /// </summary>
        public static MaterialConverter.BlendModePortable GetBlendMode(string str)
        {
            switch (str)
            {
                case "Cutout":
                    return MaterialConverter.BlendModePortable.Cutout;
                case "CutoutWithAlpha":
                    return MaterialConverter.BlendModePortable.CutoutWithAlpha;
                case "Fade":
                    return MaterialConverter.BlendModePortable.Fade;
                case "FadeOpaque":
                    return MaterialConverter.BlendModePortable.FadeOpaque;
                case "Transparent":
                    return MaterialConverter.BlendModePortable.Transparent;
                default:
                    return MaterialConverter.BlendModePortable.Opaque;
            }
        }
    }
}
