/*
 * Defines two material records with the same shading settings: LegacyMaterial is keyed by a random
 * int and Material by a Guid, both as SQLite primary keys. Each class round-trips through Json.NET
 * with MaterialJson, whose setter deserializes a temporary instance and copies its fields in
 * through Init(mat). ConvertToNewMaterial carries a LegacyMaterial into a Material field by field,
 * giving it a Guid in place of the int key. A field added to one class must be added to both Init
 * copies and to the conversion, or it is silently dropped.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using Color = WelmeTor.Common.IMF.Color;
using Vec2 = WelmeTor.Common.IMF.Vec2;
using Vec4 = WelmeTor.Common.IMF.Vec4;

namespace WelmeTor.Common.IMF
{
    [JsonObject]
    public class LegacyMaterial
    {
        public const string DefaultName = "<Unnamed>";

        /// <summary>
        /// JsonIgnore keeps this out of MaterialJson output; it is never filled by MaterialJson's
        /// setter or copied by Init.
        /// </summary>
        [JsonIgnore]
        public string RawJson;

        /// <summary>
        /// Assigned by Init(mode) from Random.Next(), so a fresh instance holds a value from 0 to
        /// int.MaxValue - 1.
        /// </summary>
        [PrimaryKey]
        public int Id {  get; set; }
        public string Name { get; set; }

        /// <summary>
        /// StringEnumConverter writes the enum member's name instead of its number, so stored JSON
        /// does not depend on the enum's numeric values.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SourceType MaterialSource;

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public BlendModePortable Mode;

        public int Cull = 2;
        public bool IsAnimatedWater = false;
        public bool SwitchToCutoutWithAlphaIfTransparentTexture = false;
        public float SpecularAmount = 0f;
        // NOTE: Setting this to 0 will break Albedo and Metallic Smoothness texture usage!
        public float SpecularSize = 0.5f;
        public float SpecularMetal = 0f;
        public float MainTexAmount = 1f;
        public float MainTex_Angle = 0f;
        public float MainTexGain = 1.0f;
        public float BumpAmount = 0f;
        public float ReflectAmount = 0f;
        public float ReflectMetal = 0f;
        public float ReflectByAngle = 0f;
        public float Opacity = 1f;
        public float OpacityStyle = 0f;
        public float ReflectGlossiness = 0f;
        public Color Color = Color.White;
        public Color ConceptualColor = Color.White;
        public Color EmissionColor = Color.Black;
        public Color Tint = Color.White;
        public Vec2 MainTex_UVRotationCenter = new Vec2(0.5f, 0.5f);
        public Vec4 MainTex_ScaleAndOffset = new Vec4(1f, 1f, 0f, 0f);
        /// <summary>
        /// A reference type here, so copies made by Init or ConvertToNewMaterial share the same
        /// Texture object rather than cloning it.
        /// </summary>
        public Texture MainTex = null;
        public Texture BumpMap = null;

        [JsonIgnore]
        public string MaterialJson
        {
            get
            {
                try
                {
                    // Writes Id, Name and every public field except RawJson; the protected Data
                    // property is not included by Json.NET's default rules.
                    return JsonConvert.SerializeObject(this);
                }
                catch (Exception e)
                {
                    // Any serialization exception is logged and swallowed, so callers get null
                    // instead of an exception.
                    Logger.LogError($"[MaterialClass] Unable to serialize material. {e}");
                }
                return null;
            }
            set
            {
                // Malformed JSON throws from DeserializeObject uncaught; the text "null" yields a
                // null object and Init then throws NullReferenceException.
                Init(JsonConvert.DeserializeObject<LegacyMaterial>(value));
            }
        }

        /// <summary>
        /// Protected accessor over RawJson for derived types; it adds no conversion to the stored
        /// string.
        /// </summary>
        protected string Data
        {
            get
            {
                try
                {
                    return RawJson;
                }
                catch (Exception e)
                {
                    Logger.LogError($"[MaterialClass] Unable to serialize material RawJson. {e}");
                }
                return null;
            }
            set
            {
                RawJson = value;
            }
        }

        public LegacyMaterial()
        {
            // Plain new LegacyMaterial() and Json.NET's construction both land here, because C#
            // overload resolution prefers the parameterless constructor over the
            // optional-parameter one.
            Init(BlendModePortable.Opaque);
        }

        public LegacyMaterial(BlendModePortable mode = BlendModePortable.Opaque)
        {
            Init(mode);
        }

        /// <summary>
        /// Resets only the key, name, source and mode; the other settings keep their current
        /// values, so calling this on a used instance does not restore field defaults.
        /// </summary>
        public void Init(BlendModePortable mode = BlendModePortable.Opaque)
        {
            // Each call seeds a new Random from a new Guid's hash code, so the seed does not
            // depend on the clock.
            Random rand = new Random(Guid.NewGuid().GetHashCode());
            Id = rand.Next();
            Name = DefaultName;
            MaterialSource = SourceType.Generic;
            Mode = mode;
        }

        /// <summary>
        /// Passing id lets the caller fix the new key, for example to match an existing record;
        /// with null a new Guid is generated and the legacy int Id is discarded.
        /// </summary>
        public Material ConvertToNewMaterial(Guid? id = null)
        {
            // The constructor already sets Mode and a default Name, which the copies below
            // overwrite with this material's values.
            Material mat = new Material(Mode);
            mat.Id = id != null ? (Guid)id : Guid.NewGuid();
            mat.Name = Name;
            mat.MaterialSource = MaterialSource;
            mat.Mode = Mode;
            mat.Cull = Cull;
            mat.IsAnimatedWater = IsAnimatedWater;
            mat.SwitchToCutoutWithAlphaIfTransparentTexture = SwitchToCutoutWithAlphaIfTransparentTexture;
            mat.SpecularAmount = SpecularAmount;
            mat.SpecularMetal = SpecularMetal;
            // SpecularSize is copied as is, so a converted material keeps the legacy value even
            // though Material's own default is 0.
            mat.SpecularSize = SpecularSize;
            mat.MainTexAmount = MainTexAmount;
            mat.MainTexGain = MainTexGain;
            mat.MainTex_Angle = MainTex_Angle;
            mat.BumpAmount = BumpAmount;
            mat.ReflectAmount = ReflectAmount;
            mat.ReflectMetal = ReflectMetal;
            mat.ReflectByAngle = ReflectByAngle;
            mat.OpacityStyle = OpacityStyle;
            mat.ReflectGlossiness = ReflectGlossiness;
            mat.Opacity = Opacity;
            mat.Color = Color;
            mat.ConceptualColor = ConceptualColor;
            mat.EmissionColor = EmissionColor;
            mat.Tint = Tint;
            mat.MainTex_ScaleAndOffset = MainTex_ScaleAndOffset;
            mat.MainTex_UVRotationCenter = MainTex_UVRotationCenter;
            mat.MainTex = MainTex;
            mat.BumpMap = BumpMap;
            // RawJson is not carried over, so the new material starts with it null.
            return mat;
        }

        /// <summary>
        /// Copies the key and every serialized field but not RawJson; a null mat throws
        /// NullReferenceException at the first line.
        /// </summary>
        public void Init(LegacyMaterial mat)
        {
            Id = mat.Id;
            Name = mat.Name;
            MaterialSource = mat.MaterialSource;
            Mode = mat.Mode;
            Cull = mat.Cull;
            IsAnimatedWater = mat.IsAnimatedWater;
            SwitchToCutoutWithAlphaIfTransparentTexture = mat.SwitchToCutoutWithAlphaIfTransparentTexture;
            SpecularAmount = mat.SpecularAmount;
            SpecularMetal = mat.SpecularMetal;
            SpecularSize = mat.SpecularSize;
            MainTexAmount = mat.MainTexAmount;
            MainTexGain = mat.MainTexGain;
            MainTex_Angle = mat.MainTex_Angle;
            BumpAmount = mat.BumpAmount;
            ReflectAmount = mat.ReflectAmount;
            ReflectMetal = mat.ReflectMetal;
            ReflectByAngle = mat.ReflectByAngle;
            OpacityStyle = mat.OpacityStyle;
            ReflectGlossiness = mat.ReflectGlossiness;
            Opacity = mat.Opacity;
            Color = mat.Color;
            ConceptualColor = mat.ConceptualColor;
            EmissionColor = mat.EmissionColor;
            Tint = mat.Tint;
            MainTex_ScaleAndOffset = mat.MainTex_ScaleAndOffset;
            MainTex_UVRotationCenter = mat.MainTex_UVRotationCenter;
            MainTex = mat.MainTex;
            BumpMap = mat.BumpMap;
        }
    }

    /// <summary>
    /// Same settings as LegacyMaterial with a Guid key; the two classes must keep matching fields
    /// for ConvertToNewMaterial to stay complete.
    /// </summary>
    [JsonObject]
    public class Material
    {
        public const string DefaultName = "<Unnamed>";

        [JsonIgnore]
        public string RawJson;

        /// <summary>
        /// Set by Init(mode) from Guid.NewGuid(), so each new instance gets its own key unless
        /// MaterialJson or Init(mat) replaces it.
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }
        public string Name { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SourceType MaterialSource;

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public BlendModePortable Mode;

        public int Cull = 2;
        public bool IsAnimatedWater = false;
        public bool SwitchToCutoutWithAlphaIfTransparentTexture = false;
        public float SpecularAmount = 0f;
        /// <summary>
        /// Defaults to 0 here, while LegacyMaterial defaults to 0.5; only materials built directly,
        /// not converted ones, start at 0.
        /// </summary>
        public float SpecularSize = 0f;
        public float SpecularMetal = 0f;
        public float MainTexAmount = 1f;
        public float MainTex_Angle = 0f;
        public float MainTexGain = 1.0f;
        public float BumpAmount = 0f;
        public float ReflectAmount = 0f;
        public float ReflectMetal = 0f;
        public float ReflectByAngle = 0f;
        public float Opacity = 1f;
        public float OpacityStyle = 0f;
        public float ReflectGlossiness = 0f;
        public Color Color = Color.White;
        public Color ConceptualColor = Color.White;
        public Color EmissionColor = Color.Black;
        public Color Tint = Color.White;
        public Vec2 MainTex_UVRotationCenter = new Vec2(0.5f, 0.5f);
        public Vec4 MainTex_ScaleAndOffset = new Vec4(1f, 1f, 0f, 0f);
        public Texture MainTex = null;
        public Texture BumpMap = null;

        [JsonIgnore]
        public string MaterialJson
        {
            get
            {
                try
                {
                    // Output includes the Guid Id in Json.NET's standard string form and enums as
                    // names, so the same text can be fed back through the setter.
                    return JsonConvert.SerializeObject(this);
                }
                catch (Exception e)
                {
                    Logger.LogError($"[MaterialClass] Unable to serialize material. {e}");
                }
                return null;
            }
            set
            {
                // Same failure behavior as LegacyMaterial: a JSON error propagates, and "null"
                // input throws in Init.
                Init(JsonConvert.DeserializeObject<Material>(value));
            }
        }

        protected string Data
        {
            get
            {
                try
                {
                    return RawJson;
                }
                catch (Exception e)
                {
                    Logger.LogError($"[MaterialClass] Unable to serialize material RawJson. {e}");
                }
                return null;
            }
            set
            {
                RawJson = value;
            }
        }

        public Material()
		{
            // Both constructors end in Init, so a new Material always has a fresh Guid, the
            // default name and a Generic source.
            Init(BlendModePortable.Opaque);
		}

        public Material(BlendModePortable mode = BlendModePortable.Opaque)
		{
            Init(mode);
		}

        /// <summary>
        /// Like LegacyMaterial's Init(mode), touches only these four members and leaves the
        /// rendering settings as they are.
        /// </summary>
        public void Init(BlendModePortable mode = BlendModePortable.Opaque)
        {
            Id = Guid.NewGuid();
            Name = DefaultName;
            MaterialSource = SourceType.Generic;
            Mode = mode;
        }
		
		/// <summary>
		/// Overwrites the Guid too, so after MaterialJson is set the instance takes the key from
		/// the JSON rather than keeping its own.
		/// </summary>
		public void Init(Material mat)
		{
            Id = mat.Id;
            Name = mat.Name;
            MaterialSource = mat.MaterialSource;
            Mode = mat.Mode;
            Cull = mat.Cull;
            IsAnimatedWater = mat.IsAnimatedWater;
            SwitchToCutoutWithAlphaIfTransparentTexture = mat.SwitchToCutoutWithAlphaIfTransparentTexture;
            SpecularAmount = mat.SpecularAmount;
            SpecularMetal = mat.SpecularMetal;
            SpecularSize = mat.SpecularSize;
            MainTexAmount = mat.MainTexAmount;
            MainTexGain = mat.MainTexGain;
            MainTex_Angle = mat.MainTex_Angle;
            BumpAmount = mat.BumpAmount;
            ReflectAmount = mat.ReflectAmount;
            ReflectMetal = mat.ReflectMetal;
            ReflectByAngle = mat.ReflectByAngle;
            OpacityStyle = mat.OpacityStyle;
            ReflectGlossiness = mat.ReflectGlossiness;
            Opacity = mat.Opacity;
            Color = mat.Color;
            ConceptualColor = mat.ConceptualColor;
            EmissionColor = mat.EmissionColor;
            Tint = mat.Tint;
            MainTex_ScaleAndOffset = mat.MainTex_ScaleAndOffset;
            MainTex_UVRotationCenter = mat.MainTex_UVRotationCenter;
            MainTex = mat.MainTex;
            BumpMap = mat.BumpMap;
        }
    }
}
