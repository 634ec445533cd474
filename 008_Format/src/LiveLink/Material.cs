/*
 * Describes a material as a flat set of public fields, with SQLite keying it by Id.
 * Newtonsoft.Json serializes it opt-out, so every public field and property goes into the JSON
 * unless marked JsonIgnore. MaterialJson turns the instance into JSON and back, and loading copies
 * every field into the existing object through Init(Material). Init with a blend mode gives a
 * fresh identity, default name and source, and leaves the other fields untouched.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using WelmeTor.Format.Resources.Geometry;
using WelmeTor.Format;
using static WelmeTor.Format.Source;
using SQLite;

namespace WelmeTor.LiveLink
{
	[JsonObject(MemberSerialization.OptOut)]
	public class Material
	{
		public const string DefaultName = "<Unnamed>";

		/// <summary>
		/// Left out of the JSON and not copied by Init(Material).
		/// </summary>
		[JsonIgnore] public string RawJson;
		
	    [PrimaryKey]
		public Guid Id { get; set; }
		public string Name { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public Types MaterialSource;

		public int Cull = 2;
		[JsonConverter(typeof(StringEnumConverter))]
		public Format.Resources.BlendModePortable Mode;
		public bool IsAnimatedWater = false;
		public bool SwitchToCutoutWithAlphaIfTransparentTexture = false;
		public float SpecularAmount = 0;
		public float SpecularSize = 0;
		public float SpecularMetal = 0;
		public float MainTexAmount = 1;
		public float MainTexGain = 1;
		public float MainTex_Angle = 0;
		public float BumpAmount = 1;
		public float ReflectAmount = 0;
		public float ReflectMetal = 0;
		public float ReflectByAngle = 0;
		public float OpacityStyle = 0;
		public float ReflectGlossiness = 0;
		public float Opacity = 1;
		public Color Color = Color.white;
		public Color ConceptualColor = Color.white;
		public Color EmissionColor = Color.black;
		public Color Tint = Color.white;
		public Vector2 MainTex_UVRotationCenter = new Vector2(0.5f, 0.5f);
		public Vector4 MainTex_ScaleAndOffset = new Vector4(1, 1, 0, 0);
		public Texture MainTex;
		public Texture BumpMap;

		[JsonIgnore]
		public string MaterialJson
		{
			get
			{
				try
				{
					// Any serialization failure is swallowed and reported as null.
					return JsonConvert.SerializeObject(this);
				}
				catch (Exception _)
				{
					// ignored
				}
				return null;
			}
			set
			{
				// Deserializes into a temporary Material and copies its fields into this one, Id
				// included, leaving RawJson unchanged. A JSON null gives a null Material, and the
				// copy then throws.
				Init(JsonConvert.DeserializeObject<Material>(value));
			}
		}

        /// <summary>
        /// Protected accessor over RawJson.
        /// </summary>
        protected string Data
        {
            get
            {
                try
                {
                    return RawJson;
                }
                catch (Exception _)
                {
                    // ignored
                }
                return null;
            }
            set
            {
                RawJson = value;
            }
        }

		/// <summary>
		/// new Material() binds to this constructor because C# ranks the optional-parameter one
		/// lower; both end at the Opaque default.
		/// </summary>
		public Material() 
		{
			Init(Format.Resources.BlendModePortable.Opaque);
		}

		public Material(Format.Resources.BlendModePortable mode = Format.Resources.BlendModePortable.Opaque)
		{
			Init(mode);
		}

		public void Init(Format.Resources.BlendModePortable mode = Format.Resources.BlendModePortable.Opaque)
		{
			// Every call creates a new Guid, so running Init again gives the material a new
			// identity.
			Id = Guid.NewGuid();
			Name = DefaultName;
			MaterialSource = Types.Generic;

			Mode = mode;
		}

		public void Init(Material mat)
		{
			// The source's Id is taken too, so this instance shares its key with mat.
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
			// Textures are shared by reference, not cloned, so changes to one Texture show in both
			// materials.
			MainTex = mat.MainTex;
			BumpMap = mat.BumpMap;
		}
	}
}
