/*
 * Converts a source material's JSON property data into a WelmeTorMaterialData.
 * ConvertMaterialToWelmeTorMaterialData dispatches to one builder per Source.Types value and then
 * composes the final name. Every builder reads values through tolerant Get* helpers, which return
 * a fallback and report through optional static log callbacks instead of throwing.
 * CreateRevitShader goes deepest: it lazily builds reverse schema maps that turn generic_* names
 * into each schema's own keys, infers a schema when none is named, and walks nested texture and
 * tile objects recursively. UV transforms and mortar grids that one texture slot cannot hold are
 * encoded into the texture filename behind TextureFilenameSeparator.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using WelmeTor.Json;
using WelmeTor.Format.Resources.Geometry;

namespace WelmeTor.Format.Resources
{
	/// <summary>
	/// The instance holds the Revit schema maps and the id being converted; the value readers are
	/// static, and logging goes through two static callbacks shared by every instance.
	/// </summary>
	public class MaterialConverterDebug
	{
		/// <summary>
		/// Delimiter placed before the image name and before each encoded tran or tile suffix in
		/// parsed Revit texture names. It is a public static field, so changing it at runtime
		/// changes every name produced afterwards.
		/// </summary>
		public static string TextureFilenameSeparator = "-F__";

		/// <summary>
		/// Per schema: schema-specific property key → generic_* name. Built by CreateSchemaMaps and
		/// used only to derive RevitSchemaMapsRev.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> RevitSchemaMaps;
		/// <summary>
		/// Per schema: generic_* name → schema-specific key, consumed through MapName. Null until
		/// the first CreateRevitShader call, which builds both maps.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> RevitSchemaMapsRev;

		// Modded for the ability to alert in Unity
		public static Action<string> DebugLogCallback = null;
		/// <summary>
		/// Receives warning-level messages, such as a missing material or the fixed debug-id trace;
		/// when null they are dropped, just as with DebugLogCallback.
		/// </summary>
		public static Action<string> DebugLogWarningCallback = null;

		/// <summary>
		/// Float wrappers over System.Math, which takes doubles; each widens its inputs and narrows
		/// the result back to float.
		/// </summary>
		private static float Pow(float f, float f2) => (float) System.Math.Pow((double) f, (double)f2);
		private static float Sqrt(float f) => (float)System.Math.Sqrt((double)f);
		/// <summary>
		/// Returns mi below the range and ma above it; a NaN fails both comparisons and comes back
		/// unchanged, so Clamp01(NaN) is still NaN.
		/// </summary>
		private static float Clamp(float f, float mi, float ma) => f < mi ? mi : (f > ma ? ma : f);
		private static float Clamp01(float f) => Clamp(f, 0.0f, 1f);

		/// <summary>
		/// Forwards to DebugLogCallback only when one is set; with no callback, every warning from
		/// the Get* helpers and the builders is silently dropped.
		/// </summary>
		private static void DebugLog(string v)
		{
			if ( DebugLogCallback != null )
				DebugLogCallback(v);
		}
		private static void DebugLogWarning(string v)
		{
			if (DebugLogWarningCallback != null)
				DebugLogWarningCallback(v);
		}

		/// <summary>
		/// Maps the flag to Transparent or Opaque only; Cutout never comes from here, so
		/// CreateRevitShader and CreateFBXShader choose it themselves.
		/// </summary>
		public static BlendModePortable BlendModeFromTransparent(bool transparent) => transparent ? BlendModePortable.Transparent : BlendModePortable.Opaque;

		/// <summary>
		/// Linear ramp from 0 at a to 1 at b, clamped at both ends: Linstep(60, 100, 80) = 20 / 40
		/// = 0.5. With a equal to b and x equal to both, it divides zero by zero and yields NaN.
		/// </summary>
		public static float Linstep(float a, float b, float x) => (x < a) ? 0.0f : (x > b) ? 1.0f : (x - a) / (b - a);

		/// <summary>
		/// Translates a generic_* name into the schema's own key via a reverse map; a null map, or
		/// a name the map lacks, passes through unchanged. With the HardwoodSchema reverse map
		/// generic_glossiness becomes glossiness, while common_Tint_color on a Prism map, which has
		/// no such entry, stays common_Tint_color.
		/// </summary>
		private string MapName(System.Collections.Generic.Dictionary<string, string> map, string name) => map != null && map.ContainsKey(name) ? map[name] : name;

		/// <summary>
		/// Turns 0–255 channels into linear values with a plain 2.2 power and alpha 1: 220 gives
		/// (220/255)^2.2 ≈ 0.8627^2.2 ≈ 0.72.
		/// </summary>
		private Color sRGBToLinear(int r, int g, int b) => new Color(Pow((float)r / (float)255.0, (float)2.2), Pow((float)g / (float)255.0, (float)2.2), Pow((float)b / (float)255.0, (float)2.2), (float)1.0);
		/// <summary>
		/// A property counts as present only when the JsonObject reports it as neither missing nor
		/// empty; every getter below tests this before it reads.
		/// </summary>
		private static bool ValidProperty(JsonObject m, string name) => !m.IsNullOrEmpty(name);

		// Get maybe float or string from revit material data (stored like { Value = n, ... })
		private static string GetRevitString(JsonObject m, string name, string fallback)
		{
			string result = fallback;
			try
			{
				// Values for the GetRevit* helpers are wrapped as { name: { Value: ... } }, so the
				// outer entry must be an object with a present Value; otherwise the fallback is
				// returned. A conversion exception inside the try is logged and also leaves the
				// fallback.
				if (ValidProperty(m, name) && m[name].IsObject && ValidProperty(m[name].AsObject, "Value"))
				{
					result = m[name]["Value"].AsValue.StringValue;
				}
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("Warning: GetRevitString() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
			}

			return result;
		}

		private static float GetRevitFloat(JsonObject m, string name, float fallback)
		{
			float result = fallback;
			try
			{
				// Same wrapped shape as GetRevitString, read as a number and narrowed to float.
				// Callers use fallbacks such as -1 for metal_type to tell an absent property from
				// a real value.
				if (ValidProperty(m, name) && m[name].IsObject && ValidProperty(m[name].AsObject, "Value"))
				{
					result = (float)m[name]["Value"].AsValue.FloatValue;
				}
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("Warning: GetRevitFloat() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
			}

			return result;
		}

		// Get maybe float or string or color or vec3
		private static float GetFloat(JsonObject m, string name, float fallback)
		{
			float result = fallback;
			try
			{
				// Unlike the GetRevit* helpers, reads the property directly as a value; any
				// exception from the conversion is logged and the fallback is returned.
				if (ValidProperty(m, name))
				{
					result = (float)m[name].AsValue.FloatValue;
				}
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("Warning: GetFloat() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
			}

			return result;
		}

		private static bool GetBool(JsonObject m, string name, bool fallback)
		{
			bool result = fallback;
			try
			{
				// Reads a plain boolean; CreateArchiCADShader is its only caller, for the two
				// texture alpha flags, and a conversion exception leaves the fallback.
				if (ValidProperty(m, name))
				{
					result = (bool)m[name].AsValue.BoolValue;
				}
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("Warning: GetBool() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
			}

			return result;
		}

		private static string GetString(JsonObject m, string name, string fallback)
		{
			string result = fallback;
			try
			{
				// Callers pass "" as the fallback and then treat "" as no texture, so an absent
				// key and an empty string behave the same.
				if (ValidProperty(m, name))
				{
					result = m[name].AsValue.StringValue;
				}
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("Warning: GetString() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
			}

			return result;
		}


		/// <summary>
		/// Reads a color stored as an object with red, green, blue and alpha fields and scales each
		/// of them, alpha included, by premul. A missing channel defaults to 1 before scaling, so
		/// with premul 1/255 the object {red:255, green:0, blue:0} without alpha gives (1, 0, 0,
		/// 1/255). An absent property returns the fallback untouched.
		/// </summary>
		private static Color GetColorWithLabels(JsonObject m, string name, Color fallback, float premul = 1.0f)
		{
			Color result = fallback;

			try
			{
				JsonObject c = ValidProperty(m, name) ? m[name].AsObject : null;
				if (c != null)
				{
					result.r = MaterialConverterDebug.GetFloat(c, "red", 1.0f) * premul;
					result.g = MaterialConverterDebug.GetFloat(c, "green", 1.0f) * premul;
					result.b = MaterialConverterDebug.GetFloat(c, "blue", 1.0f) * premul;
					result.a = MaterialConverterDebug.GetFloat(c, "alpha", 1.0f) * premul;
				}
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("Warning: GetColorWithLabels() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
			}

			return result;


		}
		/// <summary>
		/// Reads a color stored as a JSON array of three or four numbers: RGB is multiplied by
		/// premul and then raised to 1/gamma, while alpha is only multiplied by premul. With premul
		/// 1/255 and gamma 2.2, [255, 128, 0] becomes (1, 0.502^(1/2.2) ≈ 0.73, 0, 1). Passing
		/// gamma 1 skips the curve, as the Generic color reads in CreateRevitShader do.
		/// </summary>
		private static Color GetColor(JsonObject m, string name, Color fallback, float premul = 1.0f, float gamma = 2.2f)
		{
			Color result = fallback;

			try
			{
				if (ValidProperty(m, name) && m[name].IsArray)
				{
					JsonArray data = m[name].AsArray;
					if (data.Count == 3)
					{
						Vector3 cn = data.AsVector3;
						// With three entries alpha is fixed at 1, whatever premul is.
						result = new Color(Pow(cn.X * premul, 1.0f / gamma), Pow(cn.Y * premul, 1.0f / gamma), Pow(cn.Z * premul, 1.0f / gamma), 1);
					}
					else
					{/* implied: if (data.Count == 4) */
						// Any count other than three lands here and is read as a Vector4; if that
						// conversion throws, the exception is logged and the fallback kept.
						Vector4 cna = data.AsVector4;
						result = new Color(Pow(cna.X * premul, 1.0f / gamma), Pow(cna.Y * premul, 1.0f / gamma), Pow(cna.Z * premul, 1.0f / gamma), cna.W * premul);
					}
				}
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("Warning: GetColor() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
			}

			return result;
		}

		/// <summary>
		/// Returns the array only when it has exactly three entries; other lengths, non-arrays and
		/// absent keys all give the fallback. Used for the scale and origin offset of
		/// GetObjTexture.
		/// </summary>
		private static Vector3 GetVector3(JsonObject m, string name, Vector3 fallback)
		{
			Vector3 result = fallback;
			try
			{
				if (ValidProperty(m, name) && m[name].IsArray)
				{
					JsonArray data = m[name].AsArray;
					if (data.Count == 3)
					{
						Vector3 vec3 = data.AsVector3;
						result = new Vector3(vec3.X, vec3.Y, vec3.Z);
					}
				}
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("Warning: Getvec() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
			}

			return result;
		}

		/// <summary>
		/// Intermediate result for one Revit texture node, carried up through the tile recursion.
		/// Fields hold raw values while parsing; only the root node's result goes through
		/// invertScale before it is returned, and that root's scale and offset end up in
		/// MainTex_ScaleAndOffset.
		/// </summary>
		private class TextureMapData
		{
			/// <summary>
			/// Scale along U and V from RealWorldScaleX/Y; they stay 0 when
			/// ReadRevitTextureSizeAndOffset finds no known key prefix.
			/// </summary>
			public float scaleU;
			public float scaleV;
			/// <summary>
			/// Offsets from RealWorldOffsetX/Y; at the root, invertScale later multiplies them by
			/// the inverted scale.
			/// </summary>
			public float offsetU;
			public float offsetV;

			/// <summary>
			/// Rotation from the WAngle key, copied to MainTex_Angle unchanged.
			/// </summary>
			public float angle;
			/// <summary>
			/// Gain from unifiedbitmap_RGBAmount for images, 1 for the placeholder, and copied up
			/// from the child for tiles; ends up as MainTexGain.
			/// </summary>
			public float colorGain;

			/// <summary>
			/// Texture filename, possibly carrying suffixes after TextureFilenameSeparator for a
			/// relative UV transform and one tile grid per tile level.
			/// </summary>
			public string imageName;
		}

		/// <summary>
		/// Overload that falls back to white; used for the tint color.
		/// </summary>
		private static Color GetRevitColor(JsonObject m, string name)
		{
			return MaterialConverterDebug.GetRevitColor(m, name, Color.white);
		}
		/// <summary>
		/// Reads a color stored as { name: { Value: [r, g, b] or [r, g, b, a] } } and raises RGB to
		/// 1/2.2; alpha passes through, or is 1 for three entries. Value [0.5, 0.5, 0.5] gives
		/// about (0.73, 0.73, 0.73, 1). A Value that is not an array keeps the fallback.
		/// </summary>
		private static Color GetRevitColor(JsonObject m, string name, Color fallback)
		{
			Color result = fallback;
			try
			{
				if (MaterialConverterDebug.ValidProperty(m, name) && MaterialConverterDebug.ValidProperty(m[name].AsObject, "Value") && m[name]["Value"].IsArray)
				{
					if (m[name]["Value"].AsArray.Count == 3)
					{
						Vector3 c = m[name]["Value"].AsArray.AsVector3;
						result = new Color(MaterialConverterDebug.Pow(c.X, 1.0f / 2.2f), MaterialConverterDebug.Pow(c.Y, 1.0f / 2.2f), MaterialConverterDebug.Pow(c.Z, 1.0f / 2.2f), 1);
					}
					else
					{/* implied: if (m[name]["Value"].AsArray.Count == 4) */
						Vector4 ca = m[name]["Value"].AsArray.AsVector4;
						result = new Color(MaterialConverterDebug.Pow(ca.X, 1.0f / 2.2f), MaterialConverterDebug.Pow(ca.Y, 1.0f / 2.2f), MaterialConverterDebug.Pow(ca.Z, 1.0f / 2.2f), ca.W);
					}
				}
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("Warning: GetRevitColor() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
			}

			return result;
		}

		private static float Rsmul(float x, float curve) => curve * x / (2 * curve * x - curve - x + 1);

		/// <summary>
		/// Fills in a fixed preset instead of reading the material's own water properties: light
		/// blue at 0.7 opacity, strong glossy reflection, a slight cyan tint, and a bump texture
		/// with the main texture switched off. IsAnimatedWater marks the result; CreateRevitShader
		/// returns right after calling this and reports the material as transparent.
		/// </summary>
		private void CreateWaterShader(WelmeTorMaterialData outMaterial)
		{
			outMaterial.Color = new Color(0.5f, 0.8f, 1, 1);
			outMaterial.ConceptualColor = outMaterial.Color;
			outMaterial.Opacity = 0.7f;
			outMaterial.ReflectAmount = 0.88f;
			outMaterial.ReflectGlossiness = 0.92f;
			outMaterial.Tint = new Color(0.93f, 1.0f, 1.0f, 1);
			// The bump texture is referenced by the fixed name waves-bump-fallback, not taken from
			// the material, and is built with false as its second argument where every other
			// texture here passes true.
			outMaterial.BumpMap = new WelmeTorTextureData("waves-bump-fallback", false, WelmeTorTextureData.TextureType.Bump, "");
			outMaterial.BumpAmount = 1.0f;
			outMaterial.MainTexAmount = 0.0f;

			outMaterial.IsAnimatedWater = true;
		}

		// Helper for extracting paths from Revit Materials - Evaluates path as far as possible
		private JsonObject RevitAccessPath(JsonObject m, List<string> li)
		{
			// Descends one key at a time and returns the object at the end of the path, or null as
			// soon as a key is missing. The wildcard "*" steps into an object's single child
			// whatever its key, so a path like name / ConnectedValues / * / Value reaches a
			// connected asset without knowing its id.
			JsonObject t = m;
			foreach (string key in li)
			{
				// The wildcard applies only when exactly one child exists; with zero or several
				// children the code falls through to look up a literal "*" key, which fails unless
				// such a key exists and so ends the walk with null.
				if (key == "*" && t.Count == 1)
				{
					t = t.ElementAt(0).Value.AsObject;
				}
				else if (t.ContainsKey(key))
				{
					t = t[key].AsObject;
				}
				else
					return null;

			}

			return t;
		}

		// Try to recurse into nested "tile_BrickColor" objects and parse the texture map.
		private TextureMapData RevitParseTextureMap(JsonObject obj, string name, int debugId = -1)
		{
			// Entry point for the recursion: the null tileRootInfo marks this node as the root,
			// and the wasTile result is discarded.
			bool wasTile;
			return RevitParseTextureMapRec(obj, name, debugId, null, out wasTile);
		}
		
		/// <summary>
		/// Parses one node of a possibly nested texture tree. A plain bitmap node yields its image
		/// name, scale, offset and gain. A tile node, one with tile_BrickColor, reads its own
		/// scale, recurses into its single connected child, and folds the child's name plus any
		/// relative UV transform and mortar grid into its own imageName. tileRootInfo is the
		/// outermost tile's data, passed down so every level is expressed relative to it.
		/// </summary>
		private TextureMapData RevitParseTextureMapRec(JsonObject obj, string name, int debugId, TextureMapData tileRootInfo, out bool wasTile)
		{
			TextureMapData texInfo = null;

			// If tileRootInfo is null, we've been called externally.
			bool isRoot = (tileRootInfo == null);

			// wasTile also tells the parent whether this child was itself a tile, in which case
			// its imageName already carries its own encodings and gets no further prefix.
			wasTile = ValidProperty(obj, "tile_BrickColor");
			if (!wasTile)
			{
				string imageName = "";

				try
				{
					// A missing bitmap key is caught and logged with currentlyConvertingId;
					// imageName stays "" and the node is dropped below.
					imageName = (string)obj["unifiedbitmap_Bitmap"]["Value"].AsValue.StringValue;
				}
				catch
				{
					MaterialConverterDebug.DebugLog("Missing unifiedbitmap_Bitmap key for " + name + " " + currentlyConvertingId);
				}

				// Couldn't find a bitmap image
				if (imageName == "")
				{
					// Returning null lets a tile parent substitute its placeholder and makes
					// RevitLookForTextureMap report no texture.
					return null;
				}

				texInfo = new TextureMapData();
				// Scale, offset and angle stay raw here and are inverted only if this node turns
				// out to be the root.
				ReadRevitTextureSizeAndOffset(obj, texInfo, name);
				texInfo.colorGain = (float)obj["unifiedbitmap_RGBAmount"]["Value"].AsValue.FloatValue;
				texInfo.imageName = imageName;
			}
			else // wasTileProperty 
			{
				TextureMapData childTexInfo = null;
				bool childWasTile = false;
				// Path to the one asset connected to the tile's brick color slot; null when the
				// slot is absent or has several connections.
				JsonObject child = RevitAccessPath(obj, new List<string> { "tile_BrickColor", "ConnectedValues", "*", "Value" });

				// Could be null, or point to one of the image or 'tile' materials
				texInfo = new TextureMapData();
				ReadRevitTextureSizeAndOffset(obj, texInfo, name);

				// The first tile reached becomes the root for all deeper levels; nested tiles keep
				// the outer root because tileRootInfo is already set when they run.
				if (isRoot)
					tileRootInfo = texInfo;
				if (child != null)
					childTexInfo = RevitParseTextureMapRec(child, name, debugId, tileRootInfo, out childWasTile);
				// Placeholder when the tile has no usable child image: it copies the root scale
				// and keeps zero offsets, so with a non-zero root scale the relative transform
				// below is (1, 1, 0, 0), no tran suffix is added, and the name is just the
				// separator plus NO_TEXTURE_SOURCE.
				if (childTexInfo == null)
				{
					childWasTile = false;
					childTexInfo = new TextureMapData();
					childTexInfo.scaleU = tileRootInfo.scaleU;
					childTexInfo.scaleV = tileRootInfo.scaleV;
					childTexInfo.colorGain = 1.0f;
					childTexInfo.imageName = "NO_TEXTURE_SOURCE";
				}

				// For images (childWasTile == false) save the UV transform relative to the tile root with the filename
				if (!childWasTile)
				{
					// Images get the separator prefixed to their name; a child that was itself a
					// tile already carries its own encoding and is left as is.
					childTexInfo.imageName = TextureFilenameSeparator + childTexInfo.imageName;

					// Relative UV transform of the image inside the root tile, built from raw, not
					// yet inverted values: scale ratio root/child and child offset over root
					// scale. Root scaleU 24 with child scaleU 12 and child offsetU 6 gives X = 2
					// and Z = 0.25.
					Vector4 tileMatrix = new Vector4(tileRootInfo.scaleU / childTexInfo.scaleU, tileRootInfo.scaleV / childTexInfo.scaleV, childTexInfo.offsetU / tileRootInfo.scaleU, childTexInfo.offsetV / tileRootInfo.scaleV);

					// Only a transform that differs from identity (scale 1, offset 0) is encoded,
					// so an image sized exactly like its root tile keeps a plain name.
					bool wasTransformed = (tileMatrix.X != 1 || tileMatrix.Y != 1 || tileMatrix.Z != 0 || tileMatrix.W != 0);

					if (wasTransformed)
					{
						// Appends a second separator, the word tran and the four numbers in their
						// default float-to-string form, giving for example separator + a.png +
						// separator + "tran 2 2 0.25 0.25".
						childTexInfo.imageName = childTexInfo.imageName + TextureFilenameSeparator + "tran " + tileMatrix.X + " " + tileMatrix.Y + " " + tileMatrix.Z + " " + tileMatrix.W;
					}
				}

				// Copy the image name info up the chain
				texInfo.imageName = childTexInfo.imageName;
				// The tile takes over its child's final name and gain, so once the recursion
				// unwinds the root's imageName starts with the innermost image and collects each
				// level's suffixes outward.
				texInfo.colorGain = childTexInfo.colorGain;

				float BrickLength = 1.0f / 12.0f; // Revit internal size is inch-denominated .. convert to feet
				// Only half of each gap value is used, on top of the conversion in the line above.
				float tile_GapBias = 0.5f;

				// Counts default to 1 and gaps to 0 when absent, so a tile without gap keys never
				// gets a tile suffix.
				float tile_HorizontalCount = MaterialConverterDebug.GetRevitFloat(obj, "tile_HorizontalCount", 1);
				float tile_VerticalCount = MaterialConverterDebug.GetRevitFloat(obj, "tile_VerticalCount", 1);
				// Gaps are made relative to the root tile's raw scale: a vertical gap of 0.5 with
				// root scaleU 24 gives 0.5 × 0.5 × (1/12) / 24 ≈ 0.00087.
				float tile_VerticalGap = MaterialConverterDebug.GetRevitFloat(obj, "tile_VerticalGap", 0.0f) * tile_GapBias * BrickLength / tileRootInfo.scaleU;
				float tile_HorizontalGap = MaterialConverterDebug.GetRevitFloat(obj, "tile_HorizontalGap", 0.0f) * tile_GapBias * BrickLength / tileRootInfo.scaleV;
				// Mortar color defaults to fully transparent black; its alpha is the switch for
				// the tile suffix below.
				Color tile_MortarColor = MaterialConverterDebug.GetRevitColor(obj, "tile_MortarColor", new Color(0, 0, 0, 0));

				// With a visible mortar gap, encode the tile grid in the texture filename
				if (tile_VerticalGap != 0 || tile_HorizontalGap != 0)
				{
					// Both a non-zero gap and a mortar alpha other than 0 are needed; otherwise
					// the tile passes on its child's name unchanged.
					if (tile_MortarColor.a != 0)
					{
						// Scale of this tile relative to the root; for the root itself both
						// components are 1.
						Vector2 tile_scale = new Vector2(texInfo.scaleU / tileRootInfo.scaleU, texInfo.scaleV / tileRootInfo.scaleV);

						// After the separator and "tile " come ten space-separated numbers in
						// fixed order: vertical gap, horizontal gap, mortar r g b a, the two
						// counts divided by the relative scale, and two relative offsets.
						texInfo.imageName = texInfo.imageName + TextureFilenameSeparator
								+ "tile " // tile grid modifier texture filename suffix

								+ tile_VerticalGap * tile_scale.X + " " + tile_HorizontalGap * tile_scale.Y + " "
								+ tile_MortarColor.r + " " + tile_MortarColor.g + " " + tile_MortarColor.b + " " + tile_MortarColor.a + " "

								// Inverted tile scale
								+ tile_VerticalCount * (1.0f / tile_scale.X) + " " + tile_HorizontalCount * (1.0f / tile_scale.Y) + " "

								+ tile_scale.X * texInfo.offsetU / tileRootInfo.scaleU + " "
								+ tile_scale.Y * texInfo.offsetV / tileRootInfo.scaleV;
					}
				}
			}

			// Invert the root scale
			if (isRoot)
				invertScale(texInfo);
			

			return texInfo;
		}

		/// <summary>
		/// Chooses the key family by which RealWorldScaleX key exists, texture_ first and
		/// unifiedbitmap_ second. When neither exists, a warning is logged and all five fields keep
		/// their defaults of 0.
		/// </summary>
		private void ReadRevitTextureSizeAndOffset(JsonObject obj, TextureMapData outData, string debugName)
		{
			// discover which Revit material key prefix is used
			string unifiedBitmapPrefix = "";
			if (ValidProperty(obj, "texture_RealWorldScaleX"))
				unifiedBitmapPrefix = "texture_";
			else if (ValidProperty(obj, "unifiedbitmap_RealWorldScaleX"))
				unifiedBitmapPrefix = "unifiedbitmap_";
			else
				MaterialConverterDebug.DebugLog("Warning, unexpected material prefix: " + debugName + " (skipping scaling and rotation parameters)");

			if (unifiedBitmapPrefix != "")
			{
				// Only RealWorldScaleX is checked when choosing the prefix; the other four keys
				// are read under the same prefix without their own presence checks.
				outData.scaleU = (float)obj[unifiedBitmapPrefix + "RealWorldScaleX"]["Value"].AsValue.FloatValue;
				outData.scaleV = (float)obj[unifiedBitmapPrefix + "RealWorldScaleY"]["Value"].AsValue.FloatValue;
				outData.offsetU = (float)obj[unifiedBitmapPrefix + "RealWorldOffsetX"]["Value"].AsValue.FloatValue;
				outData.offsetV = (float)obj[unifiedBitmapPrefix + "RealWorldOffsetY"]["Value"].AsValue.FloatValue;
				outData.angle = (float)obj[unifiedBitmapPrefix + "WAngle"]["Value"].AsValue.FloatValue;
			}
		}

		/// <summary>
		/// Turns each raw scale into its reciprocal, then multiplies each offset by that new
		/// reciprocal, so the scale must be inverted first. scaleU 24 with offsetU 6 becomes scaleU
		/// 1/24 ≈ 0.0417 and offsetU 0.25.
		/// </summary>
		private void invertScale(TextureMapData t) { t.scaleU = 1.0f / t.scaleU; t.scaleV = 1.0f / t.scaleV; t.offsetU = t.scaleU * t.offsetU; t.offsetV = t.scaleV * t.offsetV; }

		private string debugRevitUVMatrix(TextureMapData t)
		{
			return (1.0f / t.scaleU) + " "
				+ (1.0f / t.scaleV) + " "

				+ (t.offsetU / t.scaleU) + " "
				+ (t.offsetV / t.scaleV);

		}
		private Vector4 toRevitUVMatrix(TextureMapData t)
		{
			return new Vector4((1.0f / t.scaleU), (1.0f / t.scaleV), t.offsetU / t.scaleU, t.offsetV / t.scaleV);

		}

		/// <summary>
		/// Follows property / ConnectedValues / single child / Value and parses what it finds;
		/// returns null when no single connected asset exists or the parse yields nothing.
		/// </summary>
		private TextureMapData RevitLookForTextureMap(JsonObject m, string name, int debugId = -1)
		{
			// One material may have multiple textures which link to the same name but with a different UV matrix,
			// so the UV transform is encoded into the filename string
			JsonObject texture = RevitAccessPath(m, new List<string> { name, "ConnectedValues", "*", "Value" });

			if (texture != null)
			{
				TextureMapData res = RevitParseTextureMap(texture, name, debugId);
				// A hard-coded id turns on warning-level logging for that one material; it affects
				// only the log, not the returned data.
				if (debugId == 8129811)
				{
					if (texture != null)
					{
						MaterialConverterDebug.DebugLogWarning("! Yay ! " + debugId + " " + name);
					}
					else
					{
						MaterialConverterDebug.DebugLogWarning("! Noo ! " + debugId + " " + name);
					}
				}
				return res;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Builds the material from data["Appearance"], whose property names depend on the schema.
		/// It resolves the schema, either named or inferred from which keys exist, and selects the
		/// reverse map so generic_* names go through MapName. It then derives transparency,
		/// textures, bump, emission, tint and reflection in a fixed order, where later
		/// schema-specific blocks overwrite earlier values. Materials with no usable schema fall
		/// back to data["Generic"], water returns a preset, and isTransparent is assigned on every
		/// return path.
		/// </summary>
		private void CreateRevitShader(WelmeTorMaterialData outMaterial, JsonObject data, int id, out bool isTransparent)
		{
			/* 2018+ list of revit materials
				"Plastic - Vinyl"
				"Wood - Hardwood"
				"Stone"
				"Metal - Metal"
				"Masonry - CMU"
				"Glazing"
				"Mirror"
				"Water"
				"Ceramic"
				"Concrete"
				"Metallic Paint"
				"Wall Paint"
			*/

			if (RevitSchemaMapsRev == null)
				CreateSchemaMaps();

			// Reverse map for the resolved schema; it stays null for GenericSchema and unknown
			// types, so MapName then uses the generic_* names verbatim.
			Dictionary<string, string> map = null;

			string revitType = "";
			JsonObject obj = data["Appearance"].AsObject;
			if (obj != null)
			{
				// schema is the quick way to choose the shader & map
				revitType = GetRevitString(obj, "BaseSchema", "NO_SCHEMA_AVALABLE");

				// otherwise autodetect based on properties
				if (revitType == "NO_SCHEMA_AVALABLE")
				{
					// Inference picks the first schema whose own diffuse key is present. Every map
					// built in CreateSchemaMaps has a generic_diffuse entry, so the indexer finds
					// one for each schema. Different schemas can resolve to the same key
					// (WaterSchema uses diffuse_color, and MetalSchema lists it too), so the
					// inferred schema then depends on the enumeration order of RevitSchemaMapsRev.
					foreach ( KeyValuePair<string, Dictionary < string, string >> t in RevitSchemaMapsRev )
					{
						if (ValidProperty(obj, t.Value["generic_diffuse"]))
						{
							revitType = t.Key;
							break;
						}
					}

					// Schema-independent checks, tried only when the loop found nothing:
					// glazing_reflectance, then metal_color, then generic_diffuse.
					if (revitType == "NO_SCHEMA_AVALABLE" && ValidProperty(obj, "glazing_reflectance"))
						revitType = ("GlazingSchema");

					if (revitType == "NO_SCHEMA_AVALABLE" && ValidProperty(obj, "metal_color"))
						revitType = ("MetalSchema");

					if (revitType == "NO_SCHEMA_AVALABLE" && ValidProperty(obj, "generic_diffuse"))
						revitType = ("GenericSchema");

					// Both branches log every Appearance key. With nothing inferred, revitType
					// keeps its marker value, has no map, and the Generic fallback below takes
					// over.
					if (revitType == "NO_SCHEMA_AVALABLE")
						DebugLog("NO_SCHEMA_AVALABLE " + revitType + " " + id + " failed to infer material type " + string.Join("\n", obj.Select(x => x.Key).ToArray()));

					else
						DebugLog("Fallback found: revitType inferred to be " + revitType + "\n" + string.Join("\n", obj.Select(x => x.Key).ToArray()));
				}
				
				// No worries if this is not found - we fall back to Generic
				map = RevitSchemaMapsRev.ContainsKey(revitType) ? RevitSchemaMapsRev[revitType] : null;
			}

			// If the revit material is not found, we fall back to the Generic data.
			if (obj == null || (map == null && revitType != "GenericSchema"))
			{
				// Reached when Appearance is missing, or when the schema has no map and is not
				// GenericSchema: reads data["Generic"] instead and returns early.
				obj = data["Generic"].AsObject;

				if (obj != null)
				{
					DebugLog("Using Generic fallback " + id);


					// Transparency 0.25 gives opacity 0.75 and Transparent blending; exactly 0
					// keeps the material opaque.
					float opacity = 1.0f - GetFloat(obj, "Transparency", 0.0f);
					outMaterial.Init(MaterialConverterDebug.BlendModeFromTransparent(opacity != 1.0f));
					// The Generic color array is only rescaled, since premul is 1/255 and gamma 1:
					// [255, 128, 0] gives (1, 0.502, 0, 1). The default is yellow.
					outMaterial.Color = GetColor(obj, "Color", new Color(1, 1, 0, 1), 1.0f / 255.0f, 1.0f);
					outMaterial.ConceptualColor = outMaterial.Color;
					outMaterial.Opacity = opacity;
					isTransparent = opacity != 1.0f;
					outMaterial.ReflectAmount = 0.0f;
					outMaterial.MaterialSource = Source.Types.Revit;
				}
				else
				{
					// With no Generic object either, the result is solid red and opaque, with no
					// texture or reflection values set here.
					outMaterial.Init(BlendModePortable.Opaque);
					outMaterial.Color = new Color(1, 0, 0, 1);
					outMaterial.ConceptualColor = outMaterial.Color;
					outMaterial.EmissionColor = Color.black;
					outMaterial.MaterialSource = Source.Types.Revit;
					isTransparent = false;
					DebugLog("Generic fallback failed " + id);
				}

				return;
			}

			// Water skips every property read below; the preset alone decides its look.
			if (revitType == "WaterSchema")
			{
				CreateWaterShader(outMaterial);
				isTransparent = true;
				return;
			}

			float transparency = 0;
			// A transparency texture takes priority; the constant transparency is read only
			// without one. isTranspMap records that the map came from the transparency slot,
			// because transparencyMapData may be filled from perforations below instead.
			TextureMapData transparencyMapData = RevitLookForTextureMap(obj, MapName(map, "generic_transparency"));
			bool isTranspMap = false;
			if (transparencyMapData != null)
			{
				isTranspMap = true;
			}
			else
			{
				// When no transparency map exists, Revit supports constant transparency
				transparency = GetRevitFloat(obj, MapName(map, "generic_transparency"), 0);
			}

			// Some material types are always transparent
			bool alwaysTransparent = (revitType == "GlazingSchema" || revitType == "SolidGlassSchema");

			// Without a transparency map, metal perforations act as cutout map
			if (transparencyMapData == null)
			{
				// The perforation key passes through MapName unchanged, because no schema map
				// built here translates metal_perforations_shader.
				transparencyMapData = RevitLookForTextureMap(obj, MapName(map, "metal_perforations_shader"));
			}

			// Transparent blending comes from glazing or solid glass, or from a constant
			// transparency above 0; a map alone does not set it.
			bool transparent = (alwaysTransparent || transparency > 0);

			// Cutout is chosen only when a transparency or perforation map exists and the material
			// is otherwise opaque; a transparent material with a map stays Transparent.
			BlendModePortable mode = (transparencyMapData != null && !transparent) ? BlendModePortable.Cutout : (MaterialConverterDebug.BlendModeFromTransparent(transparent));

			// Initialize shader settings.
			outMaterial.Init(mode);

			// The material id passed here only affects the debug log in RevitLookForTextureMap.
			TextureMapData diffuseMap = RevitLookForTextureMap(obj, MapName(map, "generic_diffuse"), id);
			WelmeTorTextureData diffuseTex = null;

			if (diffuseMap != null || transparencyMapData != null)
			{
				// Use the diffuse map's UV setting, or the transparency map's if there is no diffuse map
				TextureMapData textureForMap = ((diffuseMap != null) ? diffuseMap : transparencyMapData);
				// These are the root's inverted scale and offset from the texture parse; when both
				// maps exist, the diffuse map's transform wins.
				outMaterial.MainTex_ScaleAndOffset = new Vector4(textureForMap.scaleU, textureForMap.scaleV, textureForMap.offsetU, textureForMap.offsetV);
				outMaterial.MainTex_Angle = textureForMap.angle;
			}

			if (diffuseMap != null)
			{
				diffuseTex = new WelmeTorTextureData(diffuseMap.imageName, true);
				outMaterial.MainTex = diffuseTex;

				// Image fade defaults to 1 when the schema has no fade value.
				outMaterial.MainTexAmount = diffuseTex == null ? 0 : GetRevitFloat(obj, MapName(map, "generic_diffuse_image_fade"), 1.0f);
				outMaterial.MainTexGain = diffuseMap.colorGain;
			}
			else
			{
				outMaterial.MainTexAmount = 0.0f;
			}

			// Color is read from the same generic_diffuse key as the texture; when that key's
			// Value is not an array, GetRevitColor keeps white.
			Color diffuseColor = MaterialConverterDebug.GetRevitColor(obj, MapName(map, "generic_diffuse"), Color.white);

			float Revit_Reflectivity = GetRevitFloat(obj, MapName(map, "generic_reflectivity_at_0deg"), 0);
			float Revit_Glossiness = GetRevitFloat(obj, MapName(map, "generic_glossiness"), 0.95f);
			float reflectivity = Revit_Reflectivity;
			// -1 marks specularity and highlight size as not yet set; nothing between here and the
			// end assigns them, so both are derived from reflectivity and glossiness there.
			float Revit_Specularity = -1.0f;
			float specularSize = -1.0f;

			// generic_is_metal feeds both metal factors; the metal_type block below sets both to
			// 1.
			outMaterial.ReflectMetal = GetRevitFloat(obj, MapName(map, "generic_is_metal"), 0.0f);
			outMaterial.SpecularMetal = GetRevitFloat(obj, MapName(map, "generic_is_metal"), 0.0f);

			// Mirrors start at full reflectivity, but a later ceramic, metal, glass or hardwood
			// block can still change it.
			if (revitType == "MirrorSchema")
				reflectivity = 1.0f;

			// Opacity comes from the constant transparency only; a transparency map does not
			// change it.
			float finalOpacity = 1.0f - transparency;
			if (alwaysTransparent)
			{
				// Glass opacity is scaled by the raw 0° reflectivity times 0.8, so a glass with
				// reflectivity 0.5 starts at 0.4.
				finalOpacity *= (Revit_Reflectivity * 0.8f);
			}

			// Remap opacity into something more usable
			float min_t = 0.1f;
			// Non-zero opacity is squeezed into 0.1..1 as o × 0.9 + 0.1, while exactly 0 stays 0.
			// Transparency 0.5 gives 0.5 × 0.9 + 0.1 = 0.55; the glass value 0.4 above gives 0.46.
			finalOpacity = finalOpacity == 0.0f ? 0.0f : finalOpacity * (1.0f - min_t) + min_t;
			outMaterial.Opacity = finalOpacity;
			isTransparent = transparent;

			{
				// Bump comes from the schema's bump map, otherwise from a literal
				// metal_pattern_shader texture. mayHaveBump records which source was used, so the
				// amount is read from the matching key: metal_pattern_height, or the mapped
				// generic_bump_amount.
				bool mayHaveBump = false;
				TextureMapData bumpMap = RevitLookForTextureMap(obj, MapName(map, "generic_bump_map"));
				if ( bumpMap == null )
				{
					mayHaveBump = true;
					bumpMap = RevitLookForTextureMap(obj, "metal_pattern_shader");
				}

				if (bumpMap != null)
				{
					WelmeTorTextureData tex = new WelmeTorTextureData(bumpMap.imageName, true, WelmeTorTextureData.TextureType.Bump);
					outMaterial.BumpMap = tex;

					if ( mayHaveBump )
						outMaterial.BumpAmount = GetRevitFloat(obj, "metal_pattern_height", 0.0f);
					else
						outMaterial.BumpAmount = GetRevitFloat(obj, MapName(map, "generic_bump_amount"), 0.0f);
				}
				else
				{
					outMaterial.BumpAmount = 0.0f;
				}
			}

			#region EMISSION

			// Luminance is compressed with a square root and scaled by 0.015 × 8 = 0.12: a
			// luminance of 100 gives √100 × 0.12 = 1.2, and 0 gives no emission.
			float emissionLuminence = GetRevitFloat(obj, MapName(map, "generic_self_illum_luminance"), 0);
			emissionLuminence = Sqrt(emissionLuminence) * 0.015f;

			// Bigger decimal value = brighter color when in realtime
			emissionLuminence *= 8.0f;

			// The filter color defaults to black, so emission appears only when the material
			// carries a filter color array.
			outMaterial.EmissionColor = (float)emissionLuminence * MaterialConverterDebug.GetRevitColor(obj, MapName(map, "generic_self_illum_filter_map"), Color.black);
			#endregion

			Color activeTint = Color.white;
			// Tint is read only when the toggle property is present and non-zero; otherwise Tint
			// stays white.
			if (GetRevitFloat(obj, MapName(map, "common_Tint_toggle"), 0) != 0)
			{
				activeTint = MaterialConverterDebug.GetRevitColor(obj, MapName(map, "common_Tint_color"));
			}

			#region metal ceramic etc

			// ceramic_type and metal_type use -1 as absent, so these blocks run only for materials
			// that carry the key at all. ceramic_application selects one of three fixed glossiness
			// and reflectivity pairs; any other value keeps the earlier ones.
			float ceramic_type = GetRevitFloat(obj, "ceramic_type", -1);
			if (ceramic_type != -1)
			{
				float ceramic_application = GetRevitFloat(obj, "ceramic_application", 0);

				if (ceramic_application == 0)
				{
					Revit_Glossiness = 0.97f;
					reflectivity = 0.3f;
				}
				else if (ceramic_application == 1)
				{
					Revit_Glossiness = 0.6f;
					reflectivity = 0.15f;
				}
				else if (ceramic_application == 2)
				{
					Revit_Glossiness = 0.20f;
					reflectivity = 0.0f;
				}
			}

			// metal_type multiplies the diffuse color by a fixed linearized color, or by the
			// material's own metal_color for type 1, and sets reflectivity; metal_finish, default
			// 3, then picks glossiness. Types 1 and 7 force finish 3. A metal_type outside 0..7
			// keeps diffuse and reflectivity but still sets finish glossiness and both metal
			// factors.
			float metal_type = GetRevitFloat(obj, "metal_type", -1);
			if (metal_type != -1)
			{
				float metal_finish = GetRevitFloat(obj, "metal_finish", 3);

				if (metal_type == 0)
				{
					// sRGBToLinear(220, 220, 220) is about (0.72, 0.72, 0.72).
					diffuseColor *= sRGBToLinear(220, 220, 220);
					reflectivity = 0.75f;
				}
				else if (metal_type == 1)
				{
					// metal_color goes through GetRevitColor and so gets the 1/2.2 power, while
					// the fixed colors go through sRGBToLinear.
					diffuseColor *= MaterialConverterDebug.GetRevitColor(obj, "metal_color", Color.white);
					reflectivity = 0.9f;
					metal_finish = 3;
				}
				else if (metal_type == 2)
				{
					diffuseColor *= sRGBToLinear(230, 230, 230);
					reflectivity = 0.97f;
				}
				else if (metal_type == 3)
				{
					diffuseColor *= sRGBToLinear(245, 184, 142);
					reflectivity = 0.96f;
				}
				else if (metal_type == 4)
				{
					diffuseColor *= sRGBToLinear(240, 218, 127);
					reflectivity = 0.96f;
				}
				else if (metal_type == 5)
				{
					diffuseColor *= sRGBToLinear(198, 179, 145);
					reflectivity = 0.75f;
				}
				else if (metal_type == 6)
				{
					diffuseColor *= sRGBToLinear(220, 220, 220);
					reflectivity = 0.9f;
				}
				else if (metal_type == 7)
				{
					diffuseColor *= sRGBToLinear(220, 220, 220);
					reflectivity = 0.9f;
					metal_finish = 3;
				}

				// Finish 0, 1, 2 and 3 give glossiness 0.97, 0.85, 0.6 and 0.3; any other value is
				// logged and leaves 1.0.
				float finishGlossiness = 1.0f;
				if (metal_finish == 0)
					finishGlossiness = 0.97f;
				else if (metal_finish == 1)
					finishGlossiness = 0.85f;
				else if (metal_finish == 2)
					finishGlossiness = 0.6f;
				else if (metal_finish == 3)
					finishGlossiness = 0.3f;
				else
					DebugLog("Unexpected metal_finish " + metal_finish);

				Revit_Glossiness = finishGlossiness;
				outMaterial.ReflectMetal = 1.0f;
				outMaterial.SpecularMetal = 1.0f;
			}

			// Glass overrides reflectivity and glossiness after the ceramic and metal blocks, so
			// those blocks cannot change a glazing or solid glass result; SolidGlassSchema also
			// sets ReflectByAngle.
			if (alwaysTransparent)
			{
				reflectivity = 0.98f;
				outMaterial.OpacityStyle = 0.4f;
				if (revitType == "SolidGlassSchema")
					outMaterial.ReflectByAngle = 0.84f;
				Revit_Glossiness = 0.92f;
			}

			if (transparencyMapData != null)
			{
				outMaterial.Cull = 0; // no backface culling for open faces
				// Replaces the MainTex set from the diffuse map: the transparency or perforation
				// image becomes the main texture, typed Transparency when it came from the
				// transparency slot and Cutout otherwise, with the diffuse image name, or "", as
				// companion. Backface culling is turned off just before.
				outMaterial.MainTex = new WelmeTorTextureData(transparencyMapData.imageName, true, isTranspMap ? WelmeTorTextureData.TextureType.Transparency : WelmeTorTextureData.TextureType.Cutout, (diffuseMap == null ? "" : diffuseMap.imageName));

				// Fade is read again with default 1 even without a diffuse map, replacing the 0
				// set earlier.
				outMaterial.MainTexAmount = GetRevitFloat(obj, MapName(map, "generic_diffuse_image_fade"), 1);
			}

			// Hardwood finish adds up to 0.2 reflectivity: finish 0 adds 0.2 × (3/3) = 0.2, while
			// finish 3 or more adds 0. Reflectivity 0.9 with finish 0 sums to 1.1 and is clamped
			// to 1.
			float hardwood_finish = GetRevitFloat(obj, "hardwood_finish", -1);
			if (hardwood_finish != -1)
			{
				reflectivity = Clamp01(reflectivity + 0.2f * Clamp01((3 - hardwood_finish) / 3.0f));
			}

			outMaterial.Color = diffuseColor;
			outMaterial.Tint = activeTint;
			outMaterial.ReflectAmount = reflectivity;

			outMaterial.ReflectGlossiness = Revit_Glossiness;

			// Reflectivity 0.5 with glossiness 0.8 gives 3 × 0.5 × (1 + Clamp01(0.2) / 0.4) = 3 ×
			// 0.5 × 1.5 = 2.25; glossiness at or below 0.6 leaves the factor at 1.
			if (Revit_Specularity == -1)
				Revit_Specularity = 3.0f * reflectivity * (1.0f + Clamp01((Revit_Glossiness - 0.6f)) / 0.4f);

			// Highlight size shrinks with glossiness: 0.8 gives 0.35 × 0.2 + 0.1 = 0.17, and
			// glossiness 1 gives 0.1.
			if (specularSize == -1)
				specularSize = 0.35f * (1.0f - Revit_Glossiness) + 0.1f;

			outMaterial.SpecularAmount = Revit_Specularity;
			outMaterial.SpecularSize = specularSize;

			#endregion

			outMaterial.MaterialSource = Source.Types.Revit;

			// ConceptualColor comes from the Generic block's color when present, with the same
			// 1/255 scaling as the fallback, regardless of the appearance color computed above.
			JsonObject obj2 = data["Generic"].AsObject;
			if (obj2 != null)
			{
				outMaterial.ConceptualColor = GetColor(obj2, "Color", new Color(1f, 1f, 0f, 1f), 1f / 255.0f, 1f);
			}
			else
			{
				outMaterial.ConceptualColor = outMaterial.Color;
			}
			// ConvertMaterialToWelmeTorMaterialData later appends this parenthesized schema name
			// after the id and material name.
			outMaterial.Name = "(" + revitType + ")";
		}

		/// <summary>
		/// Reads a flat property set: mat.opacity as the first array element, tex.file, and
		/// clr.diffuse as an RGB array used without scaling or gamma. An exception aborts the rest
		/// of the setup and writes its message into Name; the source is still tagged Generic.
		/// </summary>
		private void CreateGenericShader(WelmeTorMaterialData outMaterial, JsonObject m, out bool isTransparent)
		{
			isTransparent = false;
			try
			{
				float opac = (MaterialConverterDebug.ValidProperty(m, "mat.opacity") ? (float)m["mat.opacity"].AsArray[0].AsFloatValue : 1);
				BlendModePortable bmp = MaterialConverterDebug.BlendModeFromTransparent(opac != 1f);
				string texFilename = MaterialConverterDebug.GetString(m, "tex.file", "");
				WelmeTorTextureData tex = null;
				if (texFilename != "")
				{
					// PNG detection compares the last three characters case-insensitively; a
					// filename shorter than three characters makes Substring throw, which lands in
					// the catch. An opaque material with a PNG texture gets
					// SwitchToCutoutWithAlphaIfTransparentTexture set.
					bool isPNG = texFilename.Substring(texFilename.Length - 3).ToLower() == "png";
					tex = new WelmeTorTextureData(texFilename, true);
					if (bmp == BlendModePortable.Opaque & isPNG)
						outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
				}

				outMaterial.Init(bmp);
				Color clr = Color.white;
				// clr.diffuse must have at least three entries; alpha is forced to 1.
				JsonArray clrDiffuse = MaterialConverterDebug.ValidProperty(m, "clr.diffuse") ? m["clr.diffuse"].AsArray : null;
				if (clrDiffuse != null)
				{
					clr.r = (float)clrDiffuse[0].AsFloatValue;
					clr.g = (float)clrDiffuse[1].AsFloatValue;
					clr.b = (float)clrDiffuse[2].AsFloatValue;
					clr.a = 1;
				}
				outMaterial.Color = clr;
				outMaterial.ConceptualColor = clr;
				outMaterial.Opacity = opac;
				isTransparent = opac != 1f;
				if (tex != null)
				{
					outMaterial.MainTex = tex;
					outMaterial.MainTexAmount = 1;
				}
				else
				{
					outMaterial.MainTexAmount = 0;
				}
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("Exception " + e.Message + "\n\n" + e.StackTrace);
				outMaterial.Name = e.Message;
			}
			outMaterial.MaterialSource = Source.Types.Generic;
		}

		/// <summary>
		/// Same outline as CreateGenericShader with its own keys: Opacity, Texture, and a labelled
		/// Color object scaled by 1/255. Name is cleared on success, so the composed name from
		/// ConvertMaterialToWelmeTorMaterialData ends in a trailing space.
		/// </summary>
		private void CreateSketchUpShader(WelmeTorMaterialData outMaterial, JsonObject m, out bool isTransparent)
		{
			isTransparent = false;
			try
			{
				float opac = MaterialConverterDebug.GetFloat(m, "Opacity", 1);
				BlendModePortable bmp = MaterialConverterDebug.BlendModeFromTransparent(opac != 1f);
				string texFilename = MaterialConverterDebug.GetString(m, "Texture", "");
				WelmeTorTextureData tex = null;
				if (texFilename != "")
				{
					bool isPNG = texFilename.Substring(texFilename.Length - 3).ToLower() == "png";
					tex = new WelmeTorTextureData(texFilename, true);
					if (bmp == BlendModePortable.Opaque & isPNG)
						outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
				}

				outMaterial.Init(bmp);
				Color clr = MaterialConverterDebug.GetColorWithLabels(m, "Color", Color.white, 1f / 255.0f);
				outMaterial.Color = clr;
				outMaterial.ConceptualColor = clr;
				outMaterial.Opacity = opac;
				isTransparent = opac != 1f;
				if (tex != null)
				{
					outMaterial.MainTex = tex;
					outMaterial.MainTexAmount = 1;
				}
				else
				{
					outMaterial.MainTexAmount = 0;
				}
				outMaterial.Name = "";
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("Exception " + e.Message + "\n\n" + e.StackTrace);
				outMaterial.Name = e.Message;
			}

			outMaterial.MaterialSource = Source.Types.SketchUp;
		}

		/// <summary>
		/// Converts Transparency to opacity, loads the texture with rotation and inverted scale,
		/// chooses reflection by opacity, then calls Init and fills color and opacity. The cutout
		/// flag needs an opaque material whose texture reports both an alpha channel and a
		/// transparent pattern.
		/// </summary>
		private void CreateArchiCADShader(WelmeTorMaterialData outMaterial, JsonObject m, int id, out bool isTransparent)
		{
			isTransparent = false;
			try
			{
				float opac = 1 - MaterialConverterDebug.GetFloat(m, "Transparency", 0);
				BlendModePortable bmp = MaterialConverterDebug.BlendModeFromTransparent(opac != 1f);
				string textureName = MaterialConverterDebug.GetString(m, "TextureName", "");
				WelmeTorTextureData tex = null;
				if (textureName != "")
				{
					bool transparentPattern = MaterialConverterDebug.GetBool(m, "IsTransparentPattern", false);
					bool alpha = MaterialConverterDebug.GetBool(m, "HasAlphaChannel", false);
					tex = new WelmeTorTextureData(textureName, true);
					if (bmp == BlendModePortable.Opaque & alpha & transparentPattern)
						outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
					
					outMaterial.MainTex_Angle = MaterialConverterDebug.GetFloat(m, "TextureRotation", 0);
					// Texture scale is inverted, so ScaleX 2 gives 0.5. Only X and Y of
					// MainTex_ScaleAndOffset are written; the offsets keep their values.
					outMaterial.MainTex_ScaleAndOffset.X = 1.0f / MaterialConverterDebug.GetFloat(m, "ScaleX", 1);
					outMaterial.MainTex_ScaleAndOffset.Y = 1.0f / MaterialConverterDebug.GetFloat(m, "ScaleY", 1);
				}

        // Below 0.7 opacity the reflection values are fixed; otherwise reflection follows
        // Shininess through Linstep, so Shininess 80 gives 0.6 × 0.5 = 0.3, and 60 or less gives
        // 0.
        if (opac < 0.7f)
        {
          outMaterial.ReflectAmount = 0.8f;
          outMaterial.OpacityStyle = 0.5f;
          outMaterial.ReflectGlossiness = 0.94f;
        }
        else
        {
          outMaterial.ReflectAmount = 0.6f * Linstep(60, 100, MaterialConverterDebug.GetFloat(m, "Shininess", 0));
          outMaterial.ReflectGlossiness = 0.9f;
        }

        outMaterial.Init(bmp);
				Color clr = Color.white;
				// DiffuseColor is an RGB array used as is; alpha is forced to 1.
				JsonArray clrDiffuse = MaterialConverterDebug.ValidProperty(m, "DiffuseColor") ? m["DiffuseColor"].AsArray : null;
				if (clrDiffuse != null)
				{
					clr.r = (float)clrDiffuse[0].AsFloatValue;
					clr.g = (float)clrDiffuse[1].AsFloatValue;
					clr.b = (float)clrDiffuse[2].AsFloatValue;
					clr.a = 1;
				}
				outMaterial.Color = clr;
				outMaterial.ConceptualColor = clr;
				outMaterial.Opacity = opac;
				isTransparent = opac != 1f;
				if (tex != null)
				{
					outMaterial.MainTex = tex;
					outMaterial.MainTexAmount = 1;
				}
				else
				{
					outMaterial.MainTexAmount = 0;
				}
				outMaterial.Name = "";
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("CreateArchiCADShader Exception " + e.Message + "\n\n" + e.StackTrace);
				outMaterial.Name = e.Message;
			}

			outMaterial.MaterialSource = Source.Types.SketchUp;
		}

		/// <summary>
		/// Colors use the GetColor defaults, premul 1 and gamma 2.2, so stored channels are raised
		/// to 1/2.2 and 0.5 becomes about 0.73. Reflection follows Shininess through Linstep(60,
		/// 100), the blend mode is assigned directly to Mode without Init, and no texture is read.
		/// </summary>
		private void CreateNavisWorksShader(WelmeTorMaterialData outMaterial, JsonObject m, int id, out bool isTransparent)
		{
			isTransparent = false;
			try
			{
				Color diff = MaterialConverterDebug.GetColor(m, "Diffuse", Color.white);
				Color emi = MaterialConverterDebug.GetColor(m, "Emissive", Color.black);
				float sh = MaterialConverterDebug.GetFloat(m, "Shininess", 0);
				float opac = 1.0f - MaterialConverterDebug.GetFloat(m, "Transparency", 0);

        outMaterial.ReflectAmount = 0.6f * Linstep(60, 100, sh);

				outMaterial.Mode = MaterialConverterDebug.BlendModeFromTransparent(opac != 1f);
				outMaterial.Color = diff;
				outMaterial.ConceptualColor = diff;
				outMaterial.EmissionColor = emi;
				outMaterial.Opacity = opac;
				outMaterial.MainTexAmount = 0;
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("CreateNavisWorksShader Exception " + e.Message + "\n\n" + e.StackTrace);
				outMaterial.Name = e.Message;
			}
		}

		/// <summary>
		/// Settings for one texture slot; GetRhinoTexture defaults them to alpha 1, rotation 0,
		/// repeat 1 and offset 0.
		/// </summary>
		private class RhinoTextureInfo
		{
			public string Filename;
			public float AlphaConstant;
			public float RotationAngle;
			public float UOffset;
			public float URepeat;
			public float VOffset;
			public float VRepeat;
		}

		/// <summary>
		/// Returns null when the slot is absent; a present slot without Filename yields an object
		/// with an empty name, which GetRhinoTextureValid rejects.
		/// </summary>
		private RhinoTextureInfo GetRhinoTexture(JsonObject m, string whichMap)
		{
			RhinoTextureInfo result = null;
			if (MaterialConverterDebug.ValidProperty(m, whichMap))
			{
				m = m[whichMap].AsObject;
				result = new RhinoTextureInfo();
				result.Filename = MaterialConverterDebug.GetString(m, "Filename", "");
				result.AlphaConstant = MaterialConverterDebug.GetFloat(m, "AlphaConstant", 1);
				result.RotationAngle = MaterialConverterDebug.GetFloat(m, "RotationAngle", 0);
				result.URepeat = MaterialConverterDebug.GetFloat(m, "U-Repeat", 1);
				result.VRepeat = MaterialConverterDebug.GetFloat(m, "V-Repeat", 1);
				result.UOffset = MaterialConverterDebug.GetFloat(m, "U-Offset", 0);
				result.VOffset = MaterialConverterDebug.GetFloat(m, "V-Offset", 0);
			}
			return result;
		}
		private bool GetRhinoTextureValid(RhinoTextureInfo rhinoTex)
		{
			return (rhinoTex != null && !string.IsNullOrEmpty(rhinoTex.Filename));
		}
		/// <summary>
		/// Colors are scaled by 1/255 and then raised to 1/2.2, so 128 becomes about 0.73. Textures
		/// come from a Textures object with Bitmap, Bump and Transparency slots. A transparency
		/// texture turns the main texture into a cutout with the diffuse image as companion;
		/// without a diffuse image the cutout is loaded alone and MainTexAmount is 0.
		/// </summary>
		private void CreateRhinoShader(WelmeTorMaterialData outMaterial, JsonObject m, int id, out bool isTransparent)
		{
			isTransparent = false;
			try
			{
				Color diff = MaterialConverterDebug.GetColor(m, "DiffuseColor", Color.white, 1f / 255.0f, 2.2f);
				Color emi = MaterialConverterDebug.GetColor(m, "EmissionColor", Color.black, 1f / 255.0f, 2.2f);
				float refl = MaterialConverterDebug.GetFloat(m, "Reflectivity", 0);
				float tran = MaterialConverterDebug.GetFloat(m, "Transparency", 0);
				float opac = 1f - tran;

				RhinoTextureInfo diffTex = null, bumpTex = null, tranTex = null;
				JsonObject texMaps = (m["Textures"].AsObject);
				if (texMaps != null)
				{
					diffTex = GetRhinoTexture(texMaps, "Bitmap");
					bumpTex = GetRhinoTexture(texMaps, "Bump");
					tranTex = GetRhinoTexture(texMaps, "Transparency");
				}

				if (GetRhinoTextureValid(diffTex))
				{
					if (!GetRhinoTextureValid(tranTex))
					{
						outMaterial.MainTex = new WelmeTorTextureData(diffTex.Filename, true);
					}
					else
					{
						outMaterial.MainTex = new WelmeTorTextureData(tranTex.Filename, true, WelmeTorTextureData.TextureType.Cutout, diffTex.Filename);
					}
					// The diffuse slot's AlphaConstant doubles as the main texture's blend amount.
					outMaterial.MainTexAmount = diffTex.AlphaConstant;
					outMaterial.MainTex_UVRotationCenter = Vector2.Zero;
					outMaterial.MainTex_Angle = diffTex.RotationAngle;
					float uOffset = diffTex.UOffset;
					float vOffset = diffTex.VOffset;
					// Repeats and offsets are copied without inversion, unlike the scale in
					// CreateArchiCADShader.
					outMaterial.MainTex_ScaleAndOffset = new Vector4(diffTex.URepeat, diffTex.VRepeat, uOffset, vOffset); //Scale and Offset
				}
				else
				{
					if (GetRhinoTextureValid(tranTex))
					{
						outMaterial.MainTex = new WelmeTorTextureData(tranTex.Filename, true, WelmeTorTextureData.TextureType.Cutout);
					}
					outMaterial.MainTexAmount = 0;
				}

				// Bump strength is fixed at 1; without a valid bump texture BumpAmount is not
				// touched.
				if (GetRhinoTextureValid(bumpTex))
				{
					outMaterial.BumpMap = new WelmeTorTextureData(bumpTex.Filename, true, WelmeTorTextureData.TextureType.Bump);
					outMaterial.BumpAmount = 1;
				}

				outMaterial.ReflectAmount = refl;
				outMaterial.Mode = MaterialConverterDebug.BlendModeFromTransparent(opac != 1f);
				outMaterial.Color = diff;
				outMaterial.ConceptualColor = diff;
				outMaterial.EmissionColor = emi;
				outMaterial.Opacity = opac;
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("CreateRhinoShader Exception " + e.Message + "\n\n" + e.StackTrace);
				outMaterial.Name = e.Message;
			}
		}

		/// <summary>
		/// Settings for one texture map; only the X and Y components of Scale and OriginOffset are
		/// used, with defaults of one and zero.
		/// </summary>
		private class ObjTextureInfo
		{
			public string Filename;
			public Vector3 Scale;
			public Vector3 OriginOffset;
			public float TextureResolution;
			public float BumpMultiplier;
		}

		private ObjTextureInfo GetObjTexture(JsonObject m, string whichMap)
		{
			ObjTextureInfo result = null;
			if (MaterialConverterDebug.ValidProperty(m, whichMap))
			{
				m = m[whichMap].AsObject;
				result = new ObjTextureInfo();
				result.Filename = MaterialConverterDebug.GetString(m, "Filename", "");
				result.Scale = MaterialConverterDebug.GetVector3(m, "Scale", Vector3.One);
				result.OriginOffset = MaterialConverterDebug.GetVector3(m, "OriginOffset", Vector3.Zero);
				result.TextureResolution = MaterialConverterDebug.GetFloat(m, "TextureResolution", 0);
				result.BumpMultiplier = MaterialConverterDebug.GetFloat(m, "BumpMultiplier", 0);
			}
			return result;
		}
		private bool GetObjTextureValid(ObjTextureInfo ObjTex)
		{
			return (ObjTex != null && !string.IsNullOrEmpty(ObjTex.Filename));
		}
		/// <summary>
		/// AlphaScale is the opacity, and colors are arrays read with premul 1 and gamma 2.2.
		/// Texture slots Kd_Diffuse, bump_Bump and d_Alpha combine as in CreateRhinoShader, with
		/// d_Alpha as the cutout. Reflection is 0.3 times the clamped grayscale of the specular
		/// color, which defaults to gray.
		/// </summary>
		private void CreateObjShader(WelmeTorMaterialData outMaterial, JsonObject m, int id, out bool isTransparent)
		{
			isTransparent = false;
			try
			{
				float opac = MaterialConverterDebug.GetFloat(m, "AlphaScale", 1);
				Color diff = MaterialConverterDebug.GetColor(m, "DiffuseColor", Color.white, 1f, 2.2f);
				Color spec = MaterialConverterDebug.GetColor(m, "SpecularColor", Color.gray, 1f, 2.2f);

				ObjTextureInfo diffTex = null, alphaTex = null, bumpTex = null;
				JsonObject texMaps = (m["Textures"].AsObject);
				if (texMaps != null)
				{
					diffTex = GetObjTexture(texMaps, "Kd_Diffuse");
					bumpTex = GetObjTexture(texMaps, "bump_Bump");
					alphaTex = GetObjTexture(texMaps, "d_Alpha");
				}

				if (GetObjTextureValid(diffTex))
				{
					if (!GetObjTextureValid(alphaTex))
					{
						outMaterial.MainTex = new WelmeTorTextureData(diffTex.Filename, true);
					}
					else
					{
						outMaterial.MainTex = new WelmeTorTextureData(alphaTex.Filename, true, WelmeTorTextureData.TextureType.Cutout, diffTex.Filename);
					}
					outMaterial.MainTexAmount = 1;
					outMaterial.MainTex_ScaleAndOffset = new Vector4(diffTex.Scale.X, diffTex.Scale.Y, diffTex.OriginOffset.X, diffTex.OriginOffset.Y); //Scale and Offset
				}
				else
				{
					if (GetObjTextureValid(alphaTex))
					{
						outMaterial.MainTex = new WelmeTorTextureData(alphaTex.Filename, true, WelmeTorTextureData.TextureType.Cutout);
					}
					outMaterial.MainTexAmount = 0;
				}

				if (GetObjTextureValid(bumpTex))
				{
					outMaterial.BumpMap = new WelmeTorTextureData(bumpTex.Filename, true, WelmeTorTextureData.TextureType.Bump);
					// Bump strength comes from BumpMultiplier, which is 0 when absent.
					outMaterial.BumpAmount = bumpTex.BumpMultiplier;
				}
        
				outMaterial.ReflectAmount = Clamp01(spec.grayscale) * 0.3f;
				outMaterial.Mode = MaterialConverterDebug.BlendModeFromTransparent(opac != 1f);
				outMaterial.Color = diff;
				outMaterial.ConceptualColor = diff;
				outMaterial.Opacity = opac;
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("CreateObjShader Exception " + e.Message + "\n\n" + e.StackTrace);
				outMaterial.Name = e.Message;
			}
		}

		/// <summary>
		/// Colors come from labelled objects with premul 1, so channels are used as stored.
		/// Shininess is divided by 100 and clamped: 50 gives glossiness 0.5, and the default of 1
		/// gives 0.01. Blending is Transparent for opacity other than 1, else Cutout when a
		/// TransparentColor texture exists, else Opaque.
		/// </summary>
		private void CreateFBXShader(WelmeTorMaterialData outMaterial, JsonObject m, int id, out bool isTransparent)
		{
			isTransparent = false;
			try
			{
				outMaterial.Color = GetColorWithLabels(m, "Diffuse", Color.white);
				outMaterial.EmissionColor = GetColorWithLabels(m, "Emissive", Color.black);
				outMaterial.Opacity = Clamp01(GetFloat(m, "Opacity", 1));
				outMaterial.ReflectAmount = 0;
				outMaterial.ReflectGlossiness = Clamp01(GetFloat(m, "Shininess", 1) / 100f);

				string transMap = "";
				JsonObject TransparentColorTextureComp = (ValidProperty(m, "TransparentColor Texture") ? m["TransparentColor Texture"].AsObject : null);
				if (TransparentColorTextureComp != null)
				{
					transMap = GetString(TransparentColorTextureComp, "FileName", "");
				}

				JsonObject texComp = (ValidProperty(m, "Texture") ? m["Texture"].AsObject : null);
				outMaterial.MainTexAmount = 0;
				if (texComp != null)
				{
					string decalMap = GetString(texComp, "FileName", "");
					WelmeTorTextureData fbxTexData = null;
					if (decalMap != "" || transMap != "")
					{
						if (transMap == "")//File only has diffuse 
						{
							fbxTexData = new WelmeTorTextureData(decalMap, true);
						}
						else //file has transmap
						{
							fbxTexData = new WelmeTorTextureData(transMap, true, WelmeTorTextureData.TextureType.Cutout, decalMap);
						}
					}
					outMaterial.MainTex = fbxTexData;
					outMaterial.MainTexAmount = 1;
				}
				else if (transMap != "")
				{
					// With a transparency map but no Texture object, the map is loaded alone as a
					// cutout and MainTexAmount stays 0.
					outMaterial.MainTex = new WelmeTorTextureData(transMap, true, WelmeTorTextureData.TextureType.Cutout);
				}

				JsonObject TextureBumpComp = (ValidProperty(m, "Bump Texture") ? m["Bump Texture"].AsObject : null);
				if (TextureBumpComp != null)
				{
					string texCBump = GetString(TextureBumpComp, "FileName", "");
					if (texCBump != "")
					{
						outMaterial.BumpMap = new WelmeTorTextureData(texCBump, true, WelmeTorTextureData.TextureType.Bump);
						outMaterial.BumpAmount = 1; //default
					}
				}

				outMaterial.Mode = outMaterial.Opacity != 1.0f ? BlendModePortable.Transparent : (transMap == "" ? BlendModePortable.Opaque : BlendModePortable.Cutout);
				outMaterial.ConceptualColor = outMaterial.Color;
			}
			catch (Exception e)
			{
				MaterialConverterDebug.DebugLog("CreateObjShader Exception " + e.Message + "\n\n" + e.StackTrace);
				outMaterial.Name = e.Message;
			}
		}
		/// <summary>
		/// Id of the material being converted, set at the start of each conversion and read only by
		/// the missing-bitmap log in RevitParseTextureMapRec.
		/// </summary>
		private int currentlyConvertingId = -1;

		/// <summary>
		/// Picks the builder for m.Source.Type, then prefixes the name with id and m.Name and
		/// appends the builder's Name unless it is &lt;Unnamed&gt;. id 7 with m.Name Brick and Name
		/// (MasonryCMUSchema) gives "7 Brick (MasonryCMUSchema)". A source type matching none of
		/// the branches leaves outMaterial as passed in, with isTransparent false.
		/// </summary>
		public void ConvertMaterialToWelmeTorMaterialData(int id, WelmeTorMaterialData outMaterial, Material m, out bool isTransparent)
		{
			currentlyConvertingId = id;
			isTransparent = false;
			// A null material becomes an opaque dark gray (0.05) placeholder named with its id,
			// and a warning is logged.
			if (m == null)
			{
				outMaterial.Init(BlendModePortable.Opaque);
				outMaterial.Color = new Color(0.050f, 0.050f, 0.050f, 1);
				outMaterial.ConceptualColor = outMaterial.Color;
				outMaterial.MaterialSource = Source.Types.Generic;
				outMaterial.Name = "null (fallback) " + id;
				DebugLogWarning("WARNING: Material " + (id) + " not found in ConvertMaterialToWelmeTorMaterialData()");
				return;
			}

			if (m.Source.Type == Source.Types.FBX)
			{
				this.CreateFBXShader(outMaterial, m.Data, id, out isTransparent);
				outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
			}
			else if (m.Source.Type == Source.Types.Obj)
			{
				this.CreateObjShader(outMaterial, m.Data, id, out isTransparent);
				outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
			}
			else if (m.Source.Type == Source.Types.Rhino)
			{
				this.CreateRhinoShader(outMaterial, m.Data, id, out isTransparent);
				outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
			}
			else if (m.Source.Type == Source.Types.Navisworks)
			{
				this.CreateNavisWorksShader(outMaterial, m.Data, id, out isTransparent);
				outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
			}
			else if (m.Source.Type == Source.Types.ArchiCAD)
			{
				this.CreateArchiCADShader(outMaterial, m.Data, id, out isTransparent);
				outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
			}
			else if (m.Source.Type == Source.Types.Revit)
			{
				this.CreateRevitShader(outMaterial, m.Data, id, out isTransparent);
				outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);

				// Strip anything after '|' from the bump map texture name
				if (outMaterial.BumpMap != null && !string.IsNullOrEmpty(outMaterial.BumpMap.TextureName) && outMaterial.BumpMap.TextureName.Contains("|"))
				{
					// Keeps only the text before the first '|', so a.png|x becomes a.png; this
					// runs after the texture parser has built the full encoded name.
					outMaterial.BumpMap.TextureName = outMaterial.BumpMap.TextureName.Split('|')[0];
				}

				// Strip anything after '|' from the main texture name
				if (outMaterial.MainTex != null && !string.IsNullOrEmpty(outMaterial.MainTex.TextureName) && outMaterial.MainTex.TextureName.Contains("|"))
				{
					outMaterial.MainTex.TextureName = outMaterial.MainTex.TextureName.Split('|')[0];
				}
			}
			else if (m.Source.Type == Source.Types.SketchUp)
			{
				this.CreateSketchUpShader(outMaterial, m.Data, out isTransparent);
				outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
			}
			else if (m.Source.Type == Source.Types.Generic)
			{
				this.CreateGenericShader(outMaterial, m.Data, out isTransparent);
				outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
			}
		}

		/// <summary>
		/// Builds one dictionary per schema mapping its own property keys to the generic_* names
		/// CreateRevitShader asks for, then inverts each into RevitSchemaMapsRev. Several keys can
		/// name the same generic entry, such as round_corner_radius_map and
		/// round_corner_radius_BOF; the inversion keeps only the first one enumerated.
		/// Dictionary.Add throws on a repeated key, so each schema map may list a key at most once.
		/// </summary>
		private void CreateSchemaMaps()
		{
			RevitSchemaMaps = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();

			RevitSchemaMapsRev = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();

			// The WaterSchema reverse map matters only for schema inference, since water returns
			// its preset before any MapName lookup.
			var map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("water_color_by_object", "color_by_object");
			map.Add("diffuse_color", "generic_diffuse");
			map.Add("water_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("water_reflectivity_at_0deg", "generic_reflectivity_at_0deg");
			map.Add("water_reflectivity_at_90deg", "generic_reflectivity_at_90deg");
			map.Add("water_glossiness", "generic_glossiness");
			map.Add("water_is_metal", "generic_is_metal");
			map.Add("transparency", "generic_transparency");
			map.Add("water_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("water_refraction_index", "generic_refraction_index");
			map.Add("water_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("water_cutout_opacity", "generic_cutout_opacity");
			map.Add("water_backface_cull", "generic_backface_cull");
			map.Add("water_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("water_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("bump_map_asset", "generic_bump_map");
			map.Add("bump_amount", "generic_bump_amount");
			map.Add("reflection_glossy_samples", "generic_reflection_glossy_samples");
			map.Add("refraction_glossy_samples", "generic_refraction_glossy_samples");
			map.Add("water_refl_depth", "generic_refl_depth");
			map.Add("water_refr_depth", "generic_refr_depth");
			map.Add("common_Tint_toggle", "common_Tint_toggle");
			map.Add("common_Tint_color", "common_Tint_color");
			
			RevitSchemaMaps.Add("WaterSchema", map);


			// GlazingSchema lists two keys for generic_diffuse, transmittance_map and refr_color;
			// after inversion only one of them is looked up.
			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("glazing_color_by_object", "color_by_object");
			map.Add("transmittance_map", "generic_diffuse");
			map.Add("refr_color", "generic_diffuse");
			map.Add("glazing_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("glazing_reflectance", "generic_reflectivity_at_0deg");
			map.Add("glazing_reflectivity_at_90deg", "generic_reflectivity_at_90deg");
			map.Add("glazing_glossiness", "generic_glossiness");
			map.Add("glazing_is_metal", "generic_is_metal");
			map.Add("glazing_transparency", "generic_transparency");
			map.Add("glazing_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("glazing_refraction_index", "generic_refraction_index");
			map.Add("glazing_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("glazing_cutout_opacity", "generic_cutout_opacity");
			map.Add("glazing_backface_cull", "generic_backface_cull");
			map.Add("glazing_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("glazing_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("glazing_reflection_glossy_samples", "generic_reflection_glossy_samples");
			map.Add("glazing_refraction_glossy_samples", "generic_refraction_glossy_samples");
			map.Add("glazing_refl_depth", "generic_refl_depth");
			map.Add("glazing_refr_depth", "generic_refr_depth");
			map.Add("common_Tint_toggle", "common_Tint_toggle");
			map.Add("common_Tint_color", "common_Tint_color");
			
			RevitSchemaMaps.Add("GlazingSchema", map);

			// CreateRevitShader also forces reflectivity to 1 for MirrorSchema, after reading the
			// mapped 0° reflectivity.
			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("mirror_color_by_object", "color_by_object");
			map.Add("mirror_tintcolor", "generic_diffuse");
			map.Add("mirror_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("mirror_reflectivity_at_0deg", "generic_reflectivity_at_0deg");
			map.Add("mirror_reflectivity_at_90deg", "generic_reflectivity_at_90deg");
			map.Add("mirror_glossiness", "generic_glossiness");
			map.Add("mirror_is_metal", "generic_is_metal");
			map.Add("mirror_transparency", "generic_transparency");
			map.Add("mirror_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("mirror_refraction_index", "generic_refraction_index");
			map.Add("mirror_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("mirror_cutout_opacity", "generic_cutout_opacity");
			map.Add("mirror_backface_cull", "generic_backface_cull");
			map.Add("mirror_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("mirror_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("mirror_bump_amount", "generic_bump_amount");
			map.Add("mirror_reflection_glossy_samples", "generic_reflection_glossy_samples");
			map.Add("mirror_refraction_glossy_samples", "generic_refraction_glossy_samples");
			map.Add("round_corner_radius_map", "generic_roundcorners_radius");
			map.Add("round_corner_radius_BOF", "generic_roundcorners_radius");
			map.Add("mirror_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials");
			map.Add("mirror_refl_depth", "generic_refl_depth");
			map.Add("common_Tint_toggle", "common_Tint_toggle");
			map.Add("common_Tint_color", "common_Tint_color");
			RevitSchemaMaps.Add("MirrorSchema", map);

			// CeramicSchema puts its pattern map and amount on the generic bump keys; ceramic_type
			// and ceramic_application are read by literal name, not through this map.
			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("ceramic_color_by_object", "color_by_object");
			map.Add("ceramic_color", "generic_diffuse");
			map.Add("ceramic_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("reflectivity_at_0deg", "generic_reflectivity_at_0deg");
			map.Add("reflectivity_at_90deg", "generic_reflectivity_at_90deg");
			map.Add("refl_gloss", "generic_glossiness");
			map.Add("ceramic_is_metal", "generic_is_metal");
			map.Add("ceramic_transparency", "generic_transparency");
			map.Add("ceramic_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("ceramic_refraction_index", "generic_refraction_index");
			map.Add("ceramic_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("ceramic_cutout_opacity", "generic_cutout_opacity");
			map.Add("ceramic_backface_cull", "generic_backface_cull");
			map.Add("ceramic_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("ceramic_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("ceramic_pattern_amount", "generic_bump_amount");
			map.Add("ceramic_pattern_map", "generic_bump_map");
			map.Add("reflection_glossy_samples", "generic_reflection_glossy_samples");
			map.Add("ceramic_refraction_glossy_samples", "generic_refraction_glossy_samples");
			map.Add("ceramic_ao_on", "generic_ao_on");
			map.Add("ceramic_ao_samples", "generic_ao_samples");
			map.Add("ceramic_ao_distance", "generic_ao_distance");
			map.Add("ceramic_ao_details", "generic_ao_details");
			map.Add("round_corner_radius_map", "generic_roundcorners_radius");
			map.Add("round_corner_radius_BOF", "generic_roundcorners_radius");
			map.Add("ceramic_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials");
			map.Add("ceramic_refl_depth", "generic_refl_depth");
			map.Add("common_Tint_toggle", "common_Tint_toggle");
			map.Add("common_Tint_color", "common_Tint_color");
			RevitSchemaMaps.Add("CeramicSchema", map);

			// ConcreteSchema uses brdf_0_degree_refl for 0° reflectivity, as MasonryCMUSchema,
			// PlasticVinylSchema and StoneSchema do.
			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("concrete_color_by_object", "color_by_object");
			map.Add("concrete_color", "generic_diffuse");
			map.Add("concrete_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("brdf_0_degree_refl", "generic_reflectivity_at_0deg");
			map.Add("brdf_90_degree_refl", "generic_reflectivity_at_90deg");
			map.Add("glossiness_asset", "generic_glossiness");
			map.Add("concrete_is_metal", "generic_is_metal");
			map.Add("concrete_transparency", "generic_transparency");
			map.Add("concrete_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("concrete_refraction_index", "generic_refraction_index");
			map.Add("concrete_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("concrete_cutout_opacity", "generic_cutout_opacity");
			map.Add("concrete_backface_cull", "generic_backface_cull");
			map.Add("concrete_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("concrete_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("concrete_bump_amount", "generic_bump_amount");
			map.Add("concrete_bump_map", "generic_bump_map");
			map.Add("concrete_ao_on", "generic_ao_on");
			map.Add("concrete_ao_samples", "generic_ao_samples");
			map.Add("concrete_ao_distance", "generic_ao_distance");
			map.Add("concrete_ao_details", "generic_ao_details");
			map.Add("round_corner_radius_map", "generic_roundcorners_radius");
			map.Add("round_corner_radius_BOF", "generic_roundcorners_radius");
			map.Add("concrete_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials");
			map.Add("concrete_refl_depth", "generic_refl_depth");
			map.Add("reflection_glossy_samples", "generic_reflection_glossy_samples");
			map.Add("common_Tint_toggle", "common_Tint_toggle");
			map.Add("common_Tint_color", "common_Tint_color");
			RevitSchemaMaps.Add("ConcreteSchema", map);

			// DecalAppearanceSchema is the only map that translates generic_self_illum_filter_map,
			// so every other schema reads that emission color under its generic name.
			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("decApp_color_by_object", "color_by_object");
			map.Add("decApp_diffuse", "generic_diffuse");
			map.Add("decApp_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("decApp_reflectivity_at_0deg", "generic_reflectivity_at_0deg");
			map.Add("decApp_reflectivity_at_90deg", "generic_reflectivity_at_90deg");
			map.Add("decApp_glossiness", "generic_glossiness");
			map.Add("decApp_is_metal", "generic_is_metal");
			map.Add("decApp_transparency", "generic_transparency");
			map.Add("decApp_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("decApp_refraction_index", "generic_refraction_index");
			map.Add("decApp_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("decApp_cutout_opacity", "generic_cutout_opacity");
			map.Add("decApp_backface_cull", "generic_backface_cull");
			map.Add("decApp_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("decApp_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("decApp_self_illum_filter_map", "generic_self_illum_filter_map");
			map.Add("decApp_bump_ammount", "generic_bump_amount");
			map.Add("decApp_bump_map", "generic_bump_map");
			map.Add("decApp_reflection_glossy_samples", "generic_reflection_glossy_samples");
			map.Add("decApp_refraction_glossy_samples", "generic_refraction_glossy_samples");
			map.Add("common_Tint_toggle", "common_Tint_toggle");
			map.Add("common_Tint_color", "common_Tint_color");
			RevitSchemaMaps.Add("DecalAppearanceSchema", map);

			// HardwoodSchema has no 0° reflectivity entry, so that value is read under its generic
			// name; hardwood_finish is read literally later.
			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("hardwood_color_by_object", "color_by_object");
			map.Add("hardwood_color", "generic_diffuse");
			map.Add("hardwood_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("glossiness", "generic_glossiness");
			map.Add("hardwood_is_metal", "generic_is_metal");
			map.Add("hardwood_transparency", "generic_transparency");
			map.Add("hardwood_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("hardwood_refraction_index", "generic_refraction_index");
			map.Add("hardwood_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("hardwood_cutout_opacity", "generic_cutout_opacity");
			map.Add("hardwood_backface_cull", "generic_backface_cull");
			map.Add("hardwood_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("hardwood_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("hardwood_imperfections_amount", "generic_bump_amount");
			map.Add("bump_map_asset", "generic_bump_map");
			map.Add("reflection_glossy_samples", "generic_reflection_glossy_samples");
			map.Add("hardwood_refraction_glossy_samples", "generic_refraction_glossy_samples");
			map.Add("hardwood_ao_on", "generic_ao_on");
			map.Add("hardwood_ao_samples", "generic_ao_samples");
			map.Add("hardwood_ao_distance", "generic_ao_distance");
			map.Add("hardwood_ao_details", "generic_ao_details");
			map.Add("round_corner_radius_map", "generic_roundcorners_radius");
			map.Add("round_corner_radius_BOF", "generic_roundcorners_radius");
			map.Add("hardwood_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials");
			map.Add("hardwood_refl_depth", "generic_refl_depth");
			map.Add("common_Tint_toggle", "common_Tint_toggle");
			map.Add("common_Tint_color", "common_Tint_color");
			RevitSchemaMaps.Add("HardwoodSchema", map);

			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("masonrycmu_color_by_object", "color_by_object");
			map.Add("masonrycmu_color", "generic_diffuse");
			map.Add("masonrycmu_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("brdf_0_degree_refl", "generic_reflectivity_at_0deg");
			map.Add("masonrycmu_reflectivity_at_90deg", "generic_reflectivity_at_90deg");
			map.Add("refl_gloss", "generic_glossiness");
			map.Add("masonrycmu_is_metal", "generic_is_metal");
			map.Add("masonrycmu_transparency", "generic_transparency");
			map.Add("masonrycmu_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("masonrycmu_refraction_index", "generic_refraction_index");
			map.Add("masonrycmu_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("masonrycmu_cutout_opacity", "generic_cutout_opacity");
			map.Add("masonrycmu_backface_cull", "generic_backface_cull");
			map.Add("masonrycmu_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("masonrycmu_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("masonrycmu_pattern_height", "generic_bump_amount");
			map.Add("masonrycmu_pattern_map", "generic_bump_map");
			map.Add("reflection_glossy_samples", "generic_reflection_glossy_samples");
			map.Add("masonrycmu_refraction_glossy_samples", "generic_refraction_glossy_samples");
			map.Add("masonrycmu_ao_on", "generic_ao_on");
			map.Add("masonrycmu_ao_samples", "generic_ao_samples");
			map.Add("masonrycmu_ao_distance", "generic_ao_distance");
			map.Add("masonrycmu_ao_details", "generic_ao_details");
			map.Add("round_corner_radius_map", "generic_roundcorners_radius");
			map.Add("round_corner_radius_BOF", "generic_roundcorners_radius");
			map.Add("masonrycmu_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials");
			map.Add("masonrycmu_refl_depth", "generic_refl_depth");
			map.Add("common_Tint_toggle", "common_Tint_toggle");
			map.Add("common_Tint_color", "common_Tint_color");
			RevitSchemaMaps.Add("MasonryCMUSchema", map);

			// MetalSchema has two keys each for diffuse (diffuse_color, diffuse_asset) and 0°
			// reflectivity (reflectivity_at_0deg, reflectivity_at_0deg_asset); only one of each
			// pair survives inversion.
			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("metal_color_by_object", "color_by_object");
			map.Add("diffuse_color", "generic_diffuse");
			map.Add("diffuse_asset", "generic_diffuse");
			map.Add("metal_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("reflectivity_at_0deg", "generic_reflectivity_at_0deg");
			map.Add("reflectivity_at_0deg_asset", "generic_reflectivity_at_0deg");
			map.Add("metal_reflectivity_at_90deg", "generic_reflectivity_at_90deg");
			map.Add("refl_gloss", "generic_glossiness");
			map.Add("is_metal", "generic_is_metal");
			map.Add("metal_transparency", "generic_transparency");
			map.Add("metal_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("metal_refraction_index", "generic_refraction_index");
			map.Add("metal_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("cutout_opacity_asset", "generic_cutout_opacity");
			map.Add("metal_backface_cull", "generic_backface_cull");
			map.Add("metal_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("metal_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("metal_pattern_height", "generic_bump_amount");
			map.Add("bump_map_asset", "generic_bump_map");
			map.Add("reflection_glossy_samples", "generic_reflection_glossy_samples");
			map.Add("metal_refraction_glossy_samples", "generic_refraction_glossy_samples");
			map.Add("metal_ao_on", "generic_ao_on");
			map.Add("metal_ao_samples", "generic_ao_samples");
			map.Add("metal_ao_distance", "generic_ao_distance");
			map.Add("metal_ao_details", "generic_ao_details");
			map.Add("round_corner_radius_map", "generic_roundcorners_radius");
			map.Add("round_corner_radius_BOF", "generic_roundcorners_radius");
			map.Add("metal_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials");
			map.Add("metal_refl_depth", "generic_refl_depth");
			map.Add("common_Tint_toggle", "common_Tint_toggle");
			map.Add("common_Tint_color", "common_Tint_color");
			RevitSchemaMaps.Add("MetalSchema", map);

			// In MetallicPaintSchema both metallicpaint_base_color and diffuse map to
			// generic_diffuse.
			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("metallicpaint_pearl_color_by_object", "color_by_object");
			map.Add("metallicpaint_base_color", "generic_diffuse");
			map.Add("diffuse", "generic_diffuse");
			map.Add("metallicpaint_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("reflectivity_at_0deg", "generic_reflectivity_at_0deg");
			map.Add("reflectivity_at_90deg", "generic_reflectivity_at_90deg");
			map.Add("glossiness", "generic_glossiness");
			map.Add("metallicpaint_is_metal", "generic_is_metal");
			map.Add("metallicpaint_transparency", "generic_transparency");
			map.Add("metallicpaint_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("metallicpaint_pearl_ior", "generic_refraction_index");
			map.Add("metallicpaint_cutout_opacity", "generic_cutout_opacity");
			map.Add("metallicpaint_backface_cull", "generic_backface_cull");
			map.Add("metallicpaint_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("metallicpaint_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("bump_amount", "generic_bump_amount");
			map.Add("bump_map_asset", "generic_bump_map");
			map.Add("metallicpaint_reflection_glossy_samples", "generic_reflection_glossy_samples");
			map.Add("metallicpaint_refraction_glossy_samples", "generic_refraction_glossy_samples");
			map.Add("metallicpaint_ao_on", "generic_ao_on");
			map.Add("metallicpaint_ao_samples", "generic_ao_samples");
			map.Add("metallicpaint_ao_distance", "generic_ao_distance");
			map.Add("metallicpaint_ao_details", "generic_ao_details");
			map.Add("round_corner_radius_map", "generic_roundcorners_radius");
			map.Add("round_corner_radius_BOF", "generic_roundcorners_radius");
			map.Add("metallicpaint_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials");
			map.Add("metallicpaint_refl_depth", "generic_refl_depth");
			map.Add("common_Tint_toggle", "common_Tint_toggle");
			map.Add("common_Tint_color", "common_Tint_color");
			RevitSchemaMaps.Add("MetallicPaintSchema", map);

			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("plasticvinyl_color_by_object", "color_by_object");
			map.Add("plasticvinyl_color", "generic_diffuse");
			map.Add("plasticvinyl_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("brdf_0_degree_refl", "generic_reflectivity_at_0deg");
			map.Add("plasticvinyl_reflectivity_at_90deg", "generic_reflectivity_at_90deg");
			map.Add("refr_gloss", "generic_glossiness");
			map.Add("plasticvinyl_is_metal", "generic_is_metal");
			map.Add("transparency", "generic_transparency");
			map.Add("plasticvinyl_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("plasticvinyl_refraction_index", "generic_refraction_index");
			map.Add("refr_translucency", "generic_refraction_translucency_weight");
			map.Add("plasticvinyl_cutout_opacity", "generic_cutout_opacity");
			map.Add("plasticvinyl_backface_cull", "generic_backface_cull");
			map.Add("plasticvinyl_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("plasticvinyl_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("bump_amount", "generic_bump_amount");
			map.Add("bump_map", "generic_bump_map");
			map.Add("reflection_glossy_samples", "generic_reflection_glossy_samples");
			map.Add("refraction_glossy_samples", "generic_refraction_glossy_samples");
			map.Add("plasticvinyl_ao_on", "generic_ao_on");
			map.Add("plasticvinyl_ao_samples", "generic_ao_samples");
			map.Add("plasticvinyl_ao_distance", "generic_ao_distance");
			map.Add("plasticvinyl_ao_details", "generic_ao_details");
			map.Add("round_corner_radius_map", "generic_roundcorners_radius");
			map.Add("round_corner_radius_BOF", "generic_roundcorners_radius");
			map.Add("plasticvinyl_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials");
			map.Add("plasticvinyl_refl_depth", "generic_refl_depth");
			map.Add("plasticvinyl_refr_depth", "generic_refr_depth");
			map.Add("common_Tint_toggle", "common_Tint_toggle");
			map.Add("common_Tint_color", "common_Tint_color");
			RevitSchemaMaps.Add("PlasticVinylSchema", map);

			// The four Prism maps give common_Tint_toggle a prefixed key but have no
			// common_Tint_color entry, so the tint color is looked up under common_Tint_color
			// itself.
			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("prism_layered_color_by_object", "color_by_object");
			map.Add("diffuse_map", "generic_diffuse");
			map.Add("diffuse_color", "generic_diffuse");
			map.Add("diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("reflectivity_normal", "generic_reflectivity_at_0deg");
			map.Add("prism_layered_reflectivity_at_90deg", "generic_reflectivity_at_90deg");
			map.Add("glossiness", "generic_glossiness");
			map.Add("prism_layered_is_metal", "generic_is_metal");
			map.Add("prism_layered_transparency", "generic_transparency");
			map.Add("prism_layered_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("prism_layered_refraction_index", "generic_refraction_index");
			map.Add("prism_layered_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("cutout_opacity_map", "generic_cutout_opacity");
			map.Add("prism_layered_backface_cull", "generic_backface_cull");
			map.Add("prism_layered_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("prism_layered_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("bump_amount", "generic_bump_amount");
			map.Add("bump_map_asset", "generic_bump_map");
			map.Add("prism_layered_common_Tint_toggle", "common_Tint_toggle");
			RevitSchemaMaps.Add("PrismLayeredSchema", map);

			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("prism_metal_color_by_object", "color_by_object");
			map.Add("diffuse_map", "generic_diffuse");
			map.Add("diffuse_color", "generic_diffuse");
			map.Add("diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("reflectivity_normal", "generic_reflectivity_at_0deg");
			map.Add("prism_metal_reflectivity_at_90deg", "generic_reflectivity_at_90deg");
			map.Add("glossiness", "generic_glossiness");
			map.Add("prism_metal_is_metal", "generic_is_metal");
			map.Add("prism_metal_transparency", "generic_transparency");
			map.Add("prism_metal_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("prism_metal_refraction_index", "generic_refraction_index");
			map.Add("prism_metal_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("cutout_opacity_map", "generic_cutout_opacity");
			map.Add("prism_metal_backface_cull", "generic_backface_cull");
			map.Add("prism_metal_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("prism_metal_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("bump_amount", "generic_bump_amount");
			map.Add("bump_map_asset", "generic_bump_map");
			map.Add("prism_metal_common_Tint_toggle", "common_Tint_toggle");
			RevitSchemaMaps.Add("PrismMetalSchema", map);

			// PrismOpaqueSchema reads diffuse from opaque_albedo and 0° reflectivity from
			// opaque_f0.
			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("prism_opaque_color_by_object", "color_by_object");
			map.Add("opaque_albedo", "generic_diffuse");
			map.Add("prism_opaque_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("opaque_f0", "generic_reflectivity_at_0deg");
			map.Add("prism_opaque_reflectivity_at_90deg", "generic_reflectivity_at_90deg");
			map.Add("glossiness", "generic_glossiness");
			map.Add("prism_opaque_is_metal", "generic_is_metal");
			map.Add("prism_opaque_transparency", "generic_transparency");
			map.Add("prism_opaque_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("prism_opaque_refraction_index", "generic_refraction_index");
			map.Add("prism_opaque_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("cutout_opacity_map", "generic_cutout_opacity");
			map.Add("prism_opaque_backface_cull", "generic_backface_cull");
			map.Add("prism_opaque_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("prism_opaque_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("bump_amount", "generic_bump_amount");
			map.Add("bump_map_asset", "generic_bump_map");
			map.Add("prism_opaque_common_Tint_toggle", "common_Tint_toggle");
			RevitSchemaMaps.Add("PrismOpaqueSchema", map);

			// PrismTransparentSchema is not among the always-transparent schemas, so it becomes
			// transparent only through its transparency value.
			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("prism_transparent_color_by_object", "color_by_object");
			map.Add("transparent_color", "generic_diffuse");
			map.Add("prism_transparent_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("prism_transparent_reflectivity_at_0deg", "generic_reflectivity_at_0deg");
			map.Add("prism_transparent_reflectivity_at_90deg", "generic_reflectivity_at_90deg");
			map.Add("glossiness", "generic_glossiness");
			map.Add("prism_transparent_is_metal", "generic_is_metal");
			map.Add("transparency", "generic_transparency");
			map.Add("prism_transparent_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("transparent_ior", "generic_refraction_index");
			map.Add("prism_transparent_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("cutout_opacity_map", "generic_cutout_opacity");
			map.Add("prism_transparent_backface_cull", "generic_backface_cull");
			map.Add("prism_transparent_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("prism_transparent_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("bump_amount", "generic_bump_amount");
			map.Add("bump_map_asset", "generic_bump_map");
			map.Add("prism_transparent_common_Tint_toggle", "common_Tint_toggle");
			RevitSchemaMaps.Add("PrismTransparentSchema", map);

			// SolidGlassSchema lists three keys for generic_diffuse and two for generic_bump_map;
			// CreateRevitShader treats it as always transparent.
			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("solidglass_color_by_object", "color_by_object");
			map.Add("solidglass_transmittance_custom_color", "generic_diffuse");
			map.Add("diffuse_color", "generic_diffuse");
			map.Add("solidglass_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("solidglass_reflectance", "generic_reflectivity_at_0deg");
			map.Add("solidglass_glossiness", "generic_glossiness");
			map.Add("solidglass_is_metal", "generic_is_metal");
			map.Add("solidglass_transparency", "generic_transparency");
			map.Add("solidglass_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("solidglass_refr_ior", "generic_refraction_index");
			map.Add("solidglass_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("solidglass_cutout_opacity", "generic_cutout_opacity");
			map.Add("solidglass_backface_cull", "generic_backface_cull");
			map.Add("solidglass_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("solidglass_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("solidglass_bump_amount", "generic_bump_amount");
			map.Add("solidglass_bump_map", "generic_bump_map");
			map.Add("bump_map_asset", "generic_bump_map");
			map.Add("reflection_glossy_samples", "generic_reflection_glossy_samples");
			map.Add("refraction_glossy_samples", "generic_refraction_glossy_samples");
			map.Add("round_corner_radius_map", "generic_roundcorners_radius");
			map.Add("round_corner_radius_BOF", "generic_roundcorners_radius");
			map.Add("solidglass_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials");
			map.Add("solidglass_refl_depth", "generic_refl_depth");
			map.Add("solidglass_refr_depth", "generic_refr_depth");
			map.Add("common_Tint_toggle", "common_Tint_toggle");
			map.Add("common_Tint_color", "common_Tint_color");
			RevitSchemaMaps.Add("SolidGlassSchema", map);

			// StoneSchema uses the unprefixed bump_map key, as PlasticVinylSchema does.
			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("stone_color_by_object", "color_by_object");
			map.Add("stone_color", "generic_diffuse");
			map.Add("stone_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("brdf_0_degree_refl", "generic_reflectivity_at_0deg");
			map.Add("stone_reflectivity_at_90deg", "generic_reflectivity_at_90deg");
			map.Add("refl_gloss", "generic_glossiness");
			map.Add("stone_is_metal", "generic_is_metal");
			map.Add("stone_transparency", "generic_transparency");
			map.Add("stone_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("stone_refraction_index", "generic_refraction_index");
			map.Add("stone_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("stone_cutout_opacity", "generic_cutout_opacity");
			map.Add("stone_backface_cull", "generic_backface_cull");
			map.Add("stone_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("stone_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("bump_amount", "generic_bump_amount");
			map.Add("bump_map", "generic_bump_map");
			map.Add("reflection_glossy_samples", "generic_reflection_glossy_samples");
			map.Add("stone_refraction_glossy_samples", "generic_refraction_glossy_samples");
			map.Add("stone_ao_on", "generic_ao_on");
			map.Add("stone_ao_samples", "generic_ao_samples");
			map.Add("stone_ao_distance", "generic_ao_distance");
			map.Add("stone_ao_details", "generic_ao_details");
			map.Add("round_corner_radius_map", "generic_roundcorners_radius");
			map.Add("round_corner_radius_BOF", "generic_roundcorners_radius");
			map.Add("stone_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials");
			map.Add("stone_refl_depth", "generic_refl_depth");
			map.Add("common_Tint_toggle", "common_Tint_toggle");
			map.Add("common_Tint_color", "common_Tint_color");
			RevitSchemaMaps.Add("StoneSchema", map);

			// WallPaintSchema reads 0° and 90° reflectivity from Refl_0_deg and Refl_90_deg.
			map = new System.Collections.Generic.Dictionary<string, string>();
			map.Add("wallpaint_color_by_object", "color_by_object");
			map.Add("wallpaint_color", "generic_diffuse");
			map.Add("wallpaint_diffuse_image_fade", "generic_diffuse_image_fade");
			map.Add("Refl_0_deg", "generic_reflectivity_at_0deg");
			map.Add("Refl_90_deg", "generic_reflectivity_at_90deg");
			map.Add("refl_gloss", "generic_glossiness");
			map.Add("wallpaint_is_metal", "generic_is_metal");
			map.Add("wallpaint_transparency", "generic_transparency");
			map.Add("wallpaint_transparency_image_fade", "generic_transparency_image_fade");
			map.Add("wallpaint_refraction_index", "generic_refraction_index");
			map.Add("wallpaint_refraction_translucency_weight", "generic_refraction_translucency_weight");
			map.Add("wallpaint_cutout_opacity", "generic_cutout_opacity");
			map.Add("wallpaint_backface_cull", "generic_backface_cull");
			map.Add("wallpaint_self_illum_luminance", "generic_self_illum_luminance");
			map.Add("wallpaint_self_illum_color_temperature", "generic_self_illum_color_temperature");
			map.Add("bump_amount", "generic_bump_amount");
			map.Add("bump_map_asset", "generic_bump_map");
			map.Add("wallpaint_reflection_glossy_samples", "generic_reflection_glossy_samples");
			map.Add("wallpaint_refraction_glossy_samples", "generic_refraction_glossy_samples");
			map.Add("wallpaint_ao_on", "generic_ao_on");
			map.Add("wallpaint_ao_samples", "generic_ao_samples");
			map.Add("wallpaint_ao_distance", "generic_ao_distance");
			map.Add("wallpaint_ao_details", "generic_ao_details");
			map.Add("round_corner_radius_map", "generic_roundcorners_radius");
			map.Add("round_corner_radius_BOF", "generic_roundcorners_radius");
			map.Add("wallpaint_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials");
			map.Add("wallpaint_refl_depth", "generic_refl_depth");
			map.Add("common_Tint_toggle", "common_Tint_toggle");
			map.Add("common_Tint_color", "common_Tint_color");
			RevitSchemaMaps.Add("WallPaintSchema", map);

			// For each schema, each generic name maps back to the first schema key enumerated with
			// that value; the ContainsKey check skips later duplicates instead of throwing, and
			// the indexer assignment replaces any earlier entry for that schema.
			foreach (KeyValuePair<string, System.Collections.Generic.Dictionary<string, string>> kv in RevitSchemaMaps)
			{
				System.Collections.Generic.Dictionary<string, string> mapRev = new System.Collections.Generic.Dictionary<string, string>();
				foreach (KeyValuePair<string, string> entry in kv.Value)
				{
					if (!mapRev.ContainsKey(entry.Value))
						mapRev.Add(entry.Value, entry.Key);
				}
				RevitSchemaMapsRev[kv.Key] = mapRev;
			}
		}
	}
}
