/*
 * Holds an older material record keyed by a random int Id, with shading, texture and blend
 * settings as public members that Json.NET serializes in opt-out mode and SQLite stores under that
 * Id. MaterialJson turns the object into JSON and back: its setter deserializes into a fresh
 * LegacyMaterial and copies every setting across through Init(LegacyMaterial).
 * ConvertToNewMaterial copies the same settings onto a Material and gives it a Guid in place of
 * the int Id. RawJson is left out of the JSON and is not carried by either copy.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace WelmeTor.Common.IMF
{
    [JsonObject(MemberSerialization.OptOut)]
    public class LegacyMaterial
    {
        #region Fields

        public const string DefaultName = "<Unnamed>";

        public int Cull = 2;
        
        /// <summary>
        /// Defaults to 0.5 here, while Material leaves SpecularSize at 0; ConvertToNewMaterial
        /// copies the value across, so a converted material keeps 0.5 unless it was changed.
        /// </summary>
        public float SpecularSize = .5f;

        public float MainTexAmount = 1f;
        public float MainTexGain = 1f;

        public float Opacity = 1f;

        public Color Color = Color.White;

        public Color ConceptualColor = Color.White;

        public Color EmissionColor = Color.Black;

        public Color Tint = Color.White;

        public Vec2 MainTex_UVRotationCenter = new Vec2(0.5f, 0.5f);
        public Vec4 MainTex_ScaleAndOffset = new Vec4(1f, 1f, 0, 0);

        #endregion Fields

        #region Properties

        /// <summary>
        /// SQLite table key; Init(mode) fills it from rand.Next(), so it is a non-negative int
        /// below int.MaxValue, and Init(LegacyMaterial) overwrites it with the source's Id.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Left out of JSON because its getter serializes this object, so including it would make
        /// serialization call itself without end.
        /// </summary>
        [JsonIgnore]
        public string MaterialJson
        {
            get
            {
                try
                {
                    // On failure the error is logged and null is returned instead of throwing.
                    return JsonConvert.SerializeObject(this);
                }
                catch (Exception e)
                {
                    Logger.LogError(
                        $"[MaterialClass] Unable to serialize material. {e}");
                }

                return null;
            }

            // Json.NET builds the temporary object through the parameterless constructor, which
            // draws a random Id that any Id in the JSON then replaces, so JSON without an Id
            // leaves this object with a fresh random one. A JSON null yields null and Init then
            // throws.
            set => Init(JsonConvert.DeserializeObject<LegacyMaterial>(value));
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
                    Logger.LogError(
                        $"[MaterialClass] Unable to serialize material RawJson. {e}");
                }

                return null;
            }
            set => RawJson = value;
        }

        #region RevitLookup members

        /// <summary>
        /// Excluded from JSON, so whatever is stored here or through Data does not round-trip
        /// through MaterialJson.
        /// </summary>
        [JsonIgnore]
        public string RawJson;

        /// <summary>
        /// Written as the enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SourceType MaterialSource = SourceType.Generic;

        [JsonConverter(typeof(StringEnumConverter))]
        public BlendModePortable Mode;

        public bool IsAnimatedWater;

        public bool SwitchToCutoutWithAlphaIfTransparentTexture;

        public float SpecularAmount;

        public float SpecularMetal;

        public float MainTex_Angle;

        public float BumpAmount;

        public float ReflectAmount;

        public float ReflectMetal;

        public float ReflectByAngle;

        public float OpacityStyle;

        public float ReflectGlossiness;

        public Texture MainTex;

        public Texture BumpMap;

        #endregion RevitLookup members

        #endregion Properties

        #region Constructors

        public LegacyMaterial() => Init(BlendModePortable.Opaque);

        public LegacyMaterial(BlendModePortable mode = BlendModePortable.Opaque) => Init(mode);
        #endregion Constructors

        #region Member methods

        /// <summary>
        /// Resets only Id, Name, MaterialSource and Mode; every other setting keeps its current
        /// value, which after construction is its field initializer.
        /// </summary>
        public void Init(BlendModePortable mode = BlendModePortable.Opaque)
        {
            // Seeded from a new Guid's hash so each call draws from its own seed.
            Random rand = new Random(Guid.NewGuid().GetHashCode());
            this.Id = rand.Next();
            Name = DefaultName;
            MaterialSource = SourceType.Generic;
            Mode = mode;
        }

        public IMF.Material ConvertToNewMaterial(Guid? id = null)
        {
            var newMat = new IMF.Material(Mode);
            // Uses the caller's Guid when given, otherwise a new one; the int Id is not carried
            // over.
            newMat.Id = id ?? Guid.NewGuid();
            newMat.Name = this.Name;
            newMat.MaterialSource = this.MaterialSource;
            newMat.Mode = this.Mode;
            newMat.Cull = this.Cull;
            newMat.IsAnimatedWater = this.IsAnimatedWater;
            newMat.SwitchToCutoutWithAlphaIfTransparentTexture = this.SwitchToCutoutWithAlphaIfTransparentTexture;
            newMat.SpecularAmount = this.SpecularAmount;
            newMat.SpecularMetal = this.SpecularMetal;
            newMat.SpecularSize = this.SpecularSize;
            newMat.MainTexAmount = this.MainTexAmount;
            newMat.MainTexGain = this.MainTexGain;
            newMat.MainTex_Angle = this.MainTex_Angle;
            newMat.BumpAmount = this.BumpAmount;
            newMat.ReflectAmount = this.ReflectAmount;
            newMat.ReflectMetal = this.ReflectMetal;
            newMat.ReflectByAngle = this.ReflectByAngle;
            newMat.OpacityStyle = this.OpacityStyle;
            newMat.ReflectGlossiness = this.ReflectGlossiness;
            newMat.Opacity = this.Opacity;
            newMat.Color = this.Color;
            newMat.ConceptualColor = this.ConceptualColor;
            newMat.EmissionColor = this.EmissionColor;
            newMat.Tint = this.Tint;
            newMat.MainTex_ScaleAndOffset = this.MainTex_ScaleAndOffset;
            newMat.MainTex_UVRotationCenter = this.MainTex_UVRotationCenter;
            // MainTex and BumpMap are assigned as they are, with no conversion.
            newMat.MainTex = this.MainTex;
            newMat.BumpMap = this.BumpMap;
            // RawJson is not copied, so the new material starts without it.
            return newMat;
        }

        /// <summary>
        /// Copies every serialized setting, Id and Name included, from mat; RawJson keeps its
        /// current value, and mat must not be null.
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
        #endregion
    }
}
