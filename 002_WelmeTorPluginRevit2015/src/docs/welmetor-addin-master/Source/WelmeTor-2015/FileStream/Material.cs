/*
 * Represents a shading material whose public fields Newtonsoft.Json serializes, with enums written
 * as names, and whose Id makes it a SQLite row. MaterialJson links the two: reading it serializes
 * the whole object, and assigning it parses a Material and copies that material's fields onto this
 * one through Init(Material). A new material gets a fresh Id, the default name, the Generic source
 * and the given blend mode, and every other field keeps its initializer value.
 */
using System;
using WelmeTor.FileStream.MaterialConverter;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeTor.FileStream
{

    [JsonObject(MemberSerialization.OptOut)]
    public class Material
    {

        public const string DefaultName = "<Unnamed>";

        [WelmeTor.SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Marked JsonIgnore so that serializing the object does not read this property again; a
        /// serialization failure yields null instead of throwing.
        /// </summary>
        [JsonIgnore]
        public string MaterialJson
        {
            get
            {
                try
                {
                    return JsonConvert.SerializeObject(this);
                }
                catch (Exception)
                {
                    // Ignore
                }
                return null;
            }
            set
            {
                // The parsed object is temporary: Init copies its values, its Id included, onto
                // this instance. A value that fails to parse throws here, because nothing catches
                // the error.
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
                catch (Exception)
                {
                    // Ignore
                }
                return null;
            }
            set
            {
                RawJson = value;
            }
        }

        /// <summary>
        /// RawJson is left out of the JSON output and is not copied by Init(Material).
        /// </summary>
        [JsonIgnore]
        public string RawJson;

        [JsonConverter(typeof(StringEnumConverter))]
        public SourceType MaterialSource; //For json shader serialization, default is "Generic" value.

        [JsonConverter(typeof(StringEnumConverter))]
        public BlendModePortable Mode;
        public Int32 Cull = 2;
        public float MainTexAmount = 1.0f;
        public float MainTexGain = 1.0f;
        public bool IsAnimatedWater = false;
        public bool SwitchToCutoutWithAlphaIfTransparentTexture = false;
        public float SpecularAmount;
        public float SpecularSize;
        public float SpecularMetal;
        public float MainTex_Angle;
        public float BumpAmount;
        public float ReflectAmount;
        public float ReflectMetal;
        public float ReflectByAngle;
        public float OpacityStyle; 
        public float ReflectGlossiness;
        public float Opacity = 1.0f;

        public Color Color = Color.white;
        public Color ConceptualColor = Color.white;
        public Color EmissionColor = Color.black;
        public Color Tint = Color.white;

        public Vector2 MainTex_UVRotationCenter = new Vector2(0.5f, 0.5f);
        public Vector4 MainTex_ScaleAndOffset = new Vector4(1.0f, 1.0f, 0.0f, 0.0f);

        public Texture MainTex;
        public Texture BumpMap;


        public Material() : this(BlendModePortable.Opaque) { }
        public Material(BlendModePortable mode = BlendModePortable.Opaque)
        {
            Init(mode);
        }

        /// <summary>
        /// Resets only the id, name, source and mode; called on an existing material, it leaves
        /// every other field as it was.
        /// </summary>
        public void Init(BlendModePortable mode = BlendModePortable.Opaque)
        {
            Id = Guid.NewGuid();
            Name = DefaultName;
            MaterialSource = SourceType.Generic;
            Mode = mode;
        }

        /// <summary>
        /// Copies field by field rather than replacing the object, so existing references to this
        /// Material stay valid; MainTex and BumpMap are assigned straight from the source.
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
