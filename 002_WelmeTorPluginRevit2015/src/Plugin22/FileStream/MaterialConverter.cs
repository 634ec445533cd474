/*
 * Converts material descriptions held as JSON in a MaterialDataContainer into one portable
 * Material with colors, opacity, blend mode, reflection, specular and texture settings. The static
 * entry points either build the container from a JSON envelope or take one ready-made. They give
 * the result a hashed Guid and call the instance method ConvertMaterialContainerToMaterial on one
 * lazily created shared instance, swallowing any exception. That method picks a Create...Shader
 * routine by SourceType, then prefixes the material name with the id and container name. The
 * SourceType.Revit path is the deepest: it picks a schema, translates generic property names into
 * schema-specific keys through reverse dictionaries that CreateSchemaMaps builds once, and parses
 * possibly tiled texture maps into encoded texture names. Small static getters read JSON
 * properties with fallbacks and log exceptions through optional callbacks rather than throwing
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

using WelmeTor.Json;

namespace WelmeTor.FileStream.MaterialConverter
{
    /// <summary>
    /// Its only per-instance state is currentlyConvertingId and the two schema dictionaries. The
    /// public static methods reach it through the shared Instance, while the instance method
    /// ConvertMaterialContainerToMaterial can also be called on a separately constructed object,
    /// which then builds its own schema maps on its first SourceType.Revit conversion.
    /// </summary>
    public class MaterialConverter
    {
        /// <summary>
        /// Set at the start of each conversion and read only by the missing-bitmap log message in
        /// RevitParseTextureMapRec, so it never changes the output; -1 means no conversion has
        /// started on this instance yet.
        /// </summary>
        private int currentlyConvertingId = -1;

        /// <summary>
        /// Schema dictionaries are not built here; CreateRevitShader builds them on first use.
        /// </summary>
        public MaterialConverter() { }

        /// <summary>
        /// Delimiter placed before the image name and before each "tran" and "tile" command that
        /// RevitParseTextureMapRec appends to TextureMapData.imageName. Being a public static
        /// field, changing it changes every encoded texture name produced after the change.
        /// </summary>
        public static string TextureFilenameSeparator = "-F__";  // -F__ = Filename
        /// <summary>
        /// Receives messages from DebugLog; while it is null, DebugLog does nothing, so every
        /// caught getter exception and schema inference message is dropped.
        /// </summary>
        public static System.Action<string> DebugLogCallback = null;
        /// <summary>
        /// Receives messages from DebugLogWarning, used for the null-container fallback and the
        /// debugId trace in RevitLookForTextureMap; null disables them.
        /// </summary>
        public static System.Action<string> DebugLogWarningCallback = null;
        /// <summary>
        /// Created by the first call to either static entry point and reused afterwards, so its
        /// currentlyConvertingId and lazily built schema maps are shared by all static conversions.
        /// </summary>
        private static MaterialConverter Instance = null;

        /// <summary>
        /// Dispatches on m.Type to one Create...Shader routine that fills outMaterial in place,
        /// then composes the name as "&lt;id&gt; &lt;container name&gt;" and appends the routine's
        /// own Name unless it equals Material.DefaultName. For id 7, container name "Brick" and a
        /// Name of "(GenericSchema)" written by CreateRevitShader, the result is "7 Brick
        /// (GenericSchema)". A SourceType not listed here leaves outMaterial untouched and
        /// isTransparent false.
        /// </summary>
        public void ConvertMaterialContainerToMaterial(MaterialDataContainer m, int id, Material outMaterial, out bool isTransparent)
        {
            currentlyConvertingId = id;
            // Assigned before any early return so the out parameter has a value on every path,
            // including the null fallback and unlisted source types.
            isTransparent = false;
            if (m == null)
            {
                // A missing container still yields an initialised opaque, near-black material of
                // SourceType.Generic, named with the id so the dangling reference can be traced.
                outMaterial.Init(BlendModePortable.Opaque);
                outMaterial.Color = new Color(.05f, .05f, .05f, 1);
                outMaterial.ConceptualColor = outMaterial.Color;
                outMaterial.MaterialSource = SourceType.Generic;
                outMaterial.Name = "null (fallback) " + id;
                DebugLogWarning("WARNING: Material " + id + " not found in ConvertMaterialToMaterial()");
                return;
            }

            if (m.Type == SourceType.FBX)
            {
                CreateFBXShader(outMaterial, m.Data, id, out isTransparent);
                // The name is composed after the routine has run because several routines write
                // Name themselves: CreateRevitShader writes "(schema)", the SketchUp and ArchiCAD
                // routines write "", and a caught exception writes its message. That value becomes
                // the suffix here.
                outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, Material.DefaultName) ? "" : " " + outMaterial.Name);
            }
            else if (m.Type == SourceType.Obj)
            {
                CreateObjShader(outMaterial, m.Data, id, out isTransparent);
                outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, Material.DefaultName) ? "" : " " + outMaterial.Name);
            }
            else if (m.Type == SourceType.Rhino)
            {
                CreateRhinoShader(outMaterial, m.Data, id, out isTransparent);
                outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, Material.DefaultName) ? "" : " " + outMaterial.Name);
            }
            else if (m.Type == SourceType.Navisworks)
            {
                CreateNavisWorksShader(outMaterial, m.Data, id, out isTransparent);
                outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, Material.DefaultName) ? "" : " " + outMaterial.Name);
            }
            else if (m.Type == SourceType.ArchiCAD)
            {
                CreateArchiCADShader(outMaterial, m.Data, id, out isTransparent);
                outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, Material.DefaultName) ? "" : " " + outMaterial.Name);
            }
            else if (m.Type == SourceType.Revit)
            {
                // Unlike most routines, CreateRevitShader receives the id so the diffuse texture
                // lookup can tag its debug trace with it.
                CreateRevitShader(outMaterial, m.Data, id, out isTransparent);
                outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, Material.DefaultName) ? "" : " " + outMaterial.Name);

                // texture names may carry extra data after a '|', keep only the part before it
                if (outMaterial.BumpMap != null && !String.IsNullOrEmpty(outMaterial.BumpMap.TextureName) && outMaterial.BumpMap.TextureName.Contains('|'))
                {
                    // For a TextureName of "oak.jpg|1" the name becomes "oak.jpg"; TextureFileName
                    // is cut the same way, based only on the check of TextureName.
                    outMaterial.BumpMap.TextureName = outMaterial.BumpMap.TextureName.Split('|')[0];
                    outMaterial.BumpMap.TextureFileName = outMaterial.BumpMap.TextureFileName.Split('|')[0];
                }
                if (outMaterial.MainTex != null && !String.IsNullOrEmpty(outMaterial.MainTex.TextureName) && outMaterial.MainTex.TextureName.Contains('|'))
                {
                    // Same trimming for the main texture, which CreateRevitShader may have set
                    // from either the diffuse map or the transparency map.
                    outMaterial.MainTex.TextureName = outMaterial.MainTex.TextureName.Split('|')[0];
                    outMaterial.MainTex.TextureFileName = outMaterial.MainTex.TextureFileName.Split('|')[0];
                }
            }
            else if (m.Type == SourceType.SketchUp)
            {
                CreateSketchUpShader(outMaterial, m.Data, out isTransparent);
                outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, Material.DefaultName) ? "" : " " + outMaterial.Name);
            }
            else if (m.Type == SourceType.Generic)
            {
                CreateGenericShader(outMaterial, m.Data, out isTransparent);
                outMaterial.Name = id + " " + m.Name + (String.Equals(outMaterial.Name, Material.DefaultName) ? "" : " " + outMaterial.Name);
            }
        }

        /// <summary>
        /// Float wrapper over Math.Pow used by the gamma curves; a negative base with a fractional
        /// exponent gives NaN, as Math.Pow does.
        /// </summary>
        private static float Pow(float f, float f2)
        {
            return (float)Math.Pow(f, f2);
        }

        /// <summary>
        /// Float wrapper over Math.Sqrt, used to compress self-illumination luminance in
        /// CreateRevitShader.
        /// </summary>
        private static float Sqrt(float f)
        {
            return (float)Math.Sqrt(f);
        }

        private static float Clamp(float f, float mi, float ma)
        {
            // Returns mi below the range and ma above it; a NaN input fails both comparisons and
            // comes back unchanged.
            return (f < mi ? mi : (f > ma ? ma : f));
        }

        private static float Clamp01(float f)
        {
            // Keeps reflectance, opacity and glossiness terms within [0, 1].
            return Clamp(f, 0, 1);
        }

        private static void DebugLog(string v)
        {
            // Does nothing when DebugLogCallback is null; the getters send their caught exceptions
            // here.
            if (DebugLogCallback != null)
                DebugLogCallback(v);
        }

        private static void DebugLogWarning(string v)
        {
            // Does nothing when DebugLogWarningCallback is null.
            if (DebugLogWarningCallback != null)
                DebugLogWarningCallback(v);
        }

        public static BlendModePortable BlendModeFromTransparent(bool transparent)
        {
            // Only Fade or Opaque come from here; CutoutWithAlpha is chosen separately by
            // CreateRevitShader and CreateFBXShader when a transparency texture exists.
            return transparent ? BlendModePortable.Fade : BlendModePortable.Opaque;
        }

        /// <summary>
        /// Linear ramp: 0 below a, 1 above b, proportional between. For a = 60, b = 100 and x = 80
        /// it gives 20 / 40 = 0.5, so the shininess rule in CreateArchiCADShader and
        /// CreateNavisWorksShader yields ReflectAmount 0.6 × 0.5 = 0.3.
        /// </summary>
        public static float Linstep(float a, float b, float x)
        {
            if (x < a)
                return 0;
            if (x > b)
                return 1;
            return (x - a) / (b - a);
        }

        /// <summary>
        /// Translates a generic property name through a schema's reverse map, from generic name to
        /// schema-specific key. A null map or an unlisted name returns the input unchanged, which
        /// is how GenericSchema, having no map, reads generic_* keys directly, and how literal keys
        /// such as "metal_perforations_shader" pass through untouched.
        /// </summary>
        private string MapName(Dictionary<string, string> map, string name)
        {
            if (map != null && map.ContainsKey(name))
                return map[name];
            return name;
        }

        private Color sRGBToLinear(int r, int g, int b)
        {
            // Applies a plain 2.2 power curve to 8-bit values with alpha 1. For 220 each channel
            // becomes (220 / 255)^2.2 ≈ 0.72; the metal presets in CreateRevitShader multiply the
            // diffuse color by this.
            return new Color(Pow(r / 255.0f, 2.2f), Pow(g / 255.0f, 2.2f), Pow(b / 255.0f, 2.2f), 1);
        }

        private static bool ValidProperty(JsonObject m, string name)
        {
            // Guard used by every getter: true only when m is non-null, m reports IsObject, and
            // m.IsNullOrEmpty(name) is false. Checking it first keeps most missing-key cases on
            // the fallback path without reaching the catch.
            return m != null && m.IsObject && !m.IsNullOrEmpty(name);
        }

        // revit material json file contains LabeledValues e.g. {"Label":"blue","Value":0.5}

        private static string GetRevitString(JsonObject m, string name, string fallback)
        {
            // Reads the nested labeled form m[name]["Value"]; any shape mismatch or exception
            // leaves the fallback. CreateRevitShader passes the sentinel "NO_SCHEMA_AVALABLE" so
            // it can tell a missing BaseSchema from a real one.
            string a = fallback;
            try
            {
                if (ValidProperty(m, name) && m[name].IsObject && ValidProperty(m[name].AsObject, "Value"))
                {
                    a = m[name]["Value"].AsValue.StringValue;
                }
            }
            catch (Exception ex)
            {
                DebugLog("Warning: GetRevitString() Exception " + name + "\n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
            return a;
        }

        private static float GetRevitFloat(JsonObject m, string name, float fallback)
        {
            // Same labeled access as GetRevitString but returning FloatValue. CreateRevitShader
            // passes -1 as fallback for ceramic_type, metal_type and hardwood_finish so that
            // absence differs from a real 0.
            float a = fallback;
            try
            {
                if (ValidProperty(m, name) && m[name].IsObject && ValidProperty(m[name].AsObject, "Value"))
                {
                    a = m[name]["Value"].AsValue.FloatValue;
                }
            }
            catch (Exception ex)
            {
                DebugLog("Warning: GetRevitFloat() Exception " + name + "\n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
            return a;
        }

        private static float GetFloat(JsonObject m, string name, float fallback)
        {
            // Reads a flat property m[name] directly, without the "Value" wrapper; used by the
            // non-labeled sources and for the channels inside GetColorWithLabels. Exceptions from
            // AsValue or FloatValue are logged and the fallback returned.
            float a = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    a = m[name].AsValue.FloatValue;
                }
            }
            catch (Exception ex)
            {
                DebugLog("Warning: GetFloat() Exception " + name + "\n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
            return a;
        }

        private static bool GetBool(JsonObject m, string name, bool fallback)
        {
            // Flat boolean read with fallback, used for the pattern and alpha-channel flags in
            // CreateArchiCADShader.
            bool a = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    a = m[name].AsValue.BoolValue;
                }
            }
            catch (Exception ex)
            {
                DebugLog("Warning: GetBool() Exception " + name + "\n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
            return a;
        }

        private static string GetString(JsonObject m, string name, string fallback)
        {
            // Flat string read with fallback; callers pass "" and then test for "" to mean no
            // texture.
            string a = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    a = m[name].AsValue.StringValue;
                }
            }
            catch (Exception ex)
            {
                DebugLog("Warning: GetString() Exception " + name + "\n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
            return a;
        }

        private static Color GetColorWithLabels(JsonObject m, string name, Color fallback, float premul = 1.0f)
        {
            // Reads an object with channels named red, green, blue and alpha, multiplying each by
            // premul, and a missing channel counts as 1.0 before scaling. With premul 1/255, {red:
            // 255, green: 128, blue: 0, alpha: 255} gives about (1, 0.502, 0, 1), while a missing
            // alpha key gives alpha 1/255. No gamma is applied, unlike GetColor.
            Color a = fallback;
            try
            {
                JsonObject j = (ValidProperty(m, name) ? m[name].AsObject : null);
                if (j != null)
                {
                    a.r = GetFloat(j, "red", 1.0f) * premul;
                    a.g = GetFloat(j, "green", 1.0f) * premul;
                    a.b = GetFloat(j, "blue", 1.0f) * premul;
                    a.a = GetFloat(j, "alpha", 1.0f) * premul;
                }
            }
            catch (Exception ex)
            {
                DebugLog("Warning: GetColorWithLabels() Exception " + name + "\n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
            return a;
        }

        // this routine accepts Vector3s (RGB) and Vector4s (RGBA)
        private static Color GetColor(JsonObject m, string name, Color fallback, float premul = 1.0f, float gamma = 2.2f)
        {
            // Each RGB channel is scaled by premul and then raised to 1/gamma: with premul 1/255
            // and gamma 2.2, 128 becomes 0.502^0.4545 ≈ 0.73, and with gamma 1 it stays 0.502.
            // Three-element arrays get alpha 1; any other length is read as a Vector4 whose alpha
            // is scaled by premul but not gamma-adjusted.
            Color a = fallback;
            try
            {
                if (ValidProperty(m, name) && m[name].IsArray)
                {
                    JsonArray array = m[name].AsArray;
                    if (array.Count == 3)
                    {
                        Vector3 v3 = array.AsVector3;
                        a = new Color(Pow(v3.X * premul, 1.0f / gamma), Pow(v3.Y * premul, 1.0f / gamma), Pow(v3.Z * premul, 1.0f / gamma), 1.0f);
                    }
                    else
                    {
                        Vector4 v4 = array.AsVector4;
                        a = new Color(Pow(v4.X * premul, 1.0f / gamma), Pow(v4.Y * premul, 1.0f / gamma), Pow(v4.Z * premul, 1.0f / gamma), v4.W * premul);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog("Warning: GetColor() Exception " + name + "\n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
            return a;
        }

        private static Vector3 GetVector3(JsonObject m, string name, Vector3 fallback)
        {
            // Returns the fallback unless the array has exactly three elements; used for the Scale
            // and OriginOffset of OBJ texture entries.
            Vector3 a = fallback;
            try
            {
                if (ValidProperty(m, name) && m[name].IsArray)
                {
                    JsonArray array = m[name].AsArray;
                    if (array.Count == 3)
                    {
                        Vector3 v3 = array.AsVector3;
                        a = new Vector3(v3.X, v3.Y, v3.Z);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog("Warning: Getvec() Exception " + name + "\n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
            return a;
        }

        private static Color GetRevitColor(JsonObject m, string name)
        {
            // White default, used for the tint color once the tint toggle is on.
            return GetRevitColor(m, name, Color.white);
        }

        private static Color GetRevitColor(JsonObject m, string name, Color fallback)
        {
            // Labeled color reader: m[name]["Value"] must be an array. RGB channels are raised to
            // 1/2.2 with no premul, so 0.5 becomes about 0.73, and alpha is taken as is, or 1 for
            // three elements. A property whose Value is not an array, such as one connected to a
            // texture, keeps the fallback.
            Color a = fallback;
            try
            {
                if (ValidProperty(m, name) && ValidProperty(m[name].AsObject, "Value") && m[name]["Value"].IsArray)
                {
                    if (m[name]["Value"].AsArray.Count == 3)
                    {
                        Vector3 v3 = m[name]["Value"].AsArray.AsVector3;
                        a = new Color(Pow(v3.X, 1.0f / 2.2f), Pow(v3.Y, 1.0f / 2.2f), Pow(v3.Z, 1.0f / 2.2f), 1);
                    }
                    else
                    {
                        Vector4 v4 = m[name]["Value"].AsArray.AsVector4;
                        a = new Color(Pow(v4.X, 1.0f / 2.2f), Pow(v4.Y, 1.0f / 2.2f), Pow(v4.Z, 1.0f / 2.2f), v4.W);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog("Warning: GetRevitColor() Exception " + name + "\n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
            return a;
        }

        // the point of rsmul is to make strange reflectance curves
        private static float Rsmul(float x, float curve)
        {
            // Maps x in [0, 1] onto a curve through (0, 0) and (1, 1) whose bend depends on curve:
            // curve 0.5 reduces to the identity, while curve 0.8 sends x = 0.5 to 0.4 / 0.5 = 0.8.
            return curve * x / (2 * curve * x - curve - x + 1);
        }

        private void CreateWaterShader(Material outMaterial)
        {
            // Fixed preset for WaterSchema: light blue color, 0.7 opacity, high reflection and
            // glossiness, a named bump texture and IsAnimatedWater. No appearance property is
            // read, so every WaterSchema material gets these same values.
            outMaterial.Color = new Color(0.5f, 0.8f, 1.0f, 1.0f);
            outMaterial.ConceptualColor = outMaterial.Color;
            outMaterial.Opacity = 0.7f;
            outMaterial.ReflectAmount = 0.88f;
            outMaterial.ReflectGlossiness = 0.92f;
            outMaterial.Tint = new Color(0.93f, 1.0f, 1.0f, 1.0f);
            outMaterial.BumpMap = new Texture("waves-bump-fallback", false, Texture.TextureType.Bump, "");
            outMaterial.BumpAmount = 1.0f;
            outMaterial.MainTexAmount = 0.0f;
            outMaterial.IsAnimatedWater = true;
        }

        // Follows a path of keys; "*" steps into the only child of a 1-object dictionary
        private JsonObject RevitAccessPath(JsonObject m, List<string> li)
        {
            // Walks the keys in order and returns null at the first missing one. For
            // {"tile_BrickColor": {"ConnectedValues": {"x1": {"Value": {...}}}}} the path
            // tile_BrickColor, ConnectedValues, *, Value lands on the inner Value object whatever
            // the child key is. A "*" step on an object with zero or several children falls
            // through to a lookup of a literal "*" key.
            JsonObject tmp = m;
            foreach (var i in li)
            {
                if (i == "*" && tmp.Count == 1)
                {
                    // Assumes item is 1-object dictionary
                    tmp = tmp.ElementAt(0).Value.AsObject;
                }
                else if (tmp.ContainsKey(i))
                {
                    tmp = tmp[i].AsObject;
                }
                else
                {
                    return null;
                }
            }
            return tmp;
        }

        /// <summary>
        /// Intermediate result of parsing one texture map: real-world scale and offset, rotation
        /// angle, color gain, and an image name that may carry encoded tran and tile commands.
        /// fileName is set only on the tiled path and keeps the image name without those prefixes.
        /// </summary>
        private class TextureMapData
        {
            public float scaleU;
            public float scaleV;
            public float offsetU;
            public float offsetV;
            public float angle;
            public float colorGain;
            public string imageName;
            public string fileName;
        }

        private TextureMapData RevitParseTextureMap(JsonObject obj, string name, int debugId = -1)
        {
            // Starts the recursion with no tile root, so the returned data always has its scale
            // and offset inverted by invertScale; the tile flag is discarded.
            bool dummy;
            return RevitParseTextureMapRec(obj, name, debugId, null, out dummy);
        }

        //
        // Handles the complicated tiled map case which is more than one level
        //
        private TextureMapData RevitParseTextureMapRec(JsonObject obj, string name, int debugId, TextureMapData tileRootInfo, out bool wasTile)
        {
            // Fields default to 0 and null; the plain branch fills them from the bitmap, the tiled
            // branch from the tile object and its inner map.
            TextureMapData result = null;

            // Only the outermost call inverts the scale at the end; nested calls return raw
            // real-world values so the tile arithmetic can divide by the root's raw scale.
            bool isRoot = tileRootInfo == null; // first function call is tileRoot level

            // The map counts as tiled when tile_BrickColor is present; wasTile reports this so the
            // caller does not prefix a tiled inner map a second time.
            bool hasTile = ValidProperty(obj, "tile_BrickColor");
            wasTile = hasTile;

            if (!hasTile)
            {
                string image = "";
                try
                {
                    // Direct indexing throws when the key chain is absent; the catch turns that
                    // into a log line and an empty image, which ends the parse with null.
                    image = obj["unifiedbitmap_Bitmap"]["Value"].AsValue.StringValue;
                }
                catch
                {
                    DebugLog("Missing unifiedbitmap_Bitmap key for " + name + " " + currentlyConvertingId);
                }
                if (image == "")
                    return null;

                result = new TextureMapData();
                ReadRevitTextureSizeAndOffset(obj, result, name);

                // Read without a guard, so a bitmap lacking unifiedbitmap_RGBAmount throws out of
                // this method; CreateRevitShader does not catch it, and the static entry points
                // swallow it, returning a partly filled material.
                result.colorGain = obj["unifiedbitmap_RGBAmount"]["Value"].AsValue.FloatValue;
                result.imageName = image;
            }
            else
            {
                //
                // Tile case (only handles one layer of tiling)
                //   tile_BrickColor -> ConnectedValues -> ... -> unifiedbitmap_Bitmap
                //

                TextureMapData sub = null;
                bool dummyWasTile = false;
                // Reaches the texture connected to the brick color; its unifiedbitmap_* data, or a
                // further tile, is parsed by the recursive call below.
                JsonObject item_BrickPattern = RevitAccessPath(obj, new List<string>() { "tile_BrickColor", "ConnectedValues", "*", "Value" });
                result = new TextureMapData();
                // The tile object's own real-world scale and offset become the root frame in which
                // the inner map's transform is expressed.
                ReadRevitTextureSizeAndOffset(obj, result, name);

                if (isRoot)
                {
                    // The root's data object is handed down by reference, so nested levels compute
                    // against the outermost scale even while that object is still being filled.
                    tileRootInfo = result;
                }
                if (item_BrickPattern != null)
                {
                    // The same tileRootInfo is passed on, so the inner call is never root and
                    // skips invertScale.
                    sub = RevitParseTextureMapRec(item_BrickPattern, name, debugId, tileRootInfo, out dummyWasTile);
                }
                if (sub == null)
                {
                    dummyWasTile = false; // The sub we get back might not be a tile, discard wasTile
                    // Placeholder when the brick texture is missing or has no image: it copies the
                    // root scale and keeps offsets at 0, so the transform below is (1, 1, 0, 0)
                    // and no tran command is written. Its image is the literal "NO_TEXTURE_SOURCE"
                    // with gain 1.
                    sub = new TextureMapData();

                    sub.scaleU = tileRootInfo.scaleU;
                    sub.scaleV = tileRootInfo.scaleV;
                    sub.colorGain = 1;
                    sub.imageName = "NO_TEXTURE_SOURCE";
                }

                if (!dummyWasTile)
                {
                    // Captures the bare image name before the separator prefix is added, so the
                    // Texture built later can still point at the real file.
                    if (string.IsNullOrEmpty(sub.fileName))
                    {
                        sub.fileName = sub.imageName;
                    }
                    // With "brick.jpg" the name becomes "-F__brick.jpg".
                    sub.imageName = TextureFilenameSeparator + sub.imageName;
                    // Expresses the inner map relative to the root using raw, not yet inverted,
                    // values: root scale 2 and inner scale 4 give X = 0.5, and an inner offset of
                    // 1 gives Z = 1 / 2 = 0.5.
                    Vector4 newtrans = new Vector4(
                        // remove the scale to reapply the tiled scale later in "tile" command
                        tileRootInfo.scaleU / sub.scaleU,
                        tileRootInfo.scaleV / sub.scaleV,
                        sub.offsetU / tileRootInfo.scaleU,
                        sub.offsetV / tileRootInfo.scaleV
                    );
                    // Only export the transformation if something is actually scaled or moved
                    if (newtrans.X != 1 || newtrans.Y != 1 || newtrans.Z != 0 || newtrans.W != 0)
                    {
                        TextureMapData tmp = sub;
                        // tmp refers to the same object as sub, since TextureMapData is a class,
                        // so this appends to sub.imageName, giving e.g. "-F__brick.jpg-F__tran 0.5
                        // 0.5 0.5 0". The floats go through default string conversion, so their
                        // text follows the current culture.
                        tmp.imageName += TextureFilenameSeparator + "tran " + newtrans.X + " " + newtrans.Y + " " + newtrans.Z + " " + newtrans.W;
                    }
                }

                // The root adopts the inner image name with its commands, and the inner gain; its
                // own scale, offset and angle stay those of the tile object.
                result.imageName = sub.imageName;
                // Fills fileName only when the root has none, so the first bare name found down
                // the chain is kept.
                if (string.IsNullOrEmpty(result.fileName) && !string.IsNullOrEmpty(sub.fileName))
                    result.fileName = sub.fileName;
                result.colorGain = sub.colorGain;

                float tileRootScale = 1f / 12f; // 1 / 12 === "convert from feet to inches"
                // Halving factor applied to every gap together with the feet-to-inches factor
                // above.
                float rootScale = 0.5f;

                // Counts default to 1 when absent; any value read, including 0, goes unchanged
                // into the tile command.
                float tileCountU = GetRevitFloat(obj, "tile_HorizontalCount", 1.0f);
                float tileCountV = GetRevitFloat(obj, "tile_VerticalCount", 1.0f);
                // A gap is multiplied by 0.5 / 12 and divided by the root scale: a 0.25 vertical
                // gap with root scaleU 2 gives 0.25 × 0.5 / 12 / 2 ≈ 0.0052. The vertical gap
                // feeds U and the horizontal gap feeds V.
                float gapsU = GetRevitFloat(obj, "tile_VerticalGap", 0) * rootScale * tileRootScale / tileRootInfo.scaleU;
                float gapsV = GetRevitFloat(obj, "tile_HorizontalGap", 0) * rootScale * tileRootScale / tileRootInfo.scaleV;
                // The fallback alpha of 0 makes a missing mortar color behave like a fully
                // transparent one, which suppresses the tile command below.
                Color tileMortarColor = GetRevitColor(obj, "tile_MortarColor", new Color(0, 0, 0, 0));
                // A tile command is written only when at least one gap is non-zero and the mortar
                // color has non-zero alpha; otherwise the image name carries no tile command.
                if (gapsU != 0 || gapsV != 0)
                {
                    // No mortar, do not apply tile at all
                    if (tileMortarColor.a != 0)
                    {
                        // At the root, result and tileRootInfo are the same object, so this ratio
                        // is (1, 1) and counts and gaps go out unchanged; only nested tiles get a
                        // different ratio.
                        Vector2 rootUVScale = new Vector2(result.scaleU / tileRootInfo.scaleU, result.scaleV / tileRootInfo.scaleV);
                        TextureMapData tmp = result;
                        // Appends "-F__tile" followed by ten numbers in this order: U gap, V gap,
                        // mortar r, g, b, a, vertical count over the X ratio, horizontal count
                        // over the Y ratio, and the two offsets multiplied by the ratio and
                        // divided by the root scale.
                        tmp.imageName += TextureFilenameSeparator + "tile " +
                            gapsU * rootUVScale.X + " " + gapsV * rootUVScale.Y + " " +
                            tileMortarColor.r + " " + tileMortarColor.g + " " + tileMortarColor.b + " " + tileMortarColor.a + " " +
                            tileCountV * (1f / rootUVScale.X) + " " + tileCountU * (1f / rootUVScale.Y) + " " +
                            rootUVScale.X * result.offsetU / tileRootInfo.scaleU + " " +
                            rootUVScale.Y * result.offsetV / tileRootInfo.scaleV;
                    }
                }
            }

            // The tran and tile numbers above are built from raw scales, while the scale and
            // offset returned here are the inverted ones that CreateRevitShader writes to
            // MainTex_ScaleAndOffset.
            if (isRoot)
            {
                invertScale(result);
            }

            return result;
        }

        /// <summary>
        /// Prefers texture_* keys, then unifiedbitmap_*; with neither, the fields stay 0 and a log
        /// line records it. Once a prefix is chosen the five keys are indexed directly, so a
        /// missing one throws to the caller.
        /// </summary>
        void ReadRevitTextureSizeAndOffset(JsonObject obj, TextureMapData outData, string debugName)
        {
            string prefix = "";
            if (ValidProperty(obj, "texture_RealWorldScaleX"))
            {
                prefix = "texture_";
            }
            else if (ValidProperty(obj, "unifiedbitmap_RealWorldScaleX"))
            {
                prefix = "unifiedbitmap_";
            }
            else
            {
                DebugLog("Warning, unexpected material prefix: " + debugName + " (skipping scaling and rotation parameters)");
            }
            if (prefix != "")
            {
                //
                // Logically: If scaleU = 4, then U will repeat four times as many times as the image (so it will "shrink")
                // scaleU & scaleV are in units "ft^-1"
                //
                outData.scaleU = obj[prefix + "RealWorldScaleX"]["Value"].AsValue.FloatValue;
                outData.scaleV = obj[prefix + "RealWorldScaleY"]["Value"].AsValue.FloatValue;

                // RealWorldOffsetX/RealWorldOffsetY is the bitmap offset of the material tiling
                outData.offsetU = obj[prefix + "RealWorldOffsetX"]["Value"].AsValue.FloatValue;
                outData.offsetV = obj[prefix + "RealWorldOffsetY"]["Value"].AsValue.FloatValue;
                // Stored untouched; CreateRevitShader copies it to MainTex_Angle.
                outData.angle = obj[prefix + "WAngle"]["Value"].AsValue.FloatValue;
            }
        }

        /// <summary>
        /// Turns repeats per foot into size per repeat and rescales the offset to match: scaleU 4
        /// with offsetU 2 becomes 0.25 with 0.5.
        /// </summary>
        void invertScale(TextureMapData t)
        {
            // The offset is recorded as the scaled offset.
            //  Revit: Scale then offset
            //  Rhino: Offset then scale
            t.scaleU = 1f / t.scaleU;
            t.scaleV = 1f / t.scaleV;
            t.offsetU = t.scaleU * t.offsetU;
            t.offsetV = t.scaleV * t.offsetV;
        }

        string debugRevitUVMatrix(TextureMapData t)
        {
            // Undoes invertScale for display: data inverted from scale 4 and offset 2 on both axes
            // gives "4 4 2 2", space-separated.
            return "" + (1f / t.scaleU) + " " + (1f / t.scaleV) + " " + t.offsetU / t.scaleU + " " + t.offsetV / t.scaleV;
        }

        Vector4 toRevitUVMatrix(TextureMapData t)
        {
            // Same inversion as debugRevitUVMatrix but as a Vector4 (scaleU, scaleV, offsetU,
            // offsetV) back in the original real-world units.
            return new Vector4((1f / t.scaleU), (1f / t.scaleV), t.offsetU / t.scaleU, t.offsetV / t.scaleV);
        }

        private TextureMapData RevitLookForTextureMap(JsonObject m, string name, int debugId = -1)
        {
            // Follows name, ConnectedValues, the single child, then Value to the connected texture
            // and parses it; returns null when the property has no connected texture or parsing
            // finds no image.
            JsonObject obj = RevitAccessPath(m, new List<string>() { name, "ConnectedValues", "*", "Value" });
            if (obj != null)
            {
                TextureMapData tmp = RevitParseTextureMap(obj, name, debugId);
                // Extra warning trace emitted only for material id 8129811; it does not affect the
                // returned data.
                if (debugId == 8129811)
                {
                    if (obj != null)
                    {
                        DebugLogWarning("! Yay ! " + debugId + " " + name);
                    }
                    else
                    {
                        DebugLogWarning("! Noo ! " + debugId + " " + name);
                    }
                }
                return tmp;
            }
            return null;
        }

        /// <summary>
        /// Builds the material in stages: resolve a decal, determine the schema from BaseSchema or
        /// by inference, fall back to the Generic block when no schema map applies, and
        /// special-case WaterSchema. It then reads transparency, texture, reflectance, bump,
        /// emission and tint through MapName. Ceramic, metal, glass and hardwood overrides follow
        /// in that order before the specular values are derived. Later overrides win over earlier
        /// ones, so reordering them changes results.
        /// </summary>
        private void CreateRevitShader(Material outMaterial, JsonObject data, int id, out bool isTransparent)
        {
            // RevitSchemaMapsRev is tested because it is the dictionary read below; both are
            // filled together.
            if (RevitSchemaMapsRev == null)
            {
                CreateSchemaMaps();
            }

            // 1. Construct schema_map and find base schema
            Dictionary<string, string> schemaMap = null;
            string revitType = "";
            // data itself is indexed without a null check; a null Appearance object is handled by
            // the fallback further down.
            JsonObject appearance = data["Appearance"].AsObject;
            if (appearance != null)
            {
                // A decal appearance is recognised by decalelementId plus decal-1; its nested
                // DecalAppearance value replaces the outer appearance, so schema and properties
                // come from the decal. If that chain is broken the outer appearance is kept.
                if (ValidProperty(appearance, "decalelementId") && ValidProperty(appearance, "decal-1"))
                {
                    try
                    {
                        appearance = appearance["decal-1"].AsObject["Value"].AsObject["DecalAppearance"].AsObject["Value"].AsObject;
                    }
                    catch (Exception ex)
                    {
                        DebugLog("Warning, missing decal-1/Value/DecalAppearance/Value " + ex.Message + "\n\n" + ex.StackTrace);
                        // ignore, it will apply its own fallbacks elsewhere
                    }
                }

                // The sentinel fallback lets the code below tell a missing BaseSchema from a real
                // one.
                revitType = GetRevitString(appearance, "BaseSchema", "NO_SCHEMA_AVALABLE");
                if (revitType == "NO_SCHEMA_AVALABLE")
                {
                    // Try to match revitType based off most like to least like
                    foreach (var keyval in RevitSchemaMapsRev)
                    {
                        // Each schema is tried in dictionary order by checking whether the
                        // appearance holds that schema's key for generic_diffuse; every one of the
                        // 18 reverse maps has that entry, so the indexer finds a key. The first
                        // hit wins, and shared keys decide ties: WaterSchema and MetalSchema both
                        // resolve generic_diffuse to diffuse_color, PrismLayeredSchema and
                        // PrismMetalSchema both to diffuse_map.
                        if (ValidProperty(appearance, keyval.Value["generic_diffuse"]))
                        {
                            revitType = keyval.Key;
                            break;
                        }
                    }
                    // Keys that are no schema's diffuse key give further hints, tried in this
                    // order.
                    if (revitType == "NO_SCHEMA_AVALABLE" && ValidProperty(appearance, "glazing_reflectance"))
                    {
                        revitType = "GlazingSchema";
                    }
                    if (revitType == "NO_SCHEMA_AVALABLE" && ValidProperty(appearance, "metal_color"))
                    {
                        revitType = "MetalSchema";
                    }
                    if (revitType == "NO_SCHEMA_AVALABLE" && ValidProperty(appearance, "generic_diffuse"))
                    {
                        // GenericSchema has no map, so later MapName calls return generic_* names
                        // unchanged and the appearance is read with them directly.
                        revitType = "GenericSchema";
                    }
                    if (revitType == "NO_SCHEMA_AVALABLE")
                    {
                        // Lists every appearance key to help diagnose unknown schemas; the
                        // sentinel stays as revitType, has no map, and sends the code into the
                        // Generic fallback below.
                        DebugLog(
                            "NO_SCHEMA_AVALABLE "
                            + revitType + " " + id + " failed to infer material type " +
                            string.Join("\n", appearance.Select(x => x.Key).ToArray())
                            );
                    }
                    else
                    {
                        DebugLog(
                            "Fallback found: revitType inferred to be " + revitType + "\n" +
                            string.Join("\n", appearance.Select(x => x.Key).ToArray())
                            );
                    }
                }
                // GenericSchema and unrecognised names get a null map.
                schemaMap = RevitSchemaMapsRev.ContainsKey(revitType) ? RevitSchemaMapsRev[revitType] : null;
            }
            // The Generic-block path runs when there is no appearance, or when the schema has no
            // map and is not GenericSchema, which carries on with a null map.
            if (appearance == null || (schemaMap == null && revitType != "GenericSchema"))
            {
                // Fall back onto the "Generic properties" which are also provided in Appearance
                appearance = data["Generic"].AsObject;
                if (appearance == null)
                {
                    // No Generic properties provided, so we'll make up some weak fallback information.
                    outMaterial.Init(BlendModePortable.Opaque);
                    // Red opaque placeholder for materials with neither a usable Appearance nor a
                    // Generic block.
                    outMaterial.Color = new Color(1, 0, 0, 1);
                    outMaterial.ConceptualColor = outMaterial.Color;
                    outMaterial.EmissionColor = Color.black;
                    outMaterial.MaterialSource = SourceType.Revit;
                    isTransparent = false;
                    DebugLog("Generic fallback failed " + id);
                    return;
                }
                DebugLog("Using Generic fallback " + id);

                // Generic Transparency 0.3 gives opacity 0.7 and Fade; 0 gives 1 and Opaque.
                float transparency = 1.0f - GetFloat(appearance, "Transparency", 0.0f);

                outMaterial.Init(BlendModeFromTransparent(transparency != 1));
                // The Generic color is 0–255 with no gamma: premul 1/255 and gamma 1 turn [255,
                // 128, 0] into (1, 0.502, 0), and a missing color falls back to yellow.
                outMaterial.Color = GetColor(appearance, "Color", new Color(1, 1, 0, 1), 1.0f / 255.0f, 1.0f);
                outMaterial.ConceptualColor = outMaterial.Color;
                outMaterial.Opacity = transparency;
                isTransparent = transparency != 1;
                outMaterial.ReflectAmount = 0.0f;
                outMaterial.MaterialSource = SourceType.Revit;
                return;
            }

            if (revitType == "WaterSchema")
            {
                // WaterSchema skips every mapped property and uses the fixed preset, and is
                // reported transparent.
                CreateWaterShader(outMaterial);
                isTransparent = true;
                return;
            }

            // 2. Apply remaining SchemaMap

            //
            // Transparency
            //

            float transparencyRate = 0;
            // A texture connected to the transparency property takes precedence over its numeric
            // value; when such a map exists, transparencyRate stays 0.
            TextureMapData transparencyThing = RevitLookForTextureMap(appearance, MapName(schemaMap, "generic_transparency"));
            bool hasTransparencyMap = false;
            if (transparencyThing != null)
            {
                hasTransparencyMap = true;
            }
            else
            {
                transparencyRate = GetRevitFloat(appearance, MapName(schemaMap, "generic_transparency"), 0.0f);
            }

            // The two glass schemas get glass treatment whatever their transparency values are.
            bool hasTransparencyTreatment = revitType == "GlazingSchema" || revitType == "SolidGlassSchema";
            if (transparencyThing == null)
            {
                // No reverse map holds this key, so MapName returns it unchanged and perforations
                // are read from metal_perforations_shader directly; a map found here is typed as
                // cutout, not as a transparency map.
                transparencyThing = RevitLookForTextureMap(appearance, MapName(schemaMap, "metal_perforations_shader"));
            }

            //
            // Opacity & blend mode
            //
            bool isTranslucentBlend = hasTransparencyTreatment || transparencyRate > 0;
            // A transparency or perforation texture on a non-translucent material gives
            // CutoutWithAlpha; otherwise glass or a positive transparency rate gives Fade, and the
            // rest Opaque. Glass with a transparency map still gets Fade.
            BlendModePortable blendMode = (transparencyThing != null && !isTranslucentBlend) ? BlendModePortable.CutoutWithAlpha : BlendModeFromTransparent(isTranslucentBlend);
            outMaterial.Init(blendMode);

            // 
            // Color
            //
            TextureMapData colorThing = RevitLookForTextureMap(appearance, MapName(schemaMap, "generic_diffuse"), id);
            Texture colorTex = null;
            // The UV transform comes from the color map when there is one, else from the
            // transparency map, so both textures share one transform.
            if (colorThing != null || transparencyThing != null)
            {
                TextureMapData key = colorThing != null ? colorThing : transparencyThing;
                outMaterial.MainTex_ScaleAndOffset = new Vector4(key.scaleU, key.scaleV, key.offsetU, key.offsetV);
                outMaterial.MainTex_Angle = key.angle;
            }
            if (colorThing != null)
            {
                // Characteristic of PNG vs JPG images can not be known until they are loaded, so passing true below is a guess
                colorTex = new Texture(colorThing.imageName, true, Texture.TextureType.Normal, ""); // Guessing true here
                // The Texture keeps the encoded imageName with its tran and tile commands, while
                // TextureFileName points at the bare file when it is known.
                if (!string.IsNullOrEmpty(colorThing.fileName))
                {
                    colorTex.TextureFileName = colorThing.fileName;
                }
                outMaterial.MainTex = colorTex;
                // Image fade defaults to 1 when the schema gives none.
                outMaterial.MainTexAmount = colorTex == null ? 0.0f : GetRevitFloat(appearance, MapName(schemaMap, "generic_diffuse_image_fade"), 1.0f);
                outMaterial.MainTexGain = colorThing.colorGain;
            }
            else
            {
                outMaterial.MainTexAmount = 0.0f;
            }

            // 
            // Other properties
            //

            Color fallbackDiffuse = Color.white;

            // The diffuse color is read from the same property as the diffuse texture; when that
            // property's Value is not an array the color stays white.
            Color a_diffuse = GetRevitColor(appearance, MapName(schemaMap, "generic_diffuse"), fallbackDiffuse);
            float a_reflectance = GetRevitFloat(appearance, MapName(schemaMap, "generic_reflectivity_at_0deg"), 0.0f);
            // Glossiness defaults to 0.95 when the schema has no value for it.
            float a_glossy = GetRevitFloat(appearance, MapName(schemaMap, "generic_glossiness"), 0.95f);

            float reflectance = a_reflectance;

            // -1 marks a value not yet chosen; nothing in this method assigns either before the
            // defaults are derived near the end.
            float reflectSpecAmount = -1, reflectSpecSize = -1;

            // Both metal flags come from generic_is_metal here and are set to 1 later for any
            // material with metal_type.
            outMaterial.ReflectMetal = GetRevitFloat(appearance, MapName(schemaMap, "generic_is_metal"), 0.0f);

            outMaterial.SpecularMetal = GetRevitFloat(appearance, MapName(schemaMap, "generic_is_metal"), 0.0f);

            if (revitType == "MirrorSchema")
            {
                reflectance = 1.0f;
            }

            // Glass should calculate opacity using reflectance.
            float opacity = 1.0f - transparencyRate;
            // Glass opacity scales with reflectance: rate 0 with reflectance 0.5 gives 1 × 0.5 ×
            // 0.8 = 0.4 before the remapping below.
            if (hasTransparencyTreatment)
            {
                opacity *= a_reflectance * 0.8f;
            }

            // Any non-zero opacity is remapped so that it never drops below the minimum
            float MINIMIM_OPACITY_METAL = 0.1f;
            // Non-zero opacity is mapped into [0.1, 1]: 0.4 becomes 0.4 × 0.9 + 0.1 = 0.46, 1
            // stays 1, and 0 stays 0.
            opacity = opacity == 0 ? 0 :
                (opacity * (1f - MINIMIM_OPACITY_METAL)) + MINIMIM_OPACITY_METAL;

            outMaterial.Opacity = opacity;

            // Reported transparency follows the blend decision, not the final opacity, so a cutout
            // material reports false.
            isTransparent = isTranslucentBlend;

            ///////////

            bool transparencyBumpMap = false;
            // When the schema's bump map is absent, the literal metal_pattern_shader key is tried,
            // which MapName would leave unchanged anyway.
            TextureMapData mainBumpThing = RevitLookForTextureMap(appearance, MapName(schemaMap, "generic_bump_map"));
            if (mainBumpThing == null)
            {
                transparencyBumpMap = true;
                mainBumpThing = RevitLookForTextureMap(appearance, "metal_pattern_shader");
            }

            if (mainBumpThing != null)
            {
                Texture bumpTex = new Texture(mainBumpThing.imageName, true, Texture.TextureType.Bump, ""); // Guessing true here
                if (!string.IsNullOrEmpty(mainBumpThing.fileName))
                {
                    bumpTex.TextureFileName = mainBumpThing.fileName;
                }
                outMaterial.BumpMap = bumpTex;
                // The amount key matches where the bump came from: metal_pattern_height for the
                // pattern fallback, the mapped bump amount otherwise. Both default to 0, so a bump
                // texture with no amount gets BumpAmount 0.
                if (transparencyBumpMap)
                {
                    outMaterial.BumpAmount = GetRevitFloat(appearance, "metal_pattern_height", 0.0f);
                }
                else
                {
                    outMaterial.BumpAmount = GetRevitFloat(appearance, MapName(schemaMap, "generic_bump_amount"), 0.0f);
                }
            }
            else
            {
                outMaterial.BumpAmount = 0.0f;
            }

            float emission = GetRevitFloat(appearance, MapName(schemaMap, "generic_self_illum_luminance"), 0.0f);
            // Luminance is compressed by a square root and scaled by 0.015 × 8 = 0.12: luminance
            // 100 becomes 10 × 0.12 = 1.2, which multiplies the filter color, and a missing filter
            // color is black, giving no emission.
            emission = Sqrt(emission) * 0.015f;
            emission *= 8f;
            outMaterial.EmissionColor = emission * GetRevitColor(appearance, MapName(schemaMap, "generic_self_illum_filter_map"), Color.black);

            Color tintColor = Color.white;

            // The tint color is read only when the toggle is a non-zero number; otherwise the tint
            // stays white.
            if (GetRevitFloat(appearance, MapName(schemaMap, "common_Tint_toggle"), 0.0f) != 0.0f)
            {
                tintColor = GetRevitColor(appearance, MapName(schemaMap, "common_Tint_color"));
            }

            ////////// Specific Type Details

            float ceramic_type = GetRevitFloat(appearance, "ceramic_type", -1);
            // The -1 fallback separates missing ceramic data from application 0; an application
            // value outside 0–2 leaves glossiness and reflectance as read.
            if (ceramic_type != -1)
            {
                // finish: 0 = glossy, 1 = satin, 2 = matte
                float ceramic_application = GetRevitFloat(appearance, "ceramic_application", 0.0f);
                if (ceramic_application == 0)
                {
                    a_glossy = 0.97f;
                    reflectance = 0.3f;
                }
                else if (ceramic_application == 1)
                {
                    a_glossy = 0.6f;
                    reflectance = 0.15f;
                }
                else if (ceramic_application == 2)
                {
                    a_glossy = 0.2f;
                    reflectance = 0.0f;
                }
            }

            float metalMaterial = GetRevitFloat(appearance, "metal_type", -1);
            if (metalMaterial != -1)
            {
                float metalFinish = GetRevitFloat(appearance, "metal_finish", 3.0f);
                // Each metal preset multiplies the diffuse color by a fixed tint and sets
                // reflectance; type 1 uses the appearance's metal_color instead. A metal_type
                // outside 0–7 changes neither but still gets the finish and metal flags below.
                if (metalMaterial == 0)
                {
                    // Aluminum
                    a_diffuse *= sRGBToLinear(220, 220, 220);
                    reflectance = 1.0f - 0.25f;
                }
                else if (metalMaterial == 1)
                {
                    // user set color
                    a_diffuse *= GetRevitColor(appearance, "metal_color", Color.white);
                    reflectance = 1 - .1f;
                    // Types 1 and 7 ignore the read finish and use finish 3, giving glossiness
                    // 0.3.
                    metalFinish = 3;
                }
                else if (metalMaterial == 2)
                {
                    // Steel
                    a_diffuse *= sRGBToLinear(230, 230, 230);
                    reflectance = 1 - .03f;
                }
                else if (metalMaterial == 3)
                {
                    // Copper
                    a_diffuse *= sRGBToLinear(245, 184, 142);
                    reflectance = 1 - .04f;
                }
                else if (metalMaterial == 4)
                {
                    // Gold
                    a_diffuse *= sRGBToLinear(240, 218, 127);
                    reflectance = 1 - .04f;
                }
                else if (metalMaterial == 5)
                {
                    // Bronze
                    a_diffuse *= sRGBToLinear(198, 179, 145);
                    reflectance = 1.0f - 0.25f;
                }
                else if (metalMaterial == 6)
                {
                    // Titanium
                    a_diffuse *= sRGBToLinear(220, 220, 220);
                    reflectance = 1 - .1f;
                }
                else if (metalMaterial == 7)
                {
                    // Platinum
                    a_diffuse *= sRGBToLinear(220, 220, 220);
                    reflectance = 1 - .1f;
                    metalFinish = 3;
                }
                // Finishes 0–3 map to glossiness 0.97, 0.85, 0.6 and 0.3; finish 3 applies when
                // metal_finish is missing, and any other value keeps 1.0 and logs it.
                float metalFinishSpecular = 1.0f;
                if (metalFinish == 0)
                {
                    metalFinishSpecular = 0.97f;
                }
                else if (metalFinish == 1)
                {
                    metalFinishSpecular = 0.85f;
                }
                else if (metalFinish == 2)
                {
                    metalFinishSpecular = 0.6f;
                }
                else if (metalFinish == 3)
                {
                    metalFinishSpecular = 0.3f;
                }
                else
                {
                    DebugLog("Unexpected metal_finish " + metalFinish);
                }
                // Metal glossiness overwrites whatever the schema or ceramic step set.
                a_glossy = metalFinishSpecular;

                outMaterial.ReflectMetal = 1.0f;
                outMaterial.SpecularMetal = 1.0f;
            }

            // Runs after the metal step, so glass values win over metal settings on a glass
            // schema.
            if (hasTransparencyTreatment)
            {
                reflectance = 0.98f;
                outMaterial.OpacityStyle = 0.4f;
                if (revitType == "SolidGlassSchema")
                {
                    outMaterial.ReflectByAngle = 0.84f;
                }
                a_glossy = 0.92f;
            }

            if (transparencyThing != null)
            {
                // Culling is turned off whenever a transparency or perforation texture exists.
                outMaterial.Cull = (int)CullMode.Off;
                // Replaces the color texture chosen above: the transparency image becomes MainTex,
                // typed Transparency when it came from generic_transparency and Cutout when it
                // came from perforations, with the color image name as the last argument, or ""
                // when there is no color map.
                outMaterial.MainTex = new Texture(transparencyThing.imageName, true, hasTransparencyMap ? Texture.TextureType.Transparency : Texture.TextureType.Cutout,
                    (colorThing != null ? colorThing.imageName : "")); // Guessing true here
                if (!string.IsNullOrEmpty(transparencyThing.fileName))
                {
                    outMaterial.MainTex.TextureFileName = transparencyThing.fileName;
                }
                outMaterial.MainTexAmount = GetRevitFloat(appearance, MapName(schemaMap, "generic_diffuse_image_fade"), 1.0f);
            }

            // hardwood_finish raises reflectance by up to 0.2: finish 0 adds 0.2, finish 1.5 adds
            // 0.1, finish 3 or more adds nothing, and the sum is clamped to 1.
            float waterfinish = GetRevitFloat(appearance, "hardwood_finish", -1);
            if (waterfinish != -1)
            {
                reflectance = Clamp01(reflectance + 0.2f * Clamp01((3.0f - waterfinish) / 3.0f));
            }

            // Final values are written only after every override, so the steps above work on
            // locals and only the last assignment counts.
            outMaterial.Color = a_diffuse;
            outMaterial.Tint = tintColor;
            outMaterial.ReflectAmount = reflectance;
            outMaterial.ReflectGlossiness = a_glossy;

            // With reflectance 0.3 and glossiness 0.97: 3 × 0.3 × (1 + 0.37 / 0.4) = 0.9 × 1.925 ≈
            // 1.73. The glossiness term is clamped before dividing, so it adds at most 2.5 to the
            // factor.
            if (reflectSpecAmount == -1)
            {
                // Use default reflective amount and size
                reflectSpecAmount = (3.0f * reflectance) * (1.0f + Clamp01(a_glossy - 0.6f) / 0.4f);
            }
            // With glossiness 0.97: 0.35 × 0.03 + 0.1 ≈ 0.11; lower glossiness gives a larger
            // size, up to 0.45 at glossiness 0.
            if (reflectSpecSize == -1)
            {
                // Use default reflective amount and and size
                reflectSpecSize = 0.35f * (1 - a_glossy) + 0.1f;
            }

            outMaterial.SpecularAmount = reflectSpecAmount;
            outMaterial.SpecularSize = reflectSpecSize;

            outMaterial.MaterialSource = SourceType.Revit;

            //
            //  Final color if we can find it also
            //

            JsonObject generic = data["Generic"].AsObject;
            // ConceptualColor uses the Generic block's 0–255 color, scaled by 1/255 without gamma,
            // and ignores the appearance color; only without a Generic block does it copy the
            // final Color.
            if (generic != null)
            {
                outMaterial.ConceptualColor = GetColor(generic, "Color", new Color(1, 1, 0, 1), 1.0f / 255.0f, 1.0f);
            }
            else
            {
                outMaterial.ConceptualColor = outMaterial.Color;
            }

            // Becomes the suffix of the composed name in ConvertMaterialContainerToMaterial, e.g.
            // "(HardwoodSchema)".
            outMaterial.Name = "(" + revitType + ")";
        }

        /// <summary>
        /// Reads the flat generic format: opacity from mat.opacity, a texture file from tex.file,
        /// and a diffuse array clr.diffuse used as is, without gamma. A caught exception is logged
        /// and stored as the material name, and MaterialSource is set to Generic in either case.
        /// </summary>
        private void CreateGenericShader(Material outMaterial, JsonObject m, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                // mat.opacity is an array; only element 0 is used, and a missing key means 1.
                float opacity = ValidProperty(m, "mat.opacity") ? m["mat.opacity"].AsArray[0].AsFloatValue : 1.0f;
                BlendModePortable blendMode = BlendModeFromTransparent(opacity != 1);
                string tex_file = GetString(m, "tex.file", "");
                Texture tex = null;
                if (tex_file != "")
                {
                    // The extension test takes the last three characters in lower case, so
                    // "Wall.PNG" counts as PNG; a name shorter than three characters throws here
                    // and ends in the catch.
                    string extension = tex_file.Substring(tex_file.Length - 3).ToLower();
                    bool pngOnDisk = extension == "png";
                    tex = new Texture(tex_file, true, Texture.TextureType.Normal, ""); // Guessing true here
                    // Only opaque materials with a PNG file are flagged, letting the material
                    // switch to cutout if the texture turns out to hold transparency; other
                    // extensions are not flagged.
                    if (blendMode == BlendModePortable.Opaque && pngOnDisk)
                    {
                        outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
                    }
                }
                outMaterial.Init(blendMode);

                Color newColor = Color.white;

                // Only the first three elements are read; alpha is set to 1 because transparency
                // comes from mat.opacity.
                JsonArray clr_diffuse = ValidProperty(m, "clr.diffuse") ? m["clr.diffuse"].AsArray : null;
                if (clr_diffuse != null)
                {
                    newColor.r = clr_diffuse[0].AsFloatValue;
                    newColor.g = clr_diffuse[1].AsFloatValue;
                    newColor.b = clr_diffuse[2].AsFloatValue;
                    newColor.a = 1.0f;
                }
                outMaterial.Color = newColor;
                outMaterial.ConceptualColor = newColor;

                outMaterial.Opacity = opacity;
                isTransparent = opacity != 1.0f;

                if (tex != null)
                {
                    outMaterial.MainTex = tex;
                    outMaterial.MainTexAmount = 1.0f;
                }
                else
                {
                    outMaterial.MainTexAmount = 0.0f;
                }
            }
            catch (Exception ex)
            {
                DebugLog("Exception " + ex.Message + "\n\n" + ex.StackTrace);
                outMaterial.Name = ex.Message;
            }
            outMaterial.MaterialSource = SourceType.Generic;
        }

        /// <summary>
        /// Same structure as CreateGenericShader over the keys Opacity, Texture and Color, where
        /// Color is a labeled 0–255 object scaled by 1/255 without gamma.
        /// </summary>
        private void CreateSketchUpShader(Material outMaterial, JsonObject m, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                float opacity = GetFloat(m, "Opacity", 1.0f);
                BlendModePortable blendMode = BlendModeFromTransparent(opacity != 1);
                string tex_file = GetString(m, "Texture", "");
                Texture tex = null;
                if (tex_file != "")
                {
                    string extension = tex_file.Substring(tex_file.Length - 3).ToLower();
                    bool pngOnDisk = extension == "png";
                    tex = new Texture(tex_file, true, Texture.TextureType.Normal, ""); // Guessing true here
                    if (blendMode == BlendModePortable.Opaque && pngOnDisk)
                    {
                        outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
                    }
                }
                outMaterial.Init(blendMode);

                Color newColor = GetColorWithLabels(m, "Color", Color.white, 1.0f / 255.0f);
                outMaterial.Color = newColor;
                outMaterial.ConceptualColor = newColor;

                outMaterial.Opacity = opacity;
                isTransparent = (opacity != 1.0f);

                if (tex != null)
                {
                    outMaterial.MainTex = tex;
                    outMaterial.MainTexAmount = 1.0f;
                }
                else
                {
                    outMaterial.MainTexAmount = 0.0f;
                }

                // The empty name becomes the suffix in the composed name unless it equals
                // Material.DefaultName.
                outMaterial.Name = "";
            }
            catch (Exception ex)
            {
                DebugLog("Exception " + ex.Message + "\n\n" + ex.StackTrace);
                outMaterial.Name = ex.Message;
            }
            outMaterial.MaterialSource = SourceType.SketchUp;
        }

        /// <summary>
        /// Opacity is 1 − Transparency; a TextureName brings rotation and 1 / Scale UV factors, the
        /// diffuse color comes from a raw DiffuseColor array, and reflection depends on how opaque
        /// the material is.
        /// </summary>
        private void CreateArchiCADShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                float opacity = 1.0f - GetFloat(m, "Transparency", 0.0f);
                BlendModePortable blendMode = BlendModeFromTransparent(opacity != 1);
                string tex_file = GetString(m, "TextureName", "");
                Texture tex = null;
                if (tex_file != "")
                {
                    bool isTransparentMap = GetBool(m, "IsTransparentPattern", false);
                    bool hasAlphaChannel = GetBool(m, "HasAlphaChannel", false);
                    tex = new Texture(tex_file, true, Texture.TextureType.Normal, ""); // Guessing true here
                    // Cutout switching is requested only for an opaque material whose data marks
                    // the pattern as transparent and the image as having an alpha channel.
                    if (blendMode == BlendModePortable.Opaque && hasAlphaChannel && isTransparentMap)
                    {
                        outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
                    }
                    outMaterial.MainTex_Angle = GetFloat(m, "TextureRotation", 0.0f);
                    // ScaleX 2 gives a U factor of 0.5; a missing scale gives 1.
                    outMaterial.MainTex_ScaleAndOffset.X = 1.0f / GetFloat(m, "ScaleX", 1);
                    outMaterial.MainTex_ScaleAndOffset.Y = 1.0f / GetFloat(m, "ScaleY", 1);
                }
                // Opacity below 0.7 gets glass-like settings: reflection 0.8, glossiness 0.94 and
                // OpacityStyle 0.5. Otherwise Shininess 60–100 ramps reflection from 0 to 0.6, so
                // Shininess 80 gives 0.3.
                if (opacity < 0.7f)
                {
                    outMaterial.ReflectAmount = 0.8f;
                    outMaterial.OpacityStyle = 0.5f;
                    outMaterial.ReflectGlossiness = 0.94f;
                }
                else
                {
                    outMaterial.ReflectAmount = 0.6f * Linstep(60, 100, GetFloat(m, "Shininess", 0.0f));
                    outMaterial.ReflectGlossiness = 0.9f;
                }
                outMaterial.Init(blendMode);

                Color newColor = Color.white;

                JsonArray clr_diffuse = ValidProperty(m, "DiffuseColor") ? m["DiffuseColor"].AsArray : null;
                if (clr_diffuse != null)
                {
                    newColor.r = clr_diffuse[0].AsFloatValue;
                    newColor.g = clr_diffuse[1].AsFloatValue;
                    newColor.b = clr_diffuse[2].AsFloatValue;
                    newColor.a = 1.0f;
                }
                outMaterial.Color = newColor;
                outMaterial.ConceptualColor = newColor;

                outMaterial.Opacity = opacity;
                isTransparent = opacity != 1.0f;

                if (tex != null)
                {
                    outMaterial.MainTex = tex;
                    outMaterial.MainTexAmount = 1.0f;
                }
                else
                {
                    outMaterial.MainTexAmount = 0.0f;
                }
                outMaterial.Name = "";
            }
            catch (Exception ex)
            {
                DebugLog("CreateArchiCADShader Exception " + ex.Message + "\n\n" + ex.StackTrace);
                outMaterial.Name = ex.Message;
            }
            outMaterial.MaterialSource = SourceType.SketchUp;
        }

        /// <summary>
        /// Reads Diffuse and Emissive arrays with channels raised to 1/2.2, Shininess for
        /// reflection through Linstep(60, 100), and opacity as 1 − Transparency. Mode is set
        /// directly from the opacity, and no texture is used (MainTexAmount 0).
        /// </summary>
        private void CreateNavisWorksShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                Color diffuseColor = GetColor(m, "Diffuse", Color.white, 1.0f, 2.2f);
                Color emissiveColor = GetColor(m, "Emissive", Color.black, 1.0f, 2.2f);
                float shininess = GetFloat(m, "Shininess", 0.0f);
                float opacity = 1.0f - GetFloat(m, "Transparency", 0.0f);
                outMaterial.ReflectAmount = 0.6f * Linstep(60, 100, shininess);
                outMaterial.Mode = BlendModeFromTransparent(opacity != 1.0f);

                outMaterial.Color = diffuseColor;
                outMaterial.ConceptualColor = diffuseColor;
                outMaterial.EmissionColor = emissiveColor;
                outMaterial.Opacity = opacity;

                outMaterial.MainTexAmount = 0.0f;
            }
            catch (Exception ex)
            {
                DebugLog("CreateNavisWorksShader Exception " + ex.Message + "\n\n" + ex.StackTrace);
                outMaterial.Name = ex.Message;
            }
        }

        /// <summary>
        /// Per-map settings from a Textures entry: repeat and offset go straight into
        /// MainTex_ScaleAndOffset and AlphaConstant into MainTexAmount.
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

        private RhinoTextureInfo GetRhinoTexture(JsonObject m, string whichMap)
        {
            // Returns null only when the map key is absent; otherwise every field has a fallback
            // (repeat 1, offset 0, alpha 1, filename ""), so callers test GetRhinoTextureValid
            // rather than null alone.
            RhinoTextureInfo rhinoTex = null;
            if (ValidProperty(m, whichMap))
            {
                m = m[whichMap].AsObject;
                rhinoTex = new RhinoTextureInfo();
                rhinoTex.Filename = GetString(m, "Filename", "");
                rhinoTex.AlphaConstant = GetFloat(m, "AlphaConstant", 1);
                rhinoTex.RotationAngle = GetFloat(m, "RotationAngle", 0);
                rhinoTex.URepeat = GetFloat(m, "U-Repeat", 1);
                rhinoTex.VRepeat = GetFloat(m, "V-Repeat", 1);
                rhinoTex.UOffset = GetFloat(m, "U-Offset", 0);
                rhinoTex.VOffset = GetFloat(m, "V-Offset", 0);
            }
            return rhinoTex;
        }

        private bool GetRhinoTextureValid(RhinoTextureInfo rhinoTex)
        {
            // A map counts only when it exists and names a file.
            return rhinoTex != null && !String.IsNullOrEmpty(rhinoTex.Filename);
        }

        /// <summary>
        /// Colors are 0–255 arrays scaled by 1/255 and raised to 1/2.2, so [255, 128, 0] becomes
        /// about (1, 0.73, 0). Opacity is 1 − Transparency, and Reflectivity goes straight to
        /// ReflectAmount.
        /// </summary>
        private void CreateRhinoShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                Color diffuseColor = GetColor(m, "DiffuseColor", Color.white, 1.0f / 255.0f, 2.2f);
                Color emissionColor = GetColor(m, "EmissionColor", Color.black, 1.0f / 255.0f, 2.2f);
                float reflectivity = GetFloat(m, "Reflectivity", 0.0f);
                float transparency = GetFloat(m, "Transparency", 0.0f);
                float opacity = 1.0f - transparency;
                RhinoTextureInfo tBitmap = null;
                RhinoTextureInfo tBump = null;
                RhinoTextureInfo tTransparency = null;
                // Without a Textures object all three maps stay null and the material is
                // untextured.
                JsonObject tm = m["Textures"].AsObject;
                if (tm != null)
                {
                    tBitmap = GetRhinoTexture(tm, "Bitmap");
                    tBump = GetRhinoTexture(tm, "Bump");
                    tTransparency = GetRhinoTexture(tm, "Transparency");
                }
                if (GetRhinoTextureValid(tBitmap))
                {
                    // With a valid transparency map, the cutout texture takes the transparency
                    // file and the bitmap is passed as its color image; otherwise the bitmap
                    // becomes a plain texture.
                    if (!GetRhinoTextureValid(tTransparency))
                    {
                        // Texture does not have any transparency so we create a normal texture
                        outMaterial.MainTex = new Texture(tBitmap.Filename, true, Texture.TextureType.Normal, ""); // Guessing true here
                    }
                    else
                    {
                        outMaterial.MainTex = new Texture(tTransparency.Filename, true, Texture.TextureType.Cutout, tBitmap.Filename); // Guessing true here
                    }
                    // AlphaConstant defaults to 1, so a map without it is used at full strength.
                    outMaterial.MainTexAmount = tBitmap.AlphaConstant;

                    // Rotation is applied about the UV origin.
                    outMaterial.MainTex_UVRotationCenter = Vector2.zero;
                    outMaterial.MainTex_Angle = tBitmap.RotationAngle;

                    float uOffset = tBitmap.UOffset;
                    float vOffset = tBitmap.VOffset;
                    outMaterial.MainTex_ScaleAndOffset =
                        new Vector4(
                            tBitmap.URepeat,
                            tBitmap.VRepeat,
                            uOffset,
                            vOffset);
                }
                else
                {
                    // A transparency map alone still yields a cutout texture with no color image,
                    // while MainTexAmount is 0.
                    if (GetRhinoTextureValid(tTransparency))
                    {
                        outMaterial.MainTex = new Texture(tTransparency.Filename, true, Texture.TextureType.Cutout, ""); // Guessing true here
                    }
                    outMaterial.MainTexAmount = 0.0f;
                }

                if (GetRhinoTextureValid(tBump))
                {
                    outMaterial.BumpMap = new Texture(tBump.Filename, true, Texture.TextureType.Bump, ""); // Guessing true here
                    // Bump strength is fixed at 1 regardless of the map data.
                    outMaterial.BumpAmount = 1.0f;
                }

                outMaterial.ReflectAmount = reflectivity;
                outMaterial.Mode = BlendModeFromTransparent(opacity != 1.0f);

                outMaterial.Color = diffuseColor;
                outMaterial.ConceptualColor = diffuseColor;
                outMaterial.EmissionColor = emissionColor;
                outMaterial.Opacity = opacity;
            }
            catch (Exception ex)
            {
                DebugLog("CreateRhinoShader Exception " + ex.Message + "\n\n" + ex.StackTrace);
                outMaterial.Name = ex.Message;
            }
        }

        /// <summary>
        /// OBJ texture entry: Scale and OriginOffset are three-component vectors of which only X
        /// and Y reach the UV transform, and BumpMultiplier becomes the bump amount.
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
            // Null when the key is absent; Scale falls back to one and OriginOffset to zero, and
            // only a three-element array replaces them.
            ObjTextureInfo ObjTex = null;
            if (ValidProperty(m, whichMap))
            {
                m = m[whichMap].AsObject;
                ObjTex = new ObjTextureInfo();
                ObjTex.Filename = GetString(m, "Filename", "");
                ObjTex.Scale = GetVector3(m, "Scale", Vector3.one);
                ObjTex.OriginOffset = GetVector3(m, "OriginOffset", Vector3.zero);
                ObjTex.TextureResolution = GetFloat(m, "TextureResolution", 0);
                ObjTex.BumpMultiplier = GetFloat(m, "BumpMultiplier", 0);
            }
            return ObjTex;
        }

        private bool GetObjTextureValid(ObjTextureInfo ObjTex)
        {
            return ObjTex != null && !String.IsNullOrEmpty(ObjTex.Filename);
        }

        /// <summary>
        /// Opacity comes from AlphaScale, diffuse and specular from arrays raised to 1/2.2 without
        /// 0–255 scaling, and textures from the Kd_Diffuse, bump_Bump and d_Alpha entries.
        /// </summary>
        private void CreateObjShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                float opacity = GetFloat(m, "AlphaScale", 1.0f);
                Color diffuseColor = GetColor(m, "DiffuseColor", Color.white, 1.0f, 2.2f);
                Color specularColor = GetColor(m, "SpecularColor", Color.gray, 1.0f, 2.2f);

                ObjTextureInfo tKd = null;
                ObjTextureInfo tBump = null;
                ObjTextureInfo tAlpha = null;

                JsonObject t = m["Textures"].AsObject;
                if (t != null)
                {
                    tKd = GetObjTexture(t, "Kd_Diffuse");
                    tBump = GetObjTexture(t, "bump_Bump");
                    tAlpha = GetObjTexture(t, "d_Alpha");
                }
                if (GetObjTextureValid(tKd))
                {
                    if (!GetObjTextureValid(tAlpha))
                    {
                        // Texture does not have any transparency so we create a normal texture
                        outMaterial.MainTex = new Texture(tKd.Filename, true, Texture.TextureType.Normal, ""); // Guessing true here
                    }
                    else
                    {
                        // The alpha map becomes the cutout texture with the diffuse map as its
                        // color image, as in CreateRhinoShader.
                        outMaterial.MainTex = new Texture(tAlpha.Filename, true, Texture.TextureType.Cutout, tKd.Filename); // Guessing true here
                    }
                    outMaterial.MainTexAmount = 1.0f;

                    outMaterial.MainTex_ScaleAndOffset = new Vector4(tKd.Scale.X, tKd.Scale.Y, tKd.OriginOffset.X, tKd.OriginOffset.Y);
                }
                else
                {
                    if (GetObjTextureValid(tAlpha))
                    {
                        outMaterial.MainTex = new Texture(tAlpha.Filename, true, Texture.TextureType.Cutout, "");
                    }
                    outMaterial.MainTexAmount = 0.0f;
                }

                if (GetObjTextureValid(tBump))
                {
                    outMaterial.BumpMap = new Texture(tBump.Filename, true, Texture.TextureType.Bump, ""); // Guessing true here
                    // BumpMultiplier defaults to 0, so a bump file without it gives BumpAmount 0.
                    outMaterial.BumpAmount = tBump.BumpMultiplier;
                }

                // Reflection is 0.3 times the clamped grayscale of the specular color, so it stays
                // within [0, 0.3].
                outMaterial.ReflectAmount = Clamp01(specularColor.grayscale) * 0.3f;
                outMaterial.Mode = BlendModeFromTransparent(opacity != 1.0f);

                outMaterial.Color = diffuseColor;
                outMaterial.ConceptualColor = diffuseColor;
                outMaterial.Opacity = opacity;
            }
            catch (Exception ex)
            {
                DebugLog("CreateObjShader Exception " + ex.Message + "\n\n" + ex.StackTrace);
                outMaterial.Name = ex.Message;
            }
        }

        /// <summary>
        /// Reads labeled Diffuse and Emissive colors without scaling or gamma, Opacity clamped to
        /// [0, 1], and glossiness as Shininess / 100 clamped, so 50 gives 0.5 and a missing value
        /// gives 0.01. The Texture, TransparentColor Texture and Bump Texture blocks each supply a
        /// FileName.
        /// </summary>
        private void CreateFBXShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                outMaterial.Color = GetColorWithLabels(m, "Diffuse", Color.white);
                outMaterial.EmissionColor = GetColorWithLabels(m, "Emissive", Color.black);
                outMaterial.Opacity = Clamp01(GetFloat(m, "Opacity", 1.0f));
                outMaterial.ReflectAmount = 0.0f;
                outMaterial.ReflectGlossiness = Clamp01(GetFloat(m, "Shininess", 1) / 100.0f);

                // TransparentColor Texture is the texture that controls transparency
                string tex_transparent = "";
                // A named transparency texture drives cutout texturing and the blend mode chosen
                // below.
                JsonObject j = ValidProperty(m, "TransparentColor Texture") ? m["TransparentColor Texture"].AsObject : null;
                if (j != null)
                {
                    tex_transparent = GetString(j, "FileName", "");
                }

                JsonObject texMap = ValidProperty(m, "Texture") ? m["Texture"].AsObject : null;
                outMaterial.MainTexAmount = 0.0f;
                if (texMap != null)
                {
                    string tex = GetString(texMap, "FileName", "");
                    Texture tex_color = null;
                    // With a transparency file the cutout texture takes it first and the color
                    // file as its color image; otherwise a plain color texture is built.
                    if (tex != "" || tex_transparent != "")
                    {
                        if (tex_transparent == "")
                            // It's a standard RGB texture
                            tex_color = new Texture(
                                tex,
                                true,
                                Texture.TextureType.Normal,
                                "");
                        else
                            // The texture is affected by the transparency texture.
                            tex_color = new Texture(
                                tex_transparent,
                                true,
                                Texture.TextureType.Cutout,
                                tex);
                    }
                    outMaterial.MainTex = tex_color;
                    outMaterial.MainTexAmount = 1.0f;
                }
                else if (tex_transparent != "")
                {
                    // A transparency texture without a Texture block gives a cutout with no color
                    // image, and MainTexAmount stays at the 0 set above.
                    outMaterial.MainTex = new Texture(
                        tex_transparent,
                        true,
                        Texture.TextureType.Cutout,
                        "");
                }

                JsonObject assetBumpMap = ValidProperty(m, "Bump Texture") ? m["Bump Texture"].AsObject : null;
                if (assetBumpMap != null)
                {
                    string bumpFile = GetString(assetBumpMap, "FileName", "");
                    if (bumpFile != "")
                    {
                        outMaterial.BumpMap = new Texture(bumpFile, true, Texture.TextureType.Bump, ""); // Guessing true here
                        outMaterial.BumpAmount = 1.0f;
                    }
                }

                // Partial opacity gives Fade even with a transparency texture; full opacity gives
                // CutoutWithAlpha when a transparency file exists, else Opaque.
                outMaterial.Mode = (
                    outMaterial.Opacity != 1 ?
                    BlendModePortable.Fade :
                    tex_transparent == "" ? BlendModePortable.Opaque : BlendModePortable.CutoutWithAlpha);
                outMaterial.ConceptualColor = outMaterial.Color;
            }
            catch (Exception ex)
            {
                DebugLog("CreateObjShader Exception " + ex.Message + "\n\n" + ex.StackTrace);
                outMaterial.Name = ex.Message;
            }
        }

        /// <summary>
        /// Forward maps per schema name, from schema-specific key to generic name; several keys may
        /// share one generic name.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> RevitSchemaMaps;
        /// <summary>
        /// Reverse maps per schema name, from generic name to one schema-specific key; MapName and
        /// schema inference read only these.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> RevitSchemaMapsRev;
        /// <summary>
        /// Fills both dictionaries for 18 schemas. CreateRevitShader calls it lazily, so both stay
        /// null until the first such conversion on this instance.
        /// </summary>
        private void CreateSchemaMaps()
        {
            RevitSchemaMaps = new Dictionary<string, Dictionary<string, string>>();
            RevitSchemaMapsRev = new Dictionary<string, Dictionary<string, string>>();
            Dictionary<string, string> WaterSchemaDict = new Dictionary<string, string> {
            {"water_color_by_object", "color_by_object"},
            {"diffuse_color", "generic_diffuse"},
            {"water_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"water_reflectivity_at_0deg", "generic_reflectivity_at_0deg"},
            {"water_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
            {"water_glossiness", "generic_glossiness"},
            {"water_is_metal", "generic_is_metal"},
            {"transparency", "generic_transparency"},
            {"water_transparency_image_fade", "generic_transparency_image_fade"},
            {"water_refraction_index", "generic_refraction_index"},
            {"water_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"water_cutout_opacity", "generic_cutout_opacity"},
            {"water_backface_cull", "generic_backface_cull"},
            {"water_self_illum_luminance", "generic_self_illum_luminance"},
            {"water_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"bump_map_asset", "generic_bump_map"},
            {"bump_amount", "generic_bump_amount"},
            {"reflection_glossy_samples", "generic_reflection_glossy_samples"},
            {"refraction_glossy_samples", "generic_refraction_glossy_samples"},
            {"water_refl_depth", "generic_refl_depth"},
            {"water_refr_depth", "generic_refr_depth"},
            {"common_Tint_toggle", "common_Tint_toggle"},
            {"common_Tint_color", "common_Tint_color"},
            };
            // WaterSchema materials use the fixed preset, but this map still takes part in schema
            // inference through diffuse_color.
            RevitSchemaMaps.Add("WaterSchema", WaterSchemaDict);

            // transmittance_map and refr_color both map to generic_diffuse; the reverse map keeps
            // whichever pair is enumerated first.
            Dictionary<string, string> GlazingSchemaDict = new Dictionary<string, string> {
            {"glazing_color_by_object", "color_by_object"},
            {"transmittance_map", "generic_diffuse"},
            {"refr_color", "generic_diffuse"},
            {"glazing_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"glazing_reflectance", "generic_reflectivity_at_0deg"},
            {"glazing_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
            {"glazing_glossiness", "generic_glossiness"},
            {"glazing_is_metal", "generic_is_metal"},
            {"glazing_transparency", "generic_transparency"},
            {"glazing_transparency_image_fade", "generic_transparency_image_fade"},
            {"glazing_refraction_index", "generic_refraction_index"},
            {"glazing_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"glazing_cutout_opacity", "generic_cutout_opacity"},
            {"glazing_backface_cull", "generic_backface_cull"},
            {"glazing_self_illum_luminance", "generic_self_illum_luminance"},
            {"glazing_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"glazing_reflection_glossy_samples", "generic_reflection_glossy_samples"},
            {"glazing_refraction_glossy_samples", "generic_refraction_glossy_samples"},
            {"glazing_refl_depth", "generic_refl_depth"},
            {"glazing_refr_depth", "generic_refr_depth"},
            {"common_Tint_toggle", "common_Tint_toggle"},
            {"common_Tint_color", "common_Tint_color"},
        };
            RevitSchemaMaps.Add("GlazingSchema", GlazingSchemaDict);

            Dictionary<string, string> MirrorSchemaDict = new Dictionary<string, string> {
            {"mirror_color_by_object", "color_by_object"},
            {"mirror_tintcolor", "generic_diffuse"},
            {"mirror_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"mirror_reflectivity_at_0deg", "generic_reflectivity_at_0deg"},
            {"mirror_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
            {"mirror_glossiness", "generic_glossiness"},
            {"mirror_is_metal", "generic_is_metal"},
            {"mirror_transparency", "generic_transparency"},
            {"mirror_transparency_image_fade", "generic_transparency_image_fade"},
            {"mirror_refraction_index", "generic_refraction_index"},
            {"mirror_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"mirror_cutout_opacity", "generic_cutout_opacity"},
            {"mirror_backface_cull", "generic_backface_cull"},
            {"mirror_self_illum_luminance", "generic_self_illum_luminance"},
            {"mirror_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"mirror_bump_amount", "generic_bump_amount"},
            {"mirror_reflection_glossy_samples", "generic_reflection_glossy_samples"},
            {"mirror_refraction_glossy_samples", "generic_refraction_glossy_samples"},
            {"round_corner_radius_map", "generic_roundcorners_radius"},
            {"round_corner_radius_BOF", "generic_roundcorners_radius"},
            {"mirror_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials"},
            {"mirror_refl_depth", "generic_refl_depth"},
            {"common_Tint_toggle", "common_Tint_toggle"},
            {"common_Tint_color", "common_Tint_color"},
        };
            RevitSchemaMaps.Add("MirrorSchema", MirrorSchemaDict);

            Dictionary<string, string> _CeramicSchemaDict = new Dictionary<string, string> {
            {"ceramic_color_by_object", "color_by_object"},
            {"ceramic_color", "generic_diffuse"},
            {"ceramic_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"reflectivity_at_0deg", "generic_reflectivity_at_0deg"},
            {"reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
            {"refl_gloss", "generic_glossiness"},
            {"ceramic_is_metal", "generic_is_metal"},
            {"ceramic_transparency", "generic_transparency"},
            {"ceramic_transparency_image_fade", "generic_transparency_image_fade"},
            {"ceramic_refraction_index", "generic_refraction_index"},
            {"ceramic_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"ceramic_cutout_opacity", "generic_cutout_opacity"},
            {"ceramic_backface_cull", "generic_backface_cull"},
            {"ceramic_self_illum_luminance", "generic_self_illum_luminance"},
            {"ceramic_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"ceramic_pattern_amount", "generic_bump_amount"},
            {"ceramic_pattern_map", "generic_bump_map"},
            {"reflection_glossy_samples", "generic_reflection_glossy_samples"},
            {"ceramic_refraction_glossy_samples", "generic_refraction_glossy_samples"},
            {"ceramic_ao_on", "generic_ao_on"},
            {"ceramic_ao_samples", "generic_ao_samples"},
            {"ceramic_ao_distance", "generic_ao_distance"},
            {"ceramic_ao_details", "generic_ao_details"},
            {"round_corner_radius_map", "generic_roundcorners_radius"},
            {"round_corner_radius_BOF", "generic_roundcorners_radius"},
            {"ceramic_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials"},
            {"ceramic_refl_depth", "generic_refl_depth"},
            {"common_Tint_toggle", "common_Tint_toggle"},
            {"common_Tint_color", "common_Tint_color"},
        };
            RevitSchemaMaps.Add("CeramicSchema", _CeramicSchemaDict);

            Dictionary<string, string> _ConcreteSchemaDict = new Dictionary<string, string> {
            {"concrete_color_by_object", "color_by_object"},
            {"concrete_color", "generic_diffuse"},
            {"concrete_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"brdf_0_degree_refl", "generic_reflectivity_at_0deg"},
            {"brdf_90_degree_refl", "generic_reflectivity_at_90deg"},
            {"glossiness_asset", "generic_glossiness"},
            {"concrete_is_metal", "generic_is_metal"},
            {"concrete_transparency", "generic_transparency"},
            {"concrete_transparency_image_fade", "generic_transparency_image_fade"},
            {"concrete_refraction_index", "generic_refraction_index"},
            {"concrete_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"concrete_cutout_opacity", "generic_cutout_opacity"},
            {"concrete_backface_cull", "generic_backface_cull"},
            {"concrete_self_illum_luminance", "generic_self_illum_luminance"},
            {"concrete_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"concrete_bump_amount", "generic_bump_amount"},
            {"concrete_bump_map", "generic_bump_map"},
            {"concrete_ao_on", "generic_ao_on"},
            {"concrete_ao_samples", "generic_ao_samples"},
            {"concrete_ao_distance", "generic_ao_distance"},
            {"concrete_ao_details", "generic_ao_details"},
            {"round_corner_radius_map", "generic_roundcorners_radius"},
            {"round_corner_radius_BOF", "generic_roundcorners_radius"},
            {"concrete_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials"},
            {"concrete_refl_depth", "generic_refl_depth"},
            {"reflection_glossy_samples", "generic_reflection_glossy_samples"},
            {"common_Tint_toggle", "common_Tint_toggle"},
            {"common_Tint_color", "common_Tint_color"},
        };
            RevitSchemaMaps.Add("ConcreteSchema", _ConcreteSchemaDict);

            Dictionary<string, string> _DecalAppearanceSchemaDict = new Dictionary<string, string> {
            {"decApp_color_by_object", "color_by_object"},
            {"decApp_diffuse", "generic_diffuse"},
            {"decApp_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"decApp_reflectivity_at_0deg", "generic_reflectivity_at_0deg"},
            {"decApp_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
            {"decApp_glossiness", "generic_glossiness"},
            {"decApp_is_metal", "generic_is_metal"},
            {"decApp_transparency", "generic_transparency"},
            {"decApp_transparency_image_fade", "generic_transparency_image_fade"},
            {"decApp_refraction_index", "generic_refraction_index"},
            {"decApp_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"decApp_cutout_opacity", "generic_cutout_opacity"},
            {"decApp_backface_cull", "generic_backface_cull"},
            {"decApp_self_illum_luminance", "generic_self_illum_luminance"},
            {"decApp_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"decApp_self_illum_filter_map", "generic_self_illum_filter_map"},
            {"decApp_bump_ammount", "generic_bump_amount"},
            {"decApp_bump_map", "generic_bump_map"},
            {"decApp_reflection_glossy_samples", "generic_reflection_glossy_samples"},
            {"decApp_refraction_glossy_samples", "generic_refraction_glossy_samples"},
            {"common_Tint_toggle", "common_Tint_toggle"},
            {"common_Tint_color", "common_Tint_color"},
        };
            RevitSchemaMaps.Add("DecalAppearanceSchema", _DecalAppearanceSchemaDict);

            Dictionary<string, string> _HardwoodSchemaDict = new Dictionary<string, string> {
            {"hardwood_color_by_object", "color_by_object"},
            {"hardwood_color", "generic_diffuse"},
            {"hardwood_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"glossiness", "generic_glossiness"},
            {"hardwood_is_metal", "generic_is_metal"},
            {"hardwood_transparency", "generic_transparency"},
            {"hardwood_transparency_image_fade", "generic_transparency_image_fade"},
            {"hardwood_refraction_index", "generic_refraction_index"},
            {"hardwood_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"hardwood_cutout_opacity", "generic_cutout_opacity"},
            {"hardwood_backface_cull", "generic_backface_cull"},
            {"hardwood_self_illum_luminance", "generic_self_illum_luminance"},
            {"hardwood_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"hardwood_imperfections_amount", "generic_bump_amount"},
            {"bump_map_asset", "generic_bump_map"},
            {"reflection_glossy_samples", "generic_reflection_glossy_samples"},
            {"hardwood_refraction_glossy_samples", "generic_refraction_glossy_samples"},
            {"hardwood_ao_on", "generic_ao_on"},
            {"hardwood_ao_samples", "generic_ao_samples"},
            {"hardwood_ao_distance", "generic_ao_distance"},
            {"hardwood_ao_details", "generic_ao_details"},
            {"round_corner_radius_map", "generic_roundcorners_radius"},
            {"round_corner_radius_BOF", "generic_roundcorners_radius"},
            {"hardwood_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials"},
            {"hardwood_refl_depth", "generic_refl_depth"},
            {"common_Tint_toggle", "common_Tint_toggle"},
            {"common_Tint_color", "common_Tint_color"},
        };
            RevitSchemaMaps.Add("HardwoodSchema", _HardwoodSchemaDict);

            Dictionary<string, string> _MasonryCMUSchemaDict = new Dictionary<string, string> {
            {"masonrycmu_color_by_object", "color_by_object"},
            {"masonrycmu_color", "generic_diffuse"},
            {"masonrycmu_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"brdf_0_degree_refl", "generic_reflectivity_at_0deg"},
            {"masonrycmu_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
            {"refl_gloss", "generic_glossiness"},
            {"masonrycmu_is_metal", "generic_is_metal"},
            {"masonrycmu_transparency", "generic_transparency"},
            {"masonrycmu_transparency_image_fade", "generic_transparency_image_fade"},
            {"masonrycmu_refraction_index", "generic_refraction_index"},
            {"masonrycmu_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"masonrycmu_cutout_opacity", "generic_cutout_opacity"},
            {"masonrycmu_backface_cull", "generic_backface_cull"},
            {"masonrycmu_self_illum_luminance", "generic_self_illum_luminance"},
            {"masonrycmu_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"masonrycmu_pattern_height", "generic_bump_amount"},
            {"masonrycmu_pattern_map", "generic_bump_map"},
            {"reflection_glossy_samples", "generic_reflection_glossy_samples"},
            {"masonrycmu_refraction_glossy_samples", "generic_refraction_glossy_samples"},
            {"masonrycmu_ao_on", "generic_ao_on"},
            {"masonrycmu_ao_samples", "generic_ao_samples"},
            {"masonrycmu_ao_distance", "generic_ao_distance"},
            {"masonrycmu_ao_details", "generic_ao_details"},
            {"round_corner_radius_map", "generic_roundcorners_radius"},
            {"round_corner_radius_BOF", "generic_roundcorners_radius"},
            {"masonrycmu_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials"},
            {"masonrycmu_refl_depth", "generic_refl_depth"},
            {"common_Tint_toggle", "common_Tint_toggle"},
            {"common_Tint_color", "common_Tint_color"},
        };
            RevitSchemaMaps.Add("MasonryCMUSchema", _MasonryCMUSchemaDict);

            // Two keys map to generic_diffuse and two to generic_reflectivity_at_0deg; the reverse
            // map keeps whichever of each pair is enumerated first.
            Dictionary<string, string> _MetalSchemaDict = new Dictionary<string, string> {
            {"metal_color_by_object", "color_by_object"},
            {"diffuse_color", "generic_diffuse"},
            {"diffuse_asset", "generic_diffuse"},
            {"metal_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"reflectivity_at_0deg", "generic_reflectivity_at_0deg"},
            {"reflectivity_at_0deg_asset", "generic_reflectivity_at_0deg"},
            {"metal_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
            {"refl_gloss", "generic_glossiness"},
            {"is_metal", "generic_is_metal"},
            {"metal_transparency", "generic_transparency"},
            {"metal_transparency_image_fade", "generic_transparency_image_fade"},
            {"metal_refraction_index", "generic_refraction_index"},
            {"metal_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"cutout_opacity_asset", "generic_cutout_opacity"},
            {"metal_backface_cull", "generic_backface_cull"},
            {"metal_self_illum_luminance", "generic_self_illum_luminance"},
            {"metal_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"metal_pattern_height", "generic_bump_amount"},
            {"bump_map_asset", "generic_bump_map"},
            {"reflection_glossy_samples", "generic_reflection_glossy_samples"},
            {"metal_refraction_glossy_samples", "generic_refraction_glossy_samples"},
            {"metal_ao_on", "generic_ao_on"},
            {"metal_ao_samples", "generic_ao_samples"},
            {"metal_ao_distance", "generic_ao_distance"},
            {"metal_ao_details", "generic_ao_details"},
            {"round_corner_radius_map", "generic_roundcorners_radius"},
            {"round_corner_radius_BOF", "generic_roundcorners_radius"},
            {"metal_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials"},
            {"metal_refl_depth", "generic_refl_depth"},
            {"common_Tint_toggle", "common_Tint_toggle"},
            {"common_Tint_color", "common_Tint_color"},
        };
            RevitSchemaMaps.Add("MetalSchema", _MetalSchemaDict);

            Dictionary<string, string> _MetallicPaintSchemaDict = new Dictionary<string, string> {
            {"metallicpaint_pearl_color_by_object", "color_by_object"},
            {"metallicpaint_base_color", "generic_diffuse"},
            {"diffuse", "generic_diffuse"},
            {"metallicpaint_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"reflectivity_at_0deg", "generic_reflectivity_at_0deg"},
            {"reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
            {"glossiness", "generic_glossiness"},
            {"metallicpaint_is_metal", "generic_is_metal"},
            {"metallicpaint_transparency", "generic_transparency"},
            {"metallicpaint_transparency_image_fade", "generic_transparency_image_fade"},
            {"metallicpaint_pearl_ior", "generic_refraction_index"},
            {"metallicpaint_cutout_opacity", "generic_cutout_opacity"},
            {"metallicpaint_backface_cull", "generic_backface_cull"},
            {"metallicpaint_self_illum_luminance", "generic_self_illum_luminance"},
            {"metallicpaint_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"bump_amount", "generic_bump_amount"},
            {"bump_map_asset", "generic_bump_map"},
            {"metallicpaint_reflection_glossy_samples", "generic_reflection_glossy_samples"},
            {"metallicpaint_refraction_glossy_samples", "generic_refraction_glossy_samples"},
            {"metallicpaint_ao_on", "generic_ao_on"},
            {"metallicpaint_ao_samples", "generic_ao_samples"},
            {"metallicpaint_ao_distance", "generic_ao_distance"},
            {"metallicpaint_ao_details", "generic_ao_details"},
            {"round_corner_radius_map", "generic_roundcorners_radius"},
            {"round_corner_radius_BOF", "generic_roundcorners_radius"},
            {"metallicpaint_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials"},
            {"metallicpaint_refl_depth", "generic_refl_depth"},
            {"common_Tint_toggle", "common_Tint_toggle"},
            {"common_Tint_color", "common_Tint_color"},
        };
            RevitSchemaMaps.Add("MetallicPaintSchema", _MetallicPaintSchemaDict);

            Dictionary<string, string> _PlasticVinylSchemaDict = new Dictionary<string, string> {
            {"plasticvinyl_color_by_object", "color_by_object"},
            {"plasticvinyl_color", "generic_diffuse"},
            {"plasticvinyl_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"brdf_0_degree_refl", "generic_reflectivity_at_0deg"},
            {"plasticvinyl_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
            {"refr_gloss", "generic_glossiness"},
            {"plasticvinyl_is_metal", "generic_is_metal"},
            {"transparency", "generic_transparency"},
            {"plasticvinyl_transparency_image_fade", "generic_transparency_image_fade"},
            {"plasticvinyl_refraction_index", "generic_refraction_index"},
            {"refr_translucency", "generic_refraction_translucency_weight"},
            {"plasticvinyl_cutout_opacity", "generic_cutout_opacity"},
            {"plasticvinyl_backface_cull", "generic_backface_cull"},
            {"plasticvinyl_self_illum_luminance", "generic_self_illum_luminance"},
            {"plasticvinyl_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"bump_amount", "generic_bump_amount"},
            {"bump_map", "generic_bump_map"},
            {"reflection_glossy_samples", "generic_reflection_glossy_samples"},
            {"refraction_glossy_samples", "generic_refraction_glossy_samples"},
            {"plasticvinyl_ao_on", "generic_ao_on"},
            {"plasticvinyl_ao_samples", "generic_ao_samples"},
            {"plasticvinyl_ao_distance", "generic_ao_distance"},
            {"plasticvinyl_ao_details", "generic_ao_details"},
            {"round_corner_radius_map", "generic_roundcorners_radius"},
            {"round_corner_radius_BOF", "generic_roundcorners_radius"},
            {"plasticvinyl_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials"},
            {"plasticvinyl_refl_depth", "generic_refl_depth"},
            {"plasticvinyl_refr_depth", "generic_refr_depth"},
            {"common_Tint_toggle", "common_Tint_toggle"},
            {"common_Tint_color", "common_Tint_color"},
        };
            RevitSchemaMaps.Add("PlasticVinylSchema", _PlasticVinylSchemaDict);

            Dictionary<string, string> _PrismLayeredSchemaDict = new Dictionary<string, string> {
            {"prism_layered_color_by_object", "color_by_object"},
            {"diffuse_map", "generic_diffuse"},
            {"diffuse_color", "generic_diffuse"},
            {"diffuse_image_fade", "generic_diffuse_image_fade"},
            {"reflectivity_normal", "generic_reflectivity_at_0deg"},
            {"prism_layered_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
            {"glossiness", "generic_glossiness"},
            {"prism_layered_is_metal", "generic_is_metal"},
            {"prism_layered_transparency", "generic_transparency"},
            {"prism_layered_transparency_image_fade", "generic_transparency_image_fade"},
            {"prism_layered_refraction_index", "generic_refraction_index"},
            {"prism_layered_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"cutout_opacity_map", "generic_cutout_opacity"},
            {"prism_layered_backface_cull", "generic_backface_cull"},
            {"prism_layered_self_illum_luminance", "generic_self_illum_luminance"},
            {"prism_layered_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"bump_amount", "generic_bump_amount"},
            {"bump_map_asset", "generic_bump_map"},
            {"prism_layered_common_Tint_toggle", "common_Tint_toggle"},
        };
            // Prism schemas map only the tint toggle, not a tint color, so with the toggle on,
            // common_Tint_color is read under its generic name.
            RevitSchemaMaps.Add("PrismLayeredSchema", _PrismLayeredSchemaDict);

            Dictionary<string, string> _PrismMetalSchemaDict = new Dictionary<string, string> {
            {"prism_metal_color_by_object", "color_by_object"},
            {"diffuse_map", "generic_diffuse"},
            {"diffuse_color", "generic_diffuse"},
            {"diffuse_image_fade", "generic_diffuse_image_fade"},
            {"reflectivity_normal", "generic_reflectivity_at_0deg"},
            {"prism_metal_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
            {"glossiness", "generic_glossiness"},
            {"prism_metal_is_metal", "generic_is_metal"},
            {"prism_metal_transparency", "generic_transparency"},
            {"prism_metal_transparency_image_fade", "generic_transparency_image_fade"},
            {"prism_metal_refraction_index", "generic_refraction_index"},
            {"prism_metal_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"cutout_opacity_map", "generic_cutout_opacity"},
            {"prism_metal_backface_cull", "generic_backface_cull"},
            {"prism_metal_self_illum_luminance", "generic_self_illum_luminance"},
            {"prism_metal_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"bump_amount", "generic_bump_amount"},
            {"bump_map_asset", "generic_bump_map"},
            {"prism_metal_common_Tint_toggle", "common_Tint_toggle"},
        };
            RevitSchemaMaps.Add("PrismMetalSchema", _PrismMetalSchemaDict);

            Dictionary<string, string> _PrismOpaqueSchemaDict = new Dictionary<string, string> {
            {"prism_opaque_color_by_object", "color_by_object"},
            {"opaque_albedo", "generic_diffuse"},
            {"prism_opaque_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"opaque_f0", "generic_reflectivity_at_0deg"},
            {"prism_opaque_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
            {"glossiness", "generic_glossiness"},
            {"prism_opaque_is_metal", "generic_is_metal"},
            {"prism_opaque_transparency", "generic_transparency"},
            {"prism_opaque_transparency_image_fade", "generic_transparency_image_fade"},
            {"prism_opaque_refraction_index", "generic_refraction_index"},
            {"prism_opaque_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"cutout_opacity_map", "generic_cutout_opacity"},
            {"prism_opaque_backface_cull", "generic_backface_cull"},
            {"prism_opaque_self_illum_luminance", "generic_self_illum_luminance"},
            {"prism_opaque_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"bump_amount", "generic_bump_amount"},
            {"bump_map_asset", "generic_bump_map"},
            {"prism_opaque_common_Tint_toggle", "common_Tint_toggle"},
        };
            RevitSchemaMaps.Add("PrismOpaqueSchema", _PrismOpaqueSchemaDict);

            Dictionary<string, string> _PrismTransparentSchemaDict = new Dictionary<string, string> {
            {"prism_transparent_color_by_object", "color_by_object"},
            {"transparent_color", "generic_diffuse"},
            {"prism_transparent_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"prism_transparent_reflectivity_at_0deg", "generic_reflectivity_at_0deg"},
            {"prism_transparent_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
            {"glossiness", "generic_glossiness"},
            {"prism_transparent_is_metal", "generic_is_metal"},
            {"transparency", "generic_transparency"},
            {"prism_transparent_transparency_image_fade", "generic_transparency_image_fade"},
            {"transparent_ior", "generic_refraction_index"},
            {"prism_transparent_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"cutout_opacity_map", "generic_cutout_opacity"},
            {"prism_transparent_backface_cull", "generic_backface_cull"},
            {"prism_transparent_self_illum_luminance", "generic_self_illum_luminance"},
            {"prism_transparent_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"bump_amount", "generic_bump_amount"},
            {"bump_map_asset", "generic_bump_map"},
            {"prism_transparent_common_Tint_toggle", "common_Tint_toggle"},
        };
            RevitSchemaMaps.Add("PrismTransparentSchema", _PrismTransparentSchemaDict);

            // Both solidglass_bump_map and bump_map_asset map to generic_bump_map; only one of
            // them survives in the reverse map.
            Dictionary<string, string> _SolidGlassSchemaDict = new Dictionary<string, string> {
            {"solidglass_color_by_object", "color_by_object"},
            {"solidglass_transmittance_custom_color", "generic_diffuse"},
            {"diffuse_color", "generic_diffuse"},
            {"solidglass_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"solidglass_reflectance", "generic_reflectivity_at_0deg"},
            {"solidglass_glossiness", "generic_glossiness"},
            {"solidglass_is_metal", "generic_is_metal"},
            {"solidglass_transparency", "generic_transparency"},
            {"solidglass_transparency_image_fade", "generic_transparency_image_fade"},
            {"solidglass_refr_ior", "generic_refraction_index"},
            {"solidglass_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"solidglass_cutout_opacity", "generic_cutout_opacity"},
            {"solidglass_backface_cull", "generic_backface_cull"},
            {"solidglass_self_illum_luminance", "generic_self_illum_luminance"},
            {"solidglass_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"solidglass_bump_amount", "generic_bump_amount"},
            {"solidglass_bump_map", "generic_bump_map"},
            {"bump_map_asset", "generic_bump_map"},
            {"reflection_glossy_samples", "generic_reflection_glossy_samples"},
            {"refraction_glossy_samples", "generic_refraction_glossy_samples"},
            {"round_corner_radius_map", "generic_roundcorners_radius"},
            {"round_corner_radius_BOF", "generic_roundcorners_radius"},
            {"solidglass_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials"},
            {"solidglass_refl_depth", "generic_refl_depth"},
            {"solidglass_refr_depth", "generic_refr_depth"},
            {"common_Tint_toggle", "common_Tint_toggle"},
            {"common_Tint_color", "common_Tint_color"},
        };
            RevitSchemaMaps.Add("SolidGlassSchema", _SolidGlassSchemaDict);

            Dictionary<string, string> _StoneSchemaDict = new Dictionary<string, string> {
            {"stone_color_by_object", "color_by_object"},
            {"stone_color", "generic_diffuse"},
            {"stone_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"brdf_0_degree_refl", "generic_reflectivity_at_0deg"},
            {"stone_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
            {"refl_gloss", "generic_glossiness"},
            {"stone_is_metal", "generic_is_metal"},
            {"stone_transparency", "generic_transparency"},
            {"stone_transparency_image_fade", "generic_transparency_image_fade"},
            {"stone_refraction_index", "generic_refraction_index"},
            {"stone_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"stone_cutout_opacity", "generic_cutout_opacity"},
            {"stone_backface_cull", "generic_backface_cull"},
            {"stone_self_illum_luminance", "generic_self_illum_luminance"},
            {"stone_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"bump_amount", "generic_bump_amount"},
            {"bump_map", "generic_bump_map"},
            {"reflection_glossy_samples", "generic_reflection_glossy_samples"},
            {"stone_refraction_glossy_samples", "generic_refraction_glossy_samples"},
            {"stone_ao_on", "generic_ao_on"},
            {"stone_ao_samples", "generic_ao_samples"},
            {"stone_ao_distance", "generic_ao_distance"},
            {"stone_ao_details", "generic_ao_details"},
            {"round_corner_radius_map", "generic_roundcorners_radius"},
            {"round_corner_radius_BOF", "generic_roundcorners_radius"},
            {"stone_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials"},
            {"stone_refl_depth", "generic_refl_depth"},
            {"common_Tint_toggle", "common_Tint_toggle"},
            {"common_Tint_color", "common_Tint_color"},
        };
            RevitSchemaMaps.Add("StoneSchema", _StoneSchemaDict);

            Dictionary<string, string> _WallPaintSchemaDict = new Dictionary<string, string> {
            {"wallpaint_color_by_object", "color_by_object"},
            {"wallpaint_color", "generic_diffuse"},
            {"wallpaint_diffuse_image_fade", "generic_diffuse_image_fade"},
            {"Refl_0_deg", "generic_reflectivity_at_0deg"},
            {"Refl_90_deg", "generic_reflectivity_at_90deg"},
            {"refl_gloss", "generic_glossiness"},
            {"wallpaint_is_metal", "generic_is_metal"},
            {"wallpaint_transparency", "generic_transparency"},
            {"wallpaint_transparency_image_fade", "generic_transparency_image_fade"},
            {"wallpaint_refraction_index", "generic_refraction_index"},
            {"wallpaint_refraction_translucency_weight", "generic_refraction_translucency_weight"},
            {"wallpaint_cutout_opacity", "generic_cutout_opacity"},
            {"wallpaint_backface_cull", "generic_backface_cull"},
            {"wallpaint_self_illum_luminance", "generic_self_illum_luminance"},
            {"wallpaint_self_illum_color_temperature", "generic_self_illum_color_temperature"},
            {"bump_amount", "generic_bump_amount"},
            {"bump_map_asset", "generic_bump_map"},
            {"wallpaint_reflection_glossy_samples", "generic_reflection_glossy_samples"},
            {"wallpaint_refraction_glossy_samples", "generic_refraction_glossy_samples"},
            {"wallpaint_ao_on", "generic_ao_on"},
            {"wallpaint_ao_samples", "generic_ao_samples"},
            {"wallpaint_ao_distance", "generic_ao_distance"},
            {"wallpaint_ao_details", "generic_ao_details"},
            {"round_corner_radius_map", "generic_roundcorners_radius"},
            {"round_corner_radius_BOF", "generic_roundcorners_radius"},
            {"wallpaint_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials"},
            {"wallpaint_refl_depth", "generic_refl_depth"},
            {"common_Tint_toggle", "common_Tint_toggle"},
            {"common_Tint_color", "common_Tint_color"},
        };
            RevitSchemaMaps.Add("WallPaintSchema", _WallPaintSchemaDict);

            // Build the reverse maps (generic name -> schema specific name), first match wins
            foreach (var rsk in RevitSchemaMaps)
            {
                // Keeps the first schema key seen for each generic name; later duplicates are
                // skipped rather than passed to Add, which throws on an existing key.
                var batch = new Dictionary<string, string>();
                foreach (var kvv in rsk.Value)
                {
                    if (!batch.ContainsKey(kvv.Value))
                    {
                        batch.Add(kvv.Value, kvv.Key);
                    }
                }
                // Indexer assignment replaces a schema's reverse map if the method runs again on
                // the same instance.
                RevitSchemaMapsRev[rsk.Key] = batch;
            }
        }



        /// <summary>
        /// Entry point for a full JSON envelope with Name, Data and Source {Type, Version}. The
        /// Guid comes from the material id, combined with projectId when one is given. It is set
        /// before and after conversion so the result carries it even when parsing throws. Every
        /// exception is swallowed, so the caller then gets the Id plus whatever fields were set
        /// before the failure.
        /// </summary>
        public static Material GetMaterialFromMaterialJson(JsonObject json, int materialId = -1, bool assignRawJson = false, Guid? projectId = null)
        {
            // Lazily creates the converter that every static call shares.
            if (Instance == null)
            {
                Instance = new MaterialConverter();
            }
            Guid guid;
            if (projectId == null)
                guid = Utils.GetMaterialHashedGuid(materialId.ToString());
            else
                guid = Utils.GetMaterialHashedGuid(projectId.Value, materialId.ToString());
            Material outMaterial = new Material();
            outMaterial.Id = guid;
            try
            {
                MaterialDataContainer styleData = new MaterialDataContainer();

                // A missing envelope key throws here and lands in the empty catch, leaving the
                // material unconverted apart from its Id.
                styleData.Name = json["Name"].AsStringValue;
                styleData.Data = json["Data"].AsObject;
                styleData.Version = json["Source"]["Version"].AsStringValue;
                styleData.Type = Utils.GetSourceType(json["Source"]["Type"].AsStringValue);

                bool isTransparent;
                Instance.ConvertMaterialContainerToMaterial(styleData, materialId, outMaterial, out isTransparent);
                outMaterial.Id = guid;
                // RawJson is the whole envelope re-serialised with JsonConvert, not only the Data
                // block.
                if (assignRawJson)
                    outMaterial.RawJson = JsonConvert.SerializeObject(json);

            }
            catch (Exception)
            {
            }
            return outMaterial;
        }

        /// <summary>
        /// Same flow as GetMaterialFromMaterialJson for a ready-made container; rawJson is stored
        /// verbatim when supplied, and a null container reaches the dark fallback in the instance
        /// method.
        /// </summary>
        public static Material ConvertMaterialContainerToMaterial(MaterialDataContainer matContainer, int materialId, string rawJson = null, Guid? projectId = null)
        {   
            if (Instance == null)
            {
                Instance = new MaterialConverter();
            }
            Guid guid;
            if (projectId==null)
                guid =  Utils.GetMaterialHashedGuid(materialId.ToString());
            else
                guid = Utils.GetMaterialHashedGuid(projectId.Value, materialId.ToString());
            Material outMaterial = new Material();
            outMaterial.Id = guid;
            try
            {

                bool isTransparent;
                Instance.ConvertMaterialContainerToMaterial(matContainer, materialId, outMaterial, out isTransparent);
                outMaterial.Id = guid;
                if (rawJson != null)
                    outMaterial.RawJson = rawJson;
            }
            catch (Exception)
            {
            }

            return outMaterial;
        }

        public static JsonObject DeserializeJson(string json)
        {
            // Parses text straight into the JsonObject type through JsonConvert; nothing here
            // catches, so malformed text throws to the caller.
            return JsonConvert.DeserializeObject<JsonObject>(json);
        }

        public static string GenerateRawJson(SourceType type, int materialId, string name, string sourceVersion, JsonObject data)
        {
            // Builds the envelope that GetMaterialFromMaterialJson reads: Source.Type as the enum
            // name, Source.Version, Name and Data, plus Id and a top-level Version from this
            // assembly, which that reader does not use.
            return JsonConvert.SerializeObject(new JsonObject()
            {
                ["Source"] = new JsonObject()
                {
                    ["Type"] = new JsonValue(type.ToString()),
                    ["Version"] = new JsonValue(sourceVersion)
                },
                ["Name"] = new JsonValue(name),
                ["Id"] = new JsonValue(materialId),
                ["Version"] = new JsonValue(typeof(MaterialConverter).Assembly.GetName().Version.ToString()),
                ["Data"] = data
            });
        }
    }
}
