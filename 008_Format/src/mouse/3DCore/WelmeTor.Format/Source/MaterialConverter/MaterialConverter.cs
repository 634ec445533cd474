/*
 * Converts material descriptions held as JSON into Material objects for rendering, and picks a
 * per-source routine from the container's Format.Source type. Callers enter through the static
 * GetMaterialFromMaterialJson or ConvertMaterialContainerToMaterial. Both share one lazily created
 * MaterialConverter, build a Guid id, and pass an empty Material to the instance
 * ConvertMaterialContainerToMaterial to fill in. Each Create*Shader routine reads its source's
 * property names through lenient getters that log bad input and fall back to defaults, then sets
 * colour, opacity, blend mode, reflection and texture fields. The Types.Revit path is the deepest:
 * it infers an appearance schema, translates generic property names through lazily built
 * per-schema maps, and parses possibly nested tiled texture maps whose layout it encodes as
 * suffixes on the texture name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeTor.Json;
using WelmeTor.Format.Resources.Geometry;
using WelmeTor.Format.Util;
using BlendModePortable = WelmeTor.Format.Resources.BlendModePortable;

namespace WelmeTor.LiveLink.MaterialConverter
{
    /// <summary>
    /// Holds per-instance state: the id being converted, used only in log text, and the Revit
    /// schema maps built on first Revit use. Because the public entry points reuse the static
    /// Instance below, this state carries over from one call to the next.
    /// </summary>
    public class MaterialConverter
    {
        /// <summary>
        /// Delimiter that RevitParseTextureMapRec inserts into encoded texture image names. It
        /// serves both as a prefix on a tiled inner image and as the marker before the "tran" and
        /// "tile" parameter groups. It is a public static field, so changing it changes every
        /// encoded name produced afterwards, in every instance.
        /// </summary>
        public static string TextureFilenameSeparator = "-F__";
        /// <summary>
        /// Optional sinks for diagnostic text. When left null, DebugLog and DebugLogWarning drop
        /// messages silently. Most getter and shader failures go to DebugLogCallback rather than to
        /// the warning callback.
        /// </summary>
        public static Action<string> DebugLogCallback = null;
        public static Action<string> DebugLogWarningCallback = null;
        /// <summary>
        /// The material id passed to the instance ConvertMaterialContainerToMaterial. It is kept as
        /// a field so RevitParseTextureMapRec can name the material in its missing-bitmap log line.
        /// It starts at -1 and keeps the last id after a call returns.
        /// </summary>
        private int currentlyConvertingId = -1;

        /// <summary>
        /// Forward maps filled by CreateSchemaMaps: schema name to (schema-specific property key to
        /// generic property name). Nothing reads them except the loop that builds
        /// RevitSchemaMapsRev.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> RevitSchemaMaps;
        /// <summary>
        /// Reverse maps: schema name to (generic name to schema-specific key). MapName and the
        /// schema-inference loop in CreateRevitShader use them. They are null until the first
        /// Types.Revit conversion calls CreateSchemaMaps, then reused for the life of the instance.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> RevitSchemaMapsRev;


        // MATERIAL CONVERSION

        public void ConvertMaterialContainerToMaterial(MaterialDataContainer m, int id, Material outMaterial, out bool isTransparent)
        {
            // Stored before any branch so that log lines emitted while parsing Revit texture maps
            // carry this id.
            currentlyConvertingId = id;
            // Default for every path; only some routines change it to true.
            isTransparent = false;
            // A null container does not throw. It gets a fixed, almost black opaque material, and
            // the id goes into its name and into a warning so the missing entry can be traced.
            if (m == null)
            {
                outMaterial.Init(BlendModePortable.Opaque);
                outMaterial.Color = new Color(0.05f, 0.05f, 0.05f, 1);
                outMaterial.ConceptualColor = outMaterial.Color;
                outMaterial.MaterialSource = Format.Source.Types.Generic;
                outMaterial.Name = "null (fallback) " + id;
                // Reported as a warning, unlike most conversion problems, which go to DebugLog.
                DebugLogWarning("WARNING: Material " + id + " not found in ConvertMaterialToMaterial()");
                return;
            }

            // Dispatch on the container's source type. Any type without its own case goes to
            // CreateGenericShader. Each routine fills outMaterial in place and reports
            // transparency through the out parameter.
            switch (m.Type)
            {
                case Format.Source.Types.Revit:
                    // The Revit routine is the only one whose output is post-processed here, to
                    // cut texture names at a '|'.
                    CreateRevitShader(outMaterial, m.Data, id, out isTransparent);
                    //Clean up Decal Facing Appearance Poop
                    if (outMaterial.BumpMap != null && !string.IsNullOrEmpty(outMaterial.BumpMap.TextureName) && outMaterial.BumpMap.TextureName.Contains('|'))
                    {
                        // Keeps only the text before the first '|'. For example "wood.png|x"
                        // becomes "wood.png". The file name on the next line is cut the same way
                        // so the two fields still match.
                        outMaterial.BumpMap.TextureName = outMaterial.BumpMap.TextureName.Split(new char[] { '|' })[0];
                        outMaterial.BumpMap.TextureFileName = outMaterial.BumpMap.TextureFileName.Split(new char[] { '|' })[0];
                    }

                    // The same truncation for the main texture, again only for Types.Revit output.
                    if (outMaterial.MainTex != null && !string.IsNullOrEmpty(outMaterial.MainTex.TextureName) && outMaterial.MainTex.TextureName.Contains('|'))
                    {
                        outMaterial.MainTex.TextureName = outMaterial.MainTex.TextureName.Split(new char[] { '|' })[0];
                        outMaterial.MainTex.TextureFileName = outMaterial.MainTex.TextureFileName.Split(new char[] { '|' })[0];
                    }
                    break;
                case Format.Source.Types.Navisworks:
                    this.CreateNavisWorksShader(outMaterial, m.Data, id, out isTransparent);
                    break;
                case Format.Source.Types.FBX:
                    this.CreateFBXShader(outMaterial, m.Data, id, out isTransparent);
                    break;
                case Format.Source.Types.Obj:
                    this.CreateObjShader(outMaterial, m.Data, id, out isTransparent);
                    break;
                case Format.Source.Types.SketchUp:
                    this.CreateSketchUpShader(outMaterial, m.Data, out isTransparent);
                    break;
                case Format.Source.Types.ArchiCAD:
                    this.CreateArchiCADShader(outMaterial, m.Data, id, out isTransparent);
                    break;
                case Format.Source.Types.Rhino:
                    this.CreateRhinoShader(outMaterial, m.Data, id, out isTransparent);
                    break;
                default:
                    this.CreateGenericShader(outMaterial, m.Data, out isTransparent);
                    break;
            }
            // The final name is "<id> <container name>" plus the routine's own name, unless that
            // name is exactly "<Unnamed>". For id 7, container "Brick" and a Revit result named
            // "(MetalSchema)", this gives "7 Brick (MetalSchema)". Routines that set Name to ""
            // leave a trailing space ("7 Brick "). A routine that caught an exception has already
            // put the exception message into Name, so the message ends up here.
            outMaterial.Name = id + " " + m.Name + (string.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
        }

        // UTILITIES

        private static float Pow(float f, float f2) { return (float)Math.Pow(f, f2); }
        /// <summary>
        /// Float wrappers over Math keep the shader arithmetic in float. Sqrt of a negative input
        /// yields NaN rather than throwing.
        /// </summary>
        private static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        /// <summary>
        /// Returns mi for f below mi, ma for f above ma, otherwise f. A NaN input fails both
        /// comparisons and passes through unchanged.
        /// </summary>
        private static float Clamp(float f, float mi, float ma) { return f < mi ? mi : f > ma ? ma : f; }
        private static float Clamp01(float f) { return Clamp(f, 0, 1); }

        /// <summary>
        /// Forwards the message to DebugLogCallback if one is set, otherwise does nothing. Every
        /// getter reports its caught exceptions here, so leaving the callback null hides them.
        /// </summary>
        private static void DebugLog(string v)
        {
            if (DebugLogCallback != null)
            {
                DebugLogCallback.Invoke(v);
            }
        }

        /// <summary>
        /// Same as DebugLog but for DebugLogWarningCallback. It is used for the null-container case
        /// and one debug-id check.
        /// </summary>
        private static void DebugLogWarning(string v)
        {
            if (DebugLogWarningCallback != null)
            {
                DebugLogWarningCallback.Invoke(v);
            }
        }

        /// <summary>
        /// Maps a transparency flag to Fade or Opaque only. Callers that need a cutout mode choose
        /// it themselves, as CreateRevitShader and CreateFBXShader do.
        /// </summary>
        public static BlendModePortable BlendModeFromTransparent(bool transparent) { return transparent ? BlendModePortable.Fade : BlendModePortable.Opaque; }
        /// <summary>
        /// Linear ramp from 0 at a to 1 at b, clamped outside that range. For example Linstep(60,
        /// 100, 80) = 20 / 40 = 0.5. If a equals b and x equals both, the division is 0 / 0 and
        /// yields NaN.
        /// </summary>
        public static float Linstep(float a, float b, float x) { return x < a ? 0 : x > b ? 1 : (x - a) / (b - a); }


        /// <summary>
        /// Translates a generic property name into the schema-specific key from a reverse map; for
        /// example "generic_glossiness" becomes "refl_gloss" under StoneSchema. A null map or an
        /// absent entry returns the name unchanged. That is how GenericSchema materials, which have
        /// no map, read generic_* keys directly.
        /// </summary>
        private string MapName(Dictionary<string, string> map, string name)
        {
            if (map != null)
            {
                // ContainsKey throws ArgumentNullException for a null name. Every call in this
                // class passes a literal.
                if (map.ContainsKey(name))
                {
                    return map[name];
                }
            }
            return name;
        }

        /// <summary>
        /// Scales 0–255 channels to 0–1 and raises them to the power 2.2, with alpha fixed at 1.
        /// For example 220 gives (220/255)^2.2 ≈ 0.72. Only the preset metal tints use it, so those
        /// tints are darker than their raw byte values suggest.
        /// </summary>
        private Color sRGBToLinear(int r, int g, int b)
        {
            return new Color(Pow(r / 255.0f, 2.2f), Pow(g / 255.0f, 2.2f), Pow(b / 255.0f, 2.2f), 1);
        }

        /// <summary>
        /// Shared gate for every getter: the container must be non-null and a JSON object, and
        /// IsNullOrEmpty must be false for the key. Callers treat false as "use the fallback".
        /// </summary>
        private static bool ValidProperty(JsonObject m, string name)
        {
            return (m != null && m.IsObject && !m.IsNullOrEmpty(name));
        }

        /// <summary>
        /// Reads a Revit-style property, which wraps its payload as { "Value": ... }, and returns
        /// Value as a string. Any missing level returns the fallback. An exception while reading is
        /// logged through DebugLog and also yields the fallback.
        /// </summary>
        private static string GetRevitString(JsonObject m, string name, string fallback)
        {
            var ret = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    // Only object-valued properties are unwrapped. A bare scalar stored directly
                    // under name is ignored and the fallback kept.
                    if (m[name].IsObject)
                    {
                        if (ValidProperty(m[name].AsObject, "Value"))
                        {
                            ret = m[name]["Value"].AsValue.StringValue;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetRevitString() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Float version of GetRevitString, with the same wrapping and fallback rules.
        /// CreateRevitShader uses distinctive fallbacks to detect absent properties, such as -1 for
        /// ceramic_type, metal_type and hardwood_finish.
        /// </summary>
        private static float GetRevitFloat(JsonObject m, string name, float fallback)
        {
            var ret = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    if (m[name].IsObject)
                    {
                        if (ValidProperty(m[name].AsObject, "Value"))
                        {
                            ret = m[name]["Value"].AsValue.FloatValue;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetRevitFloat() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Reads an unwrapped scalar m[name] as a float. The non-Revit routines and the Revit
        /// Generic block use it. An absent key and a caught exception both return the fallback, and
        /// the exception is also logged.
        /// </summary>
        private static float GetFloat(JsonObject m, string name, float fallback)
        {
            var ret = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    ret = m[name].AsValue.FloatValue;
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetFloat() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Bool reader with the same gate, logging and fallback as GetFloat; ArchiCAD texture flags
        /// use it.
        /// </summary>
        private static bool GetBool(JsonObject m, string name, bool fallback)
        {
            var ret = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    ret = m[name].AsValue.BoolValue;
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetBool() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// String reader with the same rules as GetFloat. Callers pass "" as the fallback and then
        /// test for "" to mean "no texture".
        /// </summary>
        private static string GetString(JsonObject m, string name, string fallback)
        {
            var ret = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    ret = m[name].AsValue.StringValue;
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetString() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Reads an object with labelled channels {red, green, blue, alpha} and multiplies each by
        /// premul, alpha included. With premul 1/255, {255, 0, 128, 255} gives (1, 0, 0.502, 1). A
        /// missing label reads as 1.0 before scaling, so under premul 1/255 it becomes about
        /// 0.0039, not full intensity. No gamma is applied. When the whole object is absent, the
        /// fallback is returned untouched.
        /// </summary>
        private static Color GetColorWithLabels(JsonObject m, string name, Color fallback, float premul = 1)
        {
            var ret = fallback;
            try
            {
                // props stays null when the property is absent or not an object, so ret keeps the
                // fallback.
                JsonObject props = ValidProperty(m, name) ? m[name].AsObject : null;
                if (props != null)
                {
                    ret.r = GetFloat(props, "red", 1.0f) * premul;
                    ret.g = GetFloat(props, "green", 1.0f) * premul;
                    ret.b = GetFloat(props, "blue", 1.0f) * premul;
                    ret.a = GetFloat(props, "alpha", 1.0f) * premul;
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetColorWithLabels() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Reads a colour stored as a plain JSON array, scaling each channel by premul and then
        /// raising RGB to 1/gamma. With the defaults (premul 1, gamma 2.2), 0.5 becomes 0.5^(1/2.2)
        /// ≈ 0.73. The Generic-block readers pass premul 1/255 and gamma 1, so [255, 128, 0]
        /// becomes (1, 0.502, 0) with no curve.
        /// </summary>
        private static Color GetColor(JsonObject m, string name, Color fallback, float premul = 1, float gamma = 2.2f)
        {
            var ret = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    // A value that is not an array, such as a labelled-channel object, is ignored
                    // and the fallback kept.
                    if (m[name].IsArray)
                    {
                        JsonArray arr = m[name].AsArray;
                        // A 3-element array gets alpha 1. Any other length is read as a Vector4
                        // whose W becomes alpha, scaled by premul but not curved.
                        if (arr.Count == 3)
                        {
                            Vector3 col = arr.AsVector3;
                            ret = new Color(
                                Pow(col.X * premul, 1 / gamma),
                                Pow(col.Y * premul, 1 / gamma),
                                Pow(col.Z * premul, 1 / gamma),
                                1
                                );
                        }
                        else
                        {
                            Vector4 col = arr.AsVector4;
                            ret = new Color(
                                Pow(col.X * premul, 1 / gamma),
                                Pow(col.Y * premul, 1 / gamma),
                                Pow(col.Z * premul, 1 / gamma),
                                col.W * premul
                                );
                        }
                        
                    }
                }
            }
            catch (System.Exception e)
            {
                DebugLog("Warning: GetColor() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return ret;
        }



        /// <summary>
        /// Returns a Vector3 only for an array of exactly three elements. Any other length, or a
        /// value that is not an array, keeps the fallback. It supplies Obj texture Scale (default
        /// one) and OriginOffset (default zero).
        /// </summary>
        private static Vector3 GetVector3(JsonObject m, string name, Vector3 fallback)
        {
            var ret = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    if (m[name].IsArray)
                    {
                        JsonArray arr = m[name].AsArray;
                        if (arr.Count == 3)
                        {
                            Vector3 v = arr.AsVector3;
                            ret = new Vector3(
                                v.X, v.Y, v.Z
                                );
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: Getvec() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Revit colour with white as the fallback; it reads the tint colour when the tint toggle
        /// is on.
        /// </summary>
        private static Color GetRevitColor(JsonObject m, string name)
        {
            return GetRevitColor(m, name, Color.white);
        }

        /// <summary>
        /// Revit version of GetColor. It unwraps { "Value": [...] }, applies no scaling and raises
        /// RGB to a fixed 1/2.2, the inverse of sRGBToLinear's exponent. Alpha, when there are four
        /// or more elements, is taken as is; three elements give alpha 1. A Value that is not an
        /// array leaves the fallback.
        /// </summary>
        private static Color GetRevitColor(JsonObject m, string name, Color fallback)
        {
            var ret = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    if (ValidProperty(m[name].AsObject, "Value"))
                    {
                        if (m[name]["Value"].IsArray)
                        {
                            if (m[name]["Value"].AsArray.Count == 3)
                            {
                                Vector3 col = m[name]["Value"].AsArray.AsVector3;
                                ret = new Color(
                                    Pow(col.X, 1 / 2.2f),
                                    Pow(col.Y, 1 / 2.2f),
                                    Pow(col.Z, 1 / 2.2f),
                                    1
                                    );
                            }
                            else
                            {
                                Vector4 col = m[name]["Value"].AsArray.AsVector4;
                                ret = new Color(
                                    Pow(col.X, 1 / 2.2f),
                                    Pow(col.Y, 1 / 2.2f),
                                    Pow(col.Z, 1 / 2.2f),
                                    col.W
                                    );
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetRevitColor() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return ret;
        }

        private static float Rsmul(float x, float curve)
        {
            return curve * x / (2 * curve * x - curve - x + 1);
        }


        // SHADERS

        private void CreateWaterShader(Material outMaterial)
        {
            // Fixed preset for WaterSchema appearances: light blue, opacity 0.7, strong glossy
            // reflection, a bump texture referenced only by name, main texture off, and
            // IsAnimatedWater set. No appearance values are read.
            outMaterial.Color = new Color(0.5f, 0.8f, 1.0f, 1);
            outMaterial.ConceptualColor = outMaterial.Color;
            outMaterial.Opacity = 0.7f;
            outMaterial.ReflectAmount = 0.88f;
            outMaterial.ReflectGlossiness = 0.92f;
            outMaterial.Tint = new Color(0.93f, 1, 1, 1);
            outMaterial.BumpMap = new Texture("waves-bump-fallback", false, Texture.TextureType.Bump);
            outMaterial.BumpAmount = 1.0f;
            outMaterial.MainTexAmount = 0.0f;
            outMaterial.IsAnimatedWater = true;
        }

        /// <summary>
        /// Walks a chain of keys from m, descending one object per key. The "*" step enters the
        /// only child when the current object has exactly one entry, whatever its key. If there are
        /// more entries, "*" is looked up as a literal key. Any missing key returns null, so
        /// callers test for null rather than catch.
        /// </summary>
        private JsonObject RevitAccessPath(JsonObject m, List<string> li)
        {
            var iter = m;
            foreach (var s in li)
            {
                // For { name, "ConnectedValues", "*", "Value" } this step lets callers reach a
                // connected value without knowing the key it is stored under.
                if (s == "*" && iter.Count == 1)
                {
                    iter = iter.ElementAt(0).Value.AsObject;
                }
                else if (iter.ContainsKey(s))
                {
                    iter = iter[s].AsObject;
                }
                else
                {
                    return null;
                }
            }
            return iter;
        }

        /// <summary>
        /// Texture placement collected from a Revit texture asset. Scale and offset hold real-world
        /// values while parsing; for the outermost map invertScale turns them into UV repeat and
        /// offset. imageName may carry encoded suffixes joined by TextureFilenameSeparator.
        /// fileName is set only on the tiled path, to the inner image's plain name.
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
        };

        /// <summary>
        /// Entry point for one texture map. It starts the recursion with no tile root and discards
        /// whether the map was tiled.
        /// </summary>
        private TextureMapData RevitParseTextureMap(JsonObject obj, string name, int debugId = -1)
        {
            bool wt;
            return RevitParseTextureMapRec(obj, name, debugId, null, out wt);
        }

        /// <summary>
        /// Parses one texture asset. A plain asset (no tile_BrickColor) yields its image, gain and
        /// placement, or null when it has no image name. A tile asset recurses into the texture
        /// connected to its brick colour, carrying the outermost tile as tileRootInfo. It then
        /// folds the inner result and the mortar parameters into an encoded image name. Only the
        /// call with no tileRootInfo inverts the scale, so nested levels combine in real-world
        /// units.
        /// </summary>
        private TextureMapData RevitParseTextureMapRec(JsonObject obj, string name, int debugId, TextureMapData tileRootInfo, out bool wasTile)
        {
            var ret = new TextureMapData();
            // Root means no enclosing tile was passed in. Only the root later runs invertScale.
            var isRoot = tileRootInfo == null;
            var tileMode = ValidProperty(obj, "tile_BrickColor");
            wasTile = tileMode;
            if (!tileMode)
            {
                var imageName = "";
                // Missing keys along this path are caught and logged with the material id, and
                // imageName stays empty.
                try { imageName = obj["unifiedbitmap_Bitmap"]["Value"].AsValue.StringValue; }
                catch { DebugLog("Missing unifiedbitmap_Bitmap key for " + name + " " + currentlyConvertingId); }
                // An empty name returns null before invertScale runs. A tile parent then
                // substitutes a placeholder, and a top-level lookup reports no texture.
                if (imageName == "") { return null; }

                ret = new TextureMapData();
                // Fills scale, offset and angle. If neither key prefix is present they stay 0.
                ReadRevitTextureSizeAndOffset(obj, ret, name);
                // colorGain later becomes MainTexGain in CreateRevitShader.
                ret.colorGain = obj["unifiedbitmap_RGBAmount"]["Value"].AsValue.FloatValue;
                ret.imageName = imageName;
            }
            else
            {
                TextureMapData insideTexInfo = null;
                bool tileInsideWasATile = false;

                // Path to the texture connected to the tile's brick-colour property.
                var inside = RevitAccessPath(obj, new List<string> { "tile_BrickColor", "ConnectedValues", "*", "Value" });

                ret = new TextureMapData();
                // The tile's own placement. At the outermost level this same object also becomes
                // tileRootInfo, so ret and the root are one instance. This is why the mortar scale
                // ratio below is (1, 1) at the root.
                ReadRevitTextureSizeAndOffset(obj, ret, name);
                if (isRoot) { tileRootInfo = ret; }
                if (inside != null)
                {
                    // The root record is passed down unchanged, so every nesting level measures
                    // against the outermost tile.
                    insideTexInfo = RevitParseTextureMapRec(inside, name, debugId, tileRootInfo, out tileInsideWasATile);
                }

                // When the brick colour has no usable texture, a placeholder is built with the
                // root's scale and zero offset. The transform check below then finds identity and
                // adds no "tran" group. The placeholder's image name is the literal
                // "NO_TEXTURE_SOURCE" and its gain is 1.
                if (insideTexInfo == null)
                {
                    tileInsideWasATile = false;
                    insideTexInfo = new TextureMapData();
                    insideTexInfo.scaleU = tileRootInfo.scaleU;
                    insideTexInfo.scaleV = tileRootInfo.scaleV;
                    insideTexInfo.colorGain = 1;
                    insideTexInfo.imageName = "NO_TEXTURE_SOURCE";
                }

                // Only a plain inner image gets the separator prefix and transform. An inner tile
                // has already encoded its own name and is passed through as is.
                if (!tileInsideWasATile)
                {
                    // fileName keeps the plain image name, captured before the prefix is added.
                    if (string.IsNullOrEmpty(insideTexInfo.fileName)) { insideTexInfo.fileName = insideTexInfo.imageName; }

                    insideTexInfo.imageName = TextureFilenameSeparator + insideTexInfo.imageName;
                    // Transform from the root tile's UV space to the inner image: the scales are
                    // root over inner, and the offsets are the inner offsets divided by the root
                    // scale. For root scale (2, 2), inner scale (1, 1) and inner offset (0.5, 0),
                    // this gives (2, 2, 0.25, 0). With the default separator the name becomes
                    // "-F__img-F__tran 2 2 0.25 0".
                    var tran = new Vector4(tileRootInfo.scaleU / insideTexInfo.scaleU, tileRootInfo.scaleV / insideTexInfo.scaleV, insideTexInfo.offsetU / tileRootInfo.scaleU, insideTexInfo.offsetV / tileRootInfo.scaleV);
                    // The "tran" group is appended only when the transform differs from identity
                    // (1, 1, 0, 0). An inner image placed exactly like the tile keeps a plain
                    // prefixed name.
                    if (tran.X != 1 || tran.Y != 1 || tran.Z != 0 || tran.W != 0)
                    {
                        var t = insideTexInfo;
                        t.imageName += TextureFilenameSeparator + "tran "
                            + tran.X + " "
                            + tran.Y + " "
                            + tran.Z + " "
                            + tran.W;
                        insideTexInfo = t;
                    }
                }

                // The tile result takes the inner image name with its suffixes, the inner file
                // name and the inner colour gain. ret was freshly created, so its fileName is
                // empty and the inner one is used whenever present.
                ret.imageName = insideTexInfo.imageName;
                if (string.IsNullOrEmpty(ret.fileName) && !string.IsNullOrEmpty(insideTexInfo.fileName)) { ret.fileName = insideTexInfo.fileName; }
                ret.colorGain = insideTexInfo.colorGain;

                // metric conversion
                var metersPerFoot = 0.083333336f;
                // Both factors scale the gap values read below: a gap g becomes g × 0.5 ×
                // 0.083333336, divided by a root scale. For example g = 2 with scale 1 gives about
                // 0.083.
                var OneInRevitData = 0.5f;

                // tile specific
                var tileWidth = GetRevitFloat(obj, "tile_HorizontalCount", 1);
                // Tile counts default to 1 and gaps to 0. The vertical gap is divided by the
                // root's U scale and the horizontal gap by its V scale.
                var tileHeight = GetRevitFloat(obj, "tile_VerticalCount", 1);
                var tileHeightGap = GetRevitFloat(obj, "tile_VerticalGap", 0) * OneInRevitData * metersPerFoot / tileRootInfo.scaleU;
                var tileWidthGap = GetRevitFloat(obj, "tile_HorizontalGap", 0) * OneInRevitData * metersPerFoot / tileRootInfo.scaleV;
                // The mortar colour defaults to fully transparent black, so without
                // tile_MortarColor the tile group is skipped even when gaps exist. It is read
                // through GetRevitColor, so its RGB gets the 1/2.2 exponent.
                var tileMortarColor = GetRevitColor(obj, "tile_MortarColor", new Color(0, 0, 0, 0));

                // The "tile" group is appended only when at least one gap is nonzero and the
                // mortar alpha is not zero.
                if (tileHeightGap != 0 || tileWidthGap != 0)
                {
                    if (tileMortarColor.a != 0)
                    {
                        // Ratio of this level's scale to the root's. At the root it is (1, 1), so
                        // gaps and counts go in unscaled, and the last two values reduce to the
                        // offset divided by the root scale.
                        var imageScaleRelativeToMortar = new Vector2(ret.scaleU / tileRootInfo.scaleU, ret.scaleV / tileRootInfo.scaleV);
                        var t = ret;
                        // Ten space-separated numbers follow "tile": the vertical and horizontal
                        // gaps, mortar r, g, b, a, the vertical and horizontal counts divided by
                        // the scale ratio, and two offsets. The values are positional, so their
                        // order is the format.
                        t.imageName +=
                              TextureFilenameSeparator + "tile "
                            + tileHeightGap * imageScaleRelativeToMortar.X + " "
                            + tileWidthGap * imageScaleRelativeToMortar.Y + " "
                            + tileMortarColor.r + " "
                            + tileMortarColor.g + " "
                            + tileMortarColor.b + " "
                            + tileMortarColor.a + " "
                            + tileHeight * (1.0f / imageScaleRelativeToMortar.X) + " "
                            + tileWidth * (1.0f / imageScaleRelativeToMortar.Y) + " "
                            // extra
                            + imageScaleRelativeToMortar.X * ret.offsetU / tileRootInfo.scaleU + " "
                            + imageScaleRelativeToMortar.Y * ret.offsetV / tileRootInfo.scaleV;
                        ret = t;
                    }
                }
            }

            // Only the outermost call converts to UV terms, after every nested level has used
            // real-world values.
            if (isRoot)
            {
                invertScale(ret);
            }
            return ret;
        }

        /// <summary>
        /// Reads real-world scale X/Y, offset X/Y and WAngle from whichever key family the asset
        /// uses; "texture_" is tried before "unifiedbitmap_". With neither present, the fields keep
        /// 0 and a message is logged. invertScale later divides by that 0, which for float gives
        /// infinity rather than an exception.
        /// </summary>
        private void ReadRevitTextureSizeAndOffset(JsonObject obj, TextureMapData outData, string debugName)
        {
            string tp = "";
            if (ValidProperty(obj, "texture_RealWorldScaleX"))
            {
                tp = "texture_";
            }
            else if (ValidProperty(obj, "unifiedbitmap_RealWorldScaleX"))
            {
                tp = "unifiedbitmap_";
            }
            else
            {
                DebugLog("Warning, unexpected material prefix: " + debugName + " (skipping scaling and rotation parameters)");
            }

            if (tp != "")
            {
                // Once a prefix is chosen, all five keys are read with no check of their own, so
                // the code assumes the whole family is present.
                outData.scaleU = obj[tp + "RealWorldScaleX"]["Value"].AsValue.FloatValue;
                outData.scaleV = obj[tp + "RealWorldScaleY"]["Value"].AsValue.FloatValue;
                outData.offsetU = obj[tp + "RealWorldOffsetX"]["Value"].AsValue.FloatValue;
                outData.offsetV = obj[tp + "RealWorldOffsetY"]["Value"].AsValue.FloatValue;
                outData.angle = obj[tp + "WAngle"]["Value"].AsValue.FloatValue;
            }
        }

        /// <summary>
        /// Turns a real-world size into UV repeat. The scale becomes 1/scale, and the offset is
        /// then multiplied by the new scale, which is the same as dividing it by the old one. Scale
        /// 2 with offset 0.5 becomes 0.5 and 0.25. The order of these lines matters, because the
        /// offset must use the already inverted scale.
        /// </summary>
        private void invertScale(TextureMapData t)
        {
            t.scaleU = 1.0f / t.scaleU;
            t.scaleV = 1.0f / t.scaleV;
            t.offsetU = t.scaleU * t.offsetU;
            t.offsetV = t.scaleV * t.offsetV;
        }

        private string debugRevitUVMatrix(TextureMapData t)
        {
            return (1.0f / t.scaleU) + " "
                + (1.0f / t.scaleV) + " "
                + (t.offsetU / t.scaleU) + " "
                + (t.offsetV / t.scaleV);
        }

        private Vector4 toRevitUVMatrix(TextureMapData t)
        {
            return new Vector4(
                (1.0f / t.scaleU),
                (1.0f / t.scaleV),
                (t.offsetU / t.scaleU),
                (t.offsetV / t.scaleV)
                );
        }

        /// <summary>
        /// Looks for a texture connected to the named appearance property and parses it. It returns
        /// null when there is no connection or the bitmap has no name, and CreateRevitShader reads
        /// null as "no texture".
        /// </summary>
        private TextureMapData RevitLookForTextureMap(JsonObject m, string name, int debugId = -1)
        {
            TextureMapData ret = null;
            // The name has already been translated by MapName in most calls, so the lookup uses
            // the schema's own key.
            var obj = RevitAccessPath(m, new List<string> { name, "ConnectedValues", "*", "Value" });
            if (obj != null)
            {
                ret = RevitParseTextureMap(obj, name, debugId);

                if (debugId == 8129811)
                {
                    DebugLogWarning("! Yay ! " + debugId + " " + name);
                }
            }
            return ret;
        }


        /// <summary>
        /// Builds a material from a Types.Revit payload. It reads data["Appearance"], unwraps
        /// decals, settles the schema name from BaseSchema or by inference, and fetches that
        /// schema's reverse map to translate generic names. Unknown schemas fall back to the
        /// simpler data["Generic"] block, and WaterSchema gets a fixed preset. Every other schema
        /// goes through transparency, textures, colour, bump, emission and tint, then the ceramic,
        /// metal, glass and hardwood adjustments, and finally the specular terms. Later steps
        /// override earlier reflection and glossiness values.
        /// </summary>
        private void CreateRevitShader(Material outMaterial, JsonObject data, int id, out bool isTransparent)
        {
            // Schema maps are built once, on the first Revit material this instance converts.
            if (RevitSchemaMapsRev == null) { CreateSchemaMaps(); }

            string revitType = "";
            Dictionary<string, string> map = null;        // Map from WelmeTor Material Input Name to revit material name (if they are different) reverse of revitMaps. Includes Common Properties

            var appearance = data["Appearance"].AsObject;

            // When appearance is null, schema selection is skipped and the Generic fallback below
            // handles the material, with revitType "" and map null.
            if (appearance != null)
            {
                //Get actual Appearance Object (buried inside)
                if (ValidProperty(appearance, "decalelementId") && ValidProperty(appearance, "decal-1"))
                {
                    // A decal wraps the real appearance two levels down. If that path breaks, the
                    // exception is logged and the outer appearance object is used as it is.
                    try
                    {
                        appearance = appearance["decal-1"].AsObject["Value"].AsObject["DecalAppearance"].AsObject["Value"].AsObject;
                    }
                    catch (Exception e)
                    {
                        DebugLog("Warning, missing decal-1/Value/DecalAppearance/Value " + e.Message + "\n\n" + e.StackTrace);
                    }
                }

                // Pick Map Type
                revitType = GetRevitString(appearance, "BaseSchema", "NO_SCHEMA_AVALABLE");
                // Without BaseSchema, the schema is inferred: first by finding a reverse map whose
                // schema-specific diffuse key exists in the appearance, then by three marker keys.
                // Some schemas share a diffuse key (WaterSchema and MetalSchema both map
                // diffuse_color), so which one matches depends on the enumeration order of the
                // maps.
                if (revitType == "NO_SCHEMA_AVALABLE")
                {
                    foreach (var elem in RevitSchemaMapsRev)
                    {
                        // Each reverse map built by CreateSchemaMaps has a generic_diffuse entry,
                        // so this indexer finds a key for every schema.
                        if (ValidProperty(appearance, elem.Value["generic_diffuse"]))
                        {
                            revitType = elem.Key;
                            break;
                        }
                    }

                    // Each marker test runs only while nothing has matched, so an earlier test
                    // wins. A bare generic_diffuse key yields GenericSchema, which has no map but
                    // is still rendered through the full path with generic names.
                    if (revitType == "NO_SCHEMA_AVALABLE")
                    {
                        if (ValidProperty(appearance, "glazing_reflectance"))
                        {
                            revitType = "GlazingSchema";
                        }
                    }

                    if (revitType == "NO_SCHEMA_AVALABLE")
                    {
                        if (ValidProperty(appearance, "metal_color"))
                        {
                            revitType = "MetalSchema";
                        }
                    }

                    if (revitType == "NO_SCHEMA_AVALABLE")
                    {
                        if (ValidProperty(appearance, "generic_diffuse"))
                        {
                            revitType = "GenericSchema";
                        }
                    }

                    if (revitType == "NO_SCHEMA_AVALABLE")
                    {
                        // When every test fails, revitType keeps the sentinel text. That text has
                        // no map, so the material goes to the Generic fallback below.
                        DebugLog("NO_SCHEMA_AVALABLE " + revitType + " " + id + " failed to infer material type " + String.Join("\n", appearance.Select(x => x.Key).ToArray()));
                    }
                    else
                    {
                        DebugLog("Fallback found: revitType inferred to be " + revitType + "\n" + String.Join("\n", appearance.Select(x => x.Key).ToArray()));
                    }
                }

                // map stays null for GenericSchema and for any name outside the built schemas.
                map = RevitSchemaMapsRev.ContainsKey(revitType) ? RevitSchemaMapsRev[revitType] : null;
            }

            // If not revit appearance or unknown revitType and != Generic schema, do fallback material (first have a nice fallback rule).
            if (appearance == null || (map == null && revitType != "GenericSchema"))
            {
                // Reached when there is no appearance, or its schema has no map and is not
                // GenericSchema. Only data["Generic"] is used: Transparency, and Color as 0–255
                // values scaled to 0–1 with no gamma.
                appearance = data["Generic"].AsObject;
                if (appearance == null)
                {
                    // With no Generic block either, the material is opaque pure red, isTransparent
                    // is false, and conversion stops.
                    outMaterial.Init(BlendModePortable.Opaque);
                    outMaterial.Color = new Color(1, 0, 0, 1);
                    outMaterial.ConceptualColor = outMaterial.Color;
                    outMaterial.EmissionColor = Color.black;
                    outMaterial.MaterialSource = Format.Source.Types.Revit;
                    isTransparent = false;
                    DebugLog("Generic fallback failed " + id);
                    return;
                }
                DebugLog("Using Generic fallback " + id);


                // Opacity is 1 − Transparency. For example Transparency 0.25 gives 0.75, which
                // selects Fade and reports the material as transparent. Reflection is forced to 0.
                float opacity = 1 - GetFloat(appearance, "Transparency", 0);
                outMaterial.Init(BlendModeFromTransparent(opacity != 1.0f));
                outMaterial.Color = GetColor(appearance, "Color", new Color(1, 1, 0, 1), 1.0f / (255.0f), 1);
                outMaterial.ConceptualColor = outMaterial.Color;
                outMaterial.Opacity = opacity;
                isTransparent = opacity != 1.0f;
                outMaterial.ReflectAmount = 0.0f;
                outMaterial.MaterialSource = Format.Source.Types.Revit;
                return;
            }

            // Check Water type - requires special shader, skip other settings
            if (revitType == "WaterSchema")
            {
                // WaterSchema ignores every appearance value and reports transparent.
                CreateWaterShader(outMaterial);
                isTransparent = true;
                return;
            }



            // rev_transparency stays 0 when a transparency texture exists, so a textured
            // transparency alone does not make the material a glass fade.
            float rev_transparency = 0;
            var transparencyTex = RevitLookForTextureMap(appearance, MapName(map, "generic_transparency"));
            bool transparencyTexExists = false;
            if (transparencyTex != null)
            {
                transparencyTexExists = true;
            }
            else
            {
                rev_transparency = GetRevitFloat(appearance, MapName(map, "generic_transparency"), 0);
            }

            // glass style materials processing
            bool forceGlassStyle = (revitType == "GlazingSchema" || revitType == "SolidGlassSchema");
            // If generic_transparency has no texture, a metal perforation texture takes its place.
            // That name is in no schema map, so MapName returns it unchanged.
            if (transparencyTex == null)
            {
                transparencyTex = RevitLookForTextureMap(appearance, MapName(map, "metal_perforations_shader"));
            }
            // Glass schemas always fade. Other schemas fade only when the scalar transparency is
            // above 0.
            bool isGlassFade = forceGlassStyle || rev_transparency > 0;

            // create base shader blend mode
            BlendModePortable portableMode = (transparencyTex != null && !isGlassFade) ? BlendModePortable.CutoutWithAlpha : BlendModeFromTransparent(isGlassFade);
            // The blend mode is fixed here, before any other property is set. A transparency or
            // perforation texture on a non-glass material gives CutoutWithAlpha; otherwise the
            // result is Fade when isGlassFade is true, else Opaque.
            outMaterial.Init(portableMode);



            // Diffuse / Main Texture
            var texDiff = RevitLookForTextureMap(appearance, MapName(map, "generic_diffuse"), id);

            // Holds the diffuse texture built below. If a transparency texture exists, MainTex is
            // replaced later and this object is no longer used.
            Texture barrowCutoutTexture = null;

            // UV placement comes from the diffuse texture when there is one, otherwise from the
            // transparency texture, so a cutout-only material is still placed.
            if (texDiff != null || transparencyTex != null)
            {
                var imgInfo = texDiff != null ? texDiff : transparencyTex;
                // The values arrive already inverted. A real-world scale of 2 with offset 0.5
                // arrives as (0.5, 0.25).
                outMaterial.MainTex_ScaleAndOffset = new Vector4(imgInfo.scaleU, imgInfo.scaleV, imgInfo.offsetU, imgInfo.offsetV);
                outMaterial.MainTex_Angle = imgInfo.angle;
            }

            if (texDiff != null)
            {

                // The Texture uses the possibly encoded imageName. The plain fileName, present
                // only for tiled maps, is copied into TextureFileName.
                barrowCutoutTexture = new Texture(texDiff.imageName, true);
                if (!string.IsNullOrEmpty(texDiff.fileName)) { barrowCutoutTexture.TextureFileName = texDiff.fileName; }
                outMaterial.MainTex = barrowCutoutTexture;


                // Image fade defaults to 1 when the schema has no such property. The gain comes
                // from the asset's unifiedbitmap_RGBAmount.
                outMaterial.MainTexAmount = barrowCutoutTexture == null ? 0.0f : GetRevitFloat(appearance, MapName(map, "generic_diffuse_image_fade"), 1.0f);
                outMaterial.MainTexGain = texDiff.colorGain;
            }
            else
            {
                // With no diffuse texture the main texture is switched off, though the
                // transparency step below may set it again.
                outMaterial.MainTexAmount = 0.0f;
            }

            // Get constant params (like before)
            var colourBeforeToneMap = GetRevitColor(appearance, MapName(map, "generic_diffuse"), Color.white);
            // The base colour comes from the diffuse property as a Revit colour (RGB raised to
            // 1/2.2), white when absent. Reflectance is both the starting reflection and, for
            // glass, the opacity factor.
            float reflectance = GetRevitFloat(appearance, MapName(map, "generic_reflectivity_at_0deg"), 0);
            // Glossiness defaults to 0.95 when the schema has no mapped value.
            float glossiness = GetRevitFloat(appearance, MapName(map, "generic_glossiness"), 0.95f);
            float reflection = reflectance;
            // Both start at the sentinel -1 and are derived from the final reflection and
            // glossiness at the end.
            float specularAmount = -1;
            float specularSize = -1;

            // is_metal is read as a float and applied to both the reflection and specular metal
            // values. The metal block below overrides both with 1.
            outMaterial.ReflectMetal = GetRevitFloat(appearance, MapName(map, "generic_is_metal"), 0);
            outMaterial.SpecularMetal = GetRevitFloat(appearance, MapName(map, "generic_is_metal"), 0);

            // Mirror forces full reflection, but later adjustments can still change it.
            if (revitType == "MirrorSchema") { reflection = 1.0f; }

            // Opacity is 1 − transparency, multiplied for glass by reflectance × 0.8, then
            // remapped as o × 0.9 + 0.1 unless exactly 0. For glazing with transparency 0.6 and
            // reflectance 0.5: 0.4 × 0.4 = 0.16, then 0.16 × 0.9 + 0.1 = 0.244. An opaque
            // non-glass material stays at 1, and opacity 0 stays 0.
            var opacityFixed = 1 - rev_transparency;
            if (forceGlassStyle)
            {
                opacityFixed *= reflectance * 0.8f;
            }
            var ManualReflectAmountForHistoricalRenderConsistancyReasonsLamaoLamao = 0.1f;
            opacityFixed = opacityFixed != 0 ? opacityFixed * (1.0f - ManualReflectAmountForHistoricalRenderConsistancyReasonsLamaoLamao) + ManualReflectAmountForHistoricalRenderConsistancyReasonsLamaoLamao : 0;
            outMaterial.Opacity = opacityFixed;
            // isTransparent follows the glass/fade decision, not the cutout case.
            isTransparent = isGlassFade;

            // Pattern Shader For Archicad
            var archicadPatternBump = false;
            // Bump comes from the mapped bump map. Without one, metal_pattern_shader is tried, and
            // its height is then read from metal_pattern_height instead of the mapped bump amount.
            var bumpTex = RevitLookForTextureMap(appearance, MapName(map, "generic_bump_map"));
            if (bumpTex == null)
            {
                archicadPatternBump = true;
                // metal_pattern_shader is looked up by its literal name, not through MapName.
                bumpTex = RevitLookForTextureMap(appearance, "metal_pattern_shader");
            }

            if (bumpTex != null)
            {
                // Bump textures use the encoded image name, with the plain fileName copied in when
                // present.
                var resultantBumpMap = new Texture(bumpTex.imageName, true, Texture.TextureType.Bump);
                if (!string.IsNullOrEmpty(bumpTex.fileName)) { resultantBumpMap.TextureFileName = bumpTex.fileName; }
                outMaterial.BumpMap = resultantBumpMap;

                if (archicadPatternBump)
                {
                    // Defaults to 0, so a pattern texture without a height adds no bump.
                    outMaterial.BumpAmount = GetRevitFloat(appearance, "metal_pattern_height", 0);
                }
                else
                {
                    outMaterial.BumpAmount = GetRevitFloat(appearance, MapName(map, "generic_bump_amount"), 0);
                }
            }
            else
            {
                // With no bump texture from either source, the bump is zero.
                outMaterial.BumpAmount = 0;
            }

            // Emission
            var emissionLuminance = GetRevitFloat(appearance, MapName(map, "generic_self_illum_luminance"), 0);
            // Luminance is compressed: sqrt(L) × 0.015 × 8 = sqrt(L) × 0.12, so L = 100 gives 1.2.
            // It scales the filter colour, whose fallback is black, so without a filter colour
            // there is no emission whatever the luminance.
            emissionLuminance = Sqrt(emissionLuminance) * 0.015f;
            emissionLuminance *= 8;
            outMaterial.EmissionColor = emissionLuminance * GetRevitColor(appearance, MapName(map, "generic_self_illum_filter_map"), Color.black);

            // Tint
            var tintToggleEstimate = GetRevitFloat(appearance, MapName(map, "common_Tint_toggle"), 0);
            var tintColour = Color.white;
            // A nonzero toggle reads the tint colour, white when absent. Prism schemas have no
            // common_Tint_color entry, so that generic name is looked up as it is.
            if (tintToggleEstimate != 0)
            {
                tintColour = GetRevitColor(appearance, MapName(map, "common_Tint_color"));
            }
            outMaterial.Tint = tintColour;

            // Ceramic Modifications
            var ceramic_type = GetRevitFloat(appearance, "ceramic_type", -1);
            // ceramic_type serves only as a presence test, reading -1 when absent.
            // ceramic_application 0, 1 or 2 replaces glossiness and reflection with fixed pairs;
            // any other value leaves them as read.
            if (ceramic_type != -1)
            {
                // ceramic_application defaults to 0 when absent, which selects the first pair:
                // glossiness 0.97, reflection 0.3.
                var ceramic_application = GetRevitFloat(appearance, "ceramic_application", 0);
                if (ceramic_application == 0)
                {
                    glossiness = 0.97f;
                    reflection = 0.3f;
                }
                else if (ceramic_application == 1)
                {
                    glossiness = 0.6f;
                    reflection = 0.15f;
                }
                else if (ceramic_application == 2)
                {
                    glossiness = 0.2f;
                    reflection = 0.0f;
                }
            }

            // Meteal Modification
            var metal_type = GetRevitFloat(appearance, "metal_type", -1);
            // When metal_type is present, the base colour is multiplied by a preset tint converted
            // with sRGBToLinear, and reflection is replaced. Type 1 uses the appearance's own
            // metal_color instead. For type 4 on a white base the colour becomes about (0.88,
            // 0.71, 0.22), with reflection 0.96. Type 8 and other values keep colour and
            // reflection.
            if (metal_type != -1)
            {
                // The finish defaults to 3 when absent; types 1 and 7 force 3 regardless.
                var metalFinish = GetRevitFloat(appearance, "metal_finish", 3);

                // Presets multiply the colour rather than replace it, so a non-white diffuse still
                // tints the metal.
                if (metal_type == 0) { colourBeforeToneMap *= sRGBToLinear(220, 220, 220); reflection = 0.75f; } // Stainless steel   default reflection influence = 0.75f;
                else if (metal_type == 1) { colourBeforeToneMap *= GetRevitColor(appearance, "metal_color", Color.white); reflection = 0.9f; metalFinish = 3; } // Primer
                else if (metal_type == 2) { colourBeforeToneMap *= sRGBToLinear(230, 230, 230); reflection = 0.97f; } // white metal paint
                else if (metal_type == 3) { colourBeforeToneMap *= sRGBToLinear(245, 184, 142); reflection = 0.96f; } // Kopber
                else if (metal_type == 4) { colourBeforeToneMap *= sRGBToLinear(240, 218, 127); reflection = 0.96f; } // Brass
                else if (metal_type == 5) { colourBeforeToneMap *= sRGBToLinear(198, 179, 145); reflection = 0.75f; } // Bronze
                else if (metal_type == 6) { colourBeforeToneMap *= sRGBToLinear(220, 220, 220); reflection = 0.9f; } // Chrome plated
                else if (metal_type == 7) { colourBeforeToneMap *= sRGBToLinear(220, 220, 220); reflection = 0.9f; metalFinish = 3; } // Nickel plated
                // 8 - Custom

                float metalGlossiness = 1.0f;
                // Finish 0 to 3 selects glossiness 0.97, 0.85, 0.6 or 0.3. Any other value is
                // logged and keeps 1.0. This glossiness replaces whatever the mapped value or the
                // ceramic block set.
                if (metalFinish == 0) { metalGlossiness = 0.97f; } // Semigloss
                else if (metalFinish == 1) { metalGlossiness = 0.85f; } // Standin
                else if (metalFinish == 2) { metalGlossiness = 0.6f; } // Brushed
                else if (metalFinish == 3) { metalGlossiness = 0.3f; } // Polished
                else { DebugLog("Unexpected metal_finish " + metalFinish); }
                glossiness = metalGlossiness;

                // Any metal_type forces both metal values to 1, overriding generic_is_metal.
                outMaterial.ReflectMetal = 1;
                outMaterial.SpecularMetal = 1;
            }


            // Glass runs after the ceramic and metal blocks, so its reflection 0.98 and glossiness
            // 0.92 win. Only SolidGlassSchema also sets ReflectByAngle.
            if (forceGlassStyle)
            {
                reflection = 0.98f;
                outMaterial.OpacityStyle = 0.4f;
                if (revitType == "SolidGlassSchema")
                {
                    outMaterial.ReflectByAngle = 0.84f;
                }
                glossiness = 0.92f;
            }

            // Barrow Special Shaders
            if (transparencyTex != null)
            {
                // With a transparency or perforation texture, culling is set to 0 and MainTex is
                // replaced. The transparency image becomes the texture, typed Cutout when it came
                // from generic_transparency and Normal for a perforation map. The diffuse image
                // name, or "", is passed as the fourth argument.
                outMaterial.Cull = 0;
                outMaterial.MainTex = new Texture(transparencyTex.imageName, true, transparencyTexExists ? Texture.TextureType.Cutout : Texture.TextureType.Normal, texDiff == null ? "" : texDiff.imageName);
                if (!string.IsNullOrEmpty(transparencyTex.fileName)) { outMaterial.MainTex.TextureFileName = transparencyTex.fileName; }
                outMaterial.MainTexAmount = GetRevitFloat(appearance, MapName(map, "generic_diffuse_image_fade"), 1);
            }


            // Brushed adjustments
            var brushed = GetRevitFloat(appearance, "hardwood_finish", -1);
            // A present hardwood_finish f adds 0.2 × clamp01((3 − f) / 3) to the reflection, and
            // the sum is clamped to 0–1. Reflection 0.5 with f = 1 gives 0.5 + 0.2 × 0.667 ≈
            // 0.633; f of 3 or more adds nothing.
            if (brushed != -1)
            {
                reflection = Clamp01(reflection + 0.2f * Clamp01((3 - brushed) / 3));
            }


            // Colour is written only now because the metal block may have changed it.
            outMaterial.Color = colourBeforeToneMap;
            outMaterial.Tint = tintColour;
            outMaterial.ReflectAmount = reflection;
            outMaterial.ReflectGlossiness = glossiness;
            // Both sentinels are still -1 here, so the derived values are used. The amount is 3 ×
            // reflection × (1 + clamp01(glossiness − 0.6) / 0.4), and the size is 0.35 × (1 −
            // glossiness) + 0.1. For reflection 0.5 and glossiness 0.92 these give 3 × 0.5 × 1.8 =
            // 2.7 and 0.35 × 0.08 + 0.1 = 0.128.
            if (specularAmount == -1) { specularAmount = 3.0f * reflection * (1.0f + Clamp01(glossiness - 0.6f) / 0.4f); }
            if (specularSize == -1) { specularSize = 0.35f * (1.0f - glossiness) + 0.1f; }
            outMaterial.SpecularAmount = specularAmount;
            outMaterial.SpecularSize = specularSize;

            outMaterial.MaterialSource = Format.Source.Types.Revit;
            // ConceptualColor prefers the Generic block's 0–255 Color scaled to 0–1, with yellow
            // when that key is missing. Without a Generic block it reuses the rendered colour.
            var genericjson = data["Generic"].AsObject;
            if (genericjson != null)
            {
                outMaterial.ConceptualColor = GetColor(genericjson, "Color", new Color(1, 1, 0, 1), 1.0f / (255.0f), 1);
            }
            else
            {
                outMaterial.ConceptualColor = outMaterial.Color;
            }
            // The schema name in parentheses becomes this routine's name, which the caller appends
            // after the id and container name.
            outMaterial.Name = "(" + revitType + ")";
        }

        /// <summary>
        /// Handles any source type without its own routine. It reads opacity from the first element
        /// of the mat.opacity array, a texture path from tex.file, and a raw 0–1 clr.diffuse array
        /// with no gamma. An exception stops the remaining settings, is logged, and its message
        /// becomes the material name. MaterialSource is set to Generic on both paths.
        /// </summary>
        private void CreateGenericShader(Material outMaterial, JsonObject m, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                // A missing mat.opacity means fully opaque. Any value other than exactly 1 selects
                // Fade and reports transparent.
                float opacity = ValidProperty(m, "mat.opacity") ? m["mat.opacity"].AsArray[0].AsFloatValue : 1.0f;
                var blendMode = BlendModeFromTransparent(opacity != 1.0f);
                var imageName = GetString(m, "tex.file", "");
                Texture tex = null;
                if (imageName != "")
                {
                    // A case-insensitive check on the last three characters, so "photo.PNG"
                    // counts. A name shorter than three characters makes Substring throw, which
                    // lands in the catch below.
                    bool png = imageName.Substring(imageName.Length - 3).ToLower() == "png";
                    tex = new Texture(imageName, true);
                    // Only opaque materials with a PNG texture get
                    // SwitchToCutoutWithAlphaIfTransparentTexture. Fade materials and other image
                    // types are left without it.
                    if (blendMode == BlendModePortable.Opaque && png)
                    {
                        outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
                    }
                }


                outMaterial.Init(blendMode);
                Color col = Color.white;
                // clr.diffuse is read by index with alpha forced to 1; when absent the colour
                // stays white.
                var pcol = ValidProperty(m, "clr.diffuse") ? m["clr.diffuse"].AsArray : null;
                if (pcol != null)
                {
                    col.r = pcol[0].AsFloatValue;
                    col.g = pcol[1].AsFloatValue;
                    col.b = pcol[2].AsFloatValue;
                    col.a = 1;
                }
                outMaterial.Color = col;
                outMaterial.ConceptualColor = col;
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
            catch (Exception e)
            {
                DebugLog("Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
            outMaterial.MaterialSource = Format.Source.Types.Generic;
        }

        /// <summary>
        /// Handles Types.SketchUp values: Opacity as a plain float, Texture as a path, and Color as
        /// labelled 0–255 channels scaled by 1/255 with no gamma. The PNG cutout flag follows the
        /// same rule as CreateGenericShader. On success Name is set to "", so the caller's final
        /// name holds only the id and container name.
        /// </summary>
        private void CreateSketchUpShader(Material outMaterial, JsonObject m, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                // Any Opacity other than exactly 1 selects Fade and reports transparent.
                float opacity = GetFloat(m, "Opacity", 1);
                var blendMode = BlendModeFromTransparent(opacity != 1.0f);
                var imageName = GetString(m, "Texture", "");
                Texture tex = null;
                if (imageName != "")
                {
                    bool png = imageName.Substring(imageName.Length - 3).ToLower() == "png";
                    tex = new Texture(imageName, true);
                    if (blendMode == BlendModePortable.Opaque && png)
                    {
                        outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
                    }
                }


                outMaterial.Init(blendMode);
                Color col = GetColorWithLabels(m, "Color", Color.white, 1.0f / (255.0f));
                outMaterial.Color = col;
                outMaterial.ConceptualColor = col;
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
            catch (Exception e)
            {
                DebugLog("Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
            outMaterial.MaterialSource = Format.Source.Types.SketchUp;
        }

        /// <summary>
        /// Reads Transparency (opacity = 1 − value), TextureName, two pattern flags, rotation and
        /// scale, Shininess and a raw DiffuseColor array. Unlike the generic path, the cutout flag
        /// needs both IsTransparentPattern and HasAlphaChannel rather than a .png suffix.
        /// </summary>
        private void CreateArchiCADShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                float opacity = 1 - GetFloat(m, "Transparency", 0);
                var blendMode = BlendModeFromTransparent(opacity != 1.0f);
                var imageName = GetString(m, "TextureName", "");
                Texture tex = null;
                if (imageName != "")
                {
                    bool transparent = GetBool(m, "IsTransparentPattern", false);

                    bool png = GetBool(m, "HasAlphaChannel", false);
                    tex = new Texture(imageName, true);
                    if (blendMode == BlendModePortable.Opaque && png && transparent)
                    {
                        outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
                    }

                    // Rotation and scale are written only when there is a texture; otherwise
                    // MainTex_ScaleAndOffset keeps its prior value.
                    outMaterial.MainTex_Angle = GetFloat(m, "TextureRotation", 0);
                    // The scale is stored as a reciprocal, so ScaleX 2 gives 0.5 and the default 1
                    // keeps 1. ScaleX 0 yields float infinity.
                    outMaterial.MainTex_ScaleAndOffset.X = 1.0f / GetFloat(m, "ScaleX", 1);
                    outMaterial.MainTex_ScaleAndOffset.Y = 1.0f / GetFloat(m, "ScaleY", 1);
                }
                
                // Below 0.7 opacity the material gets fixed glass-like reflection, glossiness and
                // OpacityStyle.
                if (opacity < 0.7f)
                {
                    outMaterial.ReflectAmount = 0.8f;
                    outMaterial.OpacityStyle = 0.5f;
                    outMaterial.ReflectGlossiness = 0.94f;
                }
                else
                {
                    // Otherwise reflection ramps with Shininess: 0 at 60 and below, 0.6 at 100 and
                    // above. For example 80 gives 0.6 × 0.5 = 0.3.
                    outMaterial.ReflectAmount = 0.6f * Linstep(60f, 100f, GetFloat(m, "Shininess", 0));
                    outMaterial.ReflectGlossiness = 0.9f;
                }
                
                outMaterial.Init(blendMode);
                Color col = Color.white;
                var pcol = ValidProperty(m, "DiffuseColor") ? m["DiffuseColor"].AsArray : null;
                if (pcol != null)
                {
                    col.r = pcol[0].AsFloatValue;
                    col.g = pcol[1].AsFloatValue;
                    col.b = pcol[2].AsFloatValue;
                    col.a = 1;
                }
                outMaterial.Color = col;
                outMaterial.ConceptualColor = col;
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
            catch (Exception e)
            {
                DebugLog("CreateArchiCADShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
            outMaterial.MaterialSource = Format.Source.Types.SketchUp;
        }

        /// <summary>
        /// Reads Diffuse and Emissive as arrays with GetColor's defaults (no scaling, 1/2.2 curve),
        /// plus Shininess and Transparency. No texture is used. On an exception the message becomes
        /// the material name.
        /// </summary>
        private void CreateNavisWorksShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                // With no scaling, 0–1 inputs stay within 0–1 after the curve; 0.5 becomes about
                // 0.73.
                var diffuse = GetColor(m, "Diffuse", Color.white);
                var emissive = GetColor(m, "Emissive", Color.black); // gets added on
                var shininess = GetFloat(m, "Shininess", 0);
                var opacity = 1 - GetFloat(m, "Transparency", 0);

                // The same Shininess ramp as the opaque ArchiCAD branch: 60 or less gives 0, 100
                // or more gives 0.6.
                outMaterial.ReflectAmount = 0.6f * Linstep(60f, 100f, shininess);
                // Mode is assigned directly instead of through Init.
                outMaterial.Mode = BlendModeFromTransparent(opacity != 1.0f);
                outMaterial.Color = diffuse;
                outMaterial.ConceptualColor = diffuse;
                outMaterial.EmissionColor = emissive;
                outMaterial.Opacity = opacity;
                outMaterial.MainTexAmount = 0.0f;
            }
            catch (Exception e)
            {
                DebugLog("CreateNavisWorksShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
        }

        /// <summary>
        /// One texture slot read by GetRhinoTexture. Missing fields take AlphaConstant 1, repeat 1,
        /// and offset and rotation 0.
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
        /// Returns null when the slot key is absent. Otherwise it returns a record with defaults
        /// for missing fields, possibly with an empty Filename, which GetRhinoTextureValid rejects.
        /// </summary>
        private RhinoTextureInfo GetRhinoTexture(JsonObject m, string whichMap)
        {
            RhinoTextureInfo r = null;
            if (ValidProperty(m, whichMap))
            {
                m = m[whichMap].AsObject; // must succeed
                r = new RhinoTextureInfo();
                r.Filename = GetString(m, "Filename", "");
                r.AlphaConstant = GetFloat(m, "AlphaConstant", 1);
                r.RotationAngle = GetFloat(m, "RotationAngle", 0);
                r.URepeat = GetFloat(m, "U-Repeat", 1);
                r.VRepeat = GetFloat(m, "V-Repeat", 1);
                r.UOffset = GetFloat(m, "U-Offset", 0);
                r.VOffset = GetFloat(m, "V-Offset", 0);
            }
            return r;
        }

        /// <summary>
        /// A slot counts only if it exists and names a file.
        /// </summary>
        private bool GetRhinoTextureValid(RhinoTextureInfo rhinoTex)
        {
            return rhinoTex != null
                && !string.IsNullOrEmpty(rhinoTex.Filename);
        }

        /// <summary>
        /// Colours are 0–255 arrays scaled by 1/255 and then curved by 1/2.2, so 128 becomes about
        /// 0.73. Textures come from the Bitmap, Bump and Transparency slots of a Textures object.
        /// On an exception the message becomes the material name.
        /// </summary>
        private void CreateRhinoShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                var diffuse = GetColor(m, "DiffuseColor", Color.white, 1.0f / 255.0f);
                var emissive = GetColor(m, "EmissionColor", Color.black, 1.0f / 255.0f);
                var reflectivity = GetFloat(m, "Reflectivity", 0);
                // Transparency 0.3 gives opacity 0.7, which later selects Fade.
                var transparency = GetFloat(m, "Transparency", 0);
                var opacity = 1 - transparency;


                RhinoTextureInfo diffuseTexture = null;
                RhinoTextureInfo bumpTexture = null;
                RhinoTextureInfo opacityTexture = null;
                var texs = m["Textures"].AsObject;
                if (texs != null)
                {
                    diffuseTexture = GetRhinoTexture(texs, "Bitmap");
                    bumpTexture = GetRhinoTexture(texs, "Bump");
                    opacityTexture = GetRhinoTexture(texs, "Transparency");
                }

                // determine texture state
                if (GetRhinoTextureValid(diffuseTexture))
                {
                    if (!GetRhinoTextureValid(opacityTexture)) // if there is no opacity or transparency texture just use diffuse by itself
                    {
                        outMaterial.MainTex = new Texture(diffuseTexture.Filename, true);
                    }
                    else // if there are both diffuse and opacity files loaded, use opacity technique
                    {
                        // The opacity file becomes the Cutout texture and the diffuse file goes in
                        // the fourth argument. The Obj, FBX and Revit paths use the same pairing.
                        outMaterial.MainTex = new Texture(opacityTexture.Filename, true, Texture.TextureType.Cutout, diffuseTexture.Filename);
                    }
                    // AlphaConstant sets MainTexAmount. Rotation is about the UV origin.
                    outMaterial.MainTexAmount = diffuseTexture.AlphaConstant;
                    outMaterial.MainTex_UVRotationCenter = Vector2.zero;
                    outMaterial.MainTex_Angle = diffuseTexture.RotationAngle;

                    float UOffsetFixed = diffuseTexture.UOffset;
                    float VOffsetFixed = diffuseTexture.VOffset;
                    // Repeat fills the scale slots and offset the offset slots directly, without
                    // the inversion used for Revit maps.
                    outMaterial.MainTex_ScaleAndOffset = new Vector4(diffuseTexture.URepeat, diffuseTexture.VRepeat, UOffsetFixed, VOffsetFixed);
                }
                else // if the diffuse element in the export is missing trigger the transparency/opacity by itself
                {
                    if (GetRhinoTextureValid(opacityTexture))
                    {
                        outMaterial.MainTex = new Texture(opacityTexture.Filename, true, Texture.TextureType.Cutout);
                    }
                    // With only an opacity texture the cutout texture is set but MainTexAmount is
                    // 0.
                    outMaterial.MainTexAmount = 0;
                }

                if (GetRhinoTextureValid(bumpTexture))
                {
                    // Bump strength is fixed at 1 whenever the bump slot names a file.
                    outMaterial.BumpMap = new Texture(bumpTexture.Filename, true, Texture.TextureType.Bump);
                    outMaterial.BumpAmount = 1;
                }


                outMaterial.ReflectAmount = reflectivity;
                // The blend mode depends only on the scalar transparency, not on any opacity
                // texture.
                outMaterial.Mode = BlendModeFromTransparent(opacity != 1.0f);
                outMaterial.Color = diffuse;
                outMaterial.ConceptualColor = diffuse;
                outMaterial.EmissionColor = emissive;
                outMaterial.Opacity = opacity;
            }
            catch (Exception e)
            {
                DebugLog("CreateRhinoShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
        }

        /// <summary>
        /// One texture slot from an Obj payload, filled by GetObjTexture.
        /// </summary>
        private class ObjTextureInfo
        {
            public string Filename;
            public float BumpMultiplier;
            public float TextureResolution;
            public Vector3 OriginOffset;
            public Vector3 Scale;
        };

        /// <summary>
        /// Returns null when the slot key is absent. Scale defaults to one, OriginOffset to zero
        /// and BumpMultiplier to 0.
        /// </summary>
        private ObjTextureInfo GetObjTexture(JsonObject m, string whichMap)
        {
            ObjTextureInfo r = null;
            if (ValidProperty(m, whichMap))
            {
                m = m[whichMap].AsObject; // must succeed
                r = new ObjTextureInfo();
                r.Filename = GetString(m, "Filename", "");
                r.Scale = GetVector3(m, "Scale", Vector3.one);
                r.OriginOffset = GetVector3(m, "OriginOffset", Vector3.zero);
                r.TextureResolution = GetFloat(m, "TextureResolution", 0);
                r.BumpMultiplier = GetFloat(m, "BumpMultiplier", 0);
            }
            return r;
        }

        private bool GetObjTextureValid(ObjTextureInfo ObjTex)
        {
            return ObjTex != null
                && !string.IsNullOrEmpty(ObjTex.Filename);
        }

        /// <summary>
        /// Reads AlphaScale as opacity, DiffuseColor and SpecularColor as arrays with the default
        /// 1/2.2 curve, and the Kd_Diffuse, bump_Bump and d_Alpha texture slots. Texture selection
        /// matches CreateRhinoShader, except that MainTexAmount is fixed at 1 and placement comes
        /// from Scale and OriginOffset.
        /// </summary>
        private void CreateObjShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {

                var alpha = GetFloat(m, "AlphaScale", 1);
                var diffuse = GetColor(m, "DiffuseColor", Color.white);
                var specular = GetColor(m, "SpecularColor", Color.gray);


                ObjTextureInfo diffuseTexture = null;
                ObjTextureInfo bumpTexture = null;
                ObjTextureInfo opacityTexture = null;
                var texs = m["Textures"].AsObject;
                if (texs != null)
                {
                    diffuseTexture = GetObjTexture(texs, "Kd_Diffuse");
                    bumpTexture = GetObjTexture(texs, "bump_Bump");
                    opacityTexture = GetObjTexture(texs, "d_Alpha");
                }

                // determine texture state
                if (GetObjTextureValid(diffuseTexture))
                {
                    if (!GetObjTextureValid(opacityTexture)) // if there is no opacity or transparency texture just use diffuse by itself
                    {
                        outMaterial.MainTex = new Texture(diffuseTexture.Filename, true);
                    }
                    else // if there are both diffuse and opacity files loaded, use opacity technique
                    {
                        outMaterial.MainTex = new Texture(opacityTexture.Filename, true, Texture.TextureType.Cutout, diffuseTexture.Filename);
                    }
                    outMaterial.MainTexAmount = 1;
                    // Only X and Y of the Vector3 scale and offset are used.
                    outMaterial.MainTex_ScaleAndOffset = new Vector4(diffuseTexture.Scale.X, diffuseTexture.Scale.Y, diffuseTexture.OriginOffset.X, diffuseTexture.OriginOffset.Y);
                }
                else // if the diffuse element in the export is missing trigger the transparency/opacity by itself
                {
                    if (GetObjTextureValid(opacityTexture))
                    {
                        outMaterial.MainTex = new Texture(opacityTexture.Filename, true, Texture.TextureType.Cutout);
                    }
                    outMaterial.MainTexAmount = 0;
                }

                if (GetObjTextureValid(bumpTexture))
                {
                    outMaterial.BumpMap = new Texture(bumpTexture.Filename, true, Texture.TextureType.Bump);
                    // A bump slot without BumpMultiplier gets amount 0.
                    outMaterial.BumpAmount = bumpTexture.BumpMultiplier; // "t.texResolution" filtering intentionally not used due to compatibility reasons
                }


                // Reflection is the specular colour's grayscale clamped to 0–1, times 0.3; a
                // grayscale of 0.5 gives 0.15. The gray fallback applies when SpecularColor is
                // absent.
                outMaterial.ReflectAmount = Clamp01(specular.grayscale) * 0.3f;
                // Any AlphaScale other than exactly 1 selects Fade.
                outMaterial.Mode = BlendModeFromTransparent(alpha != 1.0f);
                outMaterial.Color = diffuse;
                outMaterial.ConceptualColor = diffuse;
                outMaterial.Opacity = alpha;
            }
            catch (Exception e)
            {
                DebugLog("CreateObjShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
        }


        /// <summary>
        /// Reads labelled Diffuse and Emissive channels as given (premul 1, no gamma), Opacity
        /// clamped to 0–1, and Shininess divided by 100 as glossiness. Texture paths come from the
        /// FileName inside the Texture, TransparentColor Texture and Bump Texture objects.
        /// </summary>
        private void CreateFBXShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                // A missing channel label reads as 1.0, since no scaling follows.
                outMaterial.Color                   = GetColorWithLabels(m, "Diffuse", Color.white);
                outMaterial.EmissionColor           = GetColorWithLabels(m, "Emissive", Color.black);
                // Clamping means 1.5 reads as 1 and stays opaque, and a negative value reads as 0.
                outMaterial.Opacity                 = Clamp01(GetFloat(m, "Opacity", 1.0f));
                outMaterial.ReflectAmount           = 0.0f; // default reflection is low for FBX files.
                // Shininess 50 gives glossiness 0.5. When Shininess is absent, the default 1 gives
                // 0.01.
                outMaterial.ReflectGlossiness       = Clamp01(GetFloat(m, "Shininess", 1.0f) / 100.0f);

                string tex_opacity = "";
                // Only FileName inside this object is used; an empty name counts as no opacity
                // texture.
                var prop_tex_opacity = ValidProperty(m, "TransparentColor Texture") ? m["TransparentColor Texture"].AsObject : null;
                if (prop_tex_opacity != null)
                {
                    tex_opacity = GetString(prop_tex_opacity, "FileName", "");
                }

                // Diffuse Texture
                var prop_tex = ValidProperty(m, "Texture") ? m["Texture"].AsObject : null;
                outMaterial.MainTexAmount = 0;
                // With a Texture object present, MainTexAmount becomes 1. If both file names are
                // empty, MainTex is set to null.
                if (prop_tex != null)
                {
                    var fileName = GetString(prop_tex, "FileName", "");
                    Texture maintex = null;
                    if (fileName != "" || tex_opacity != "")
                    {
                        // An opacity texture takes precedence. It becomes the Cutout texture, with
                        // the diffuse file name, possibly "", as the fourth argument.
                        if (tex_opacity == "")
                        {
                            maintex = new Texture(fileName, true);
                        }
                        else
                        {
                            maintex = new Texture(tex_opacity, true, Texture.TextureType.Cutout, fileName);
                        }
                    }
                    outMaterial.MainTex = maintex;
                    outMaterial.MainTexAmount = 1;
                }
                else
                {
                    // With no Texture object, an opacity texture alone becomes a Cutout with an
                    // empty diffuse name, and MainTexAmount stays 0.
                    if (tex_opacity != "")
                    {
                        outMaterial.MainTex = new Texture(tex_opacity, true, Texture.TextureType.Cutout, "");
                    }
                }

                var prop_tex_bump = ValidProperty(m, "Bump Texture") ? m["Bump Texture"].AsObject : null;
                if (prop_tex_bump != null)
                {
                    var fileName = GetString(prop_tex_bump, "FileName", "");
                    if (fileName != "")
                    {
                        // Bump is set only for a non-empty file name; otherwise BumpMap and
                        // BumpAmount are left as they were.
                        outMaterial.BumpMap = new Texture(fileName, true, Texture.TextureType.Bump);
                        outMaterial.BumpAmount = 1;
                    }
                }

                // Any opacity below 1 gives Fade. A fully opaque material is Cutout when it has an
                // opacity texture, otherwise Opaque.
                outMaterial.Mode = outMaterial.Opacity != 1.0f ?
                      outMaterial.MainTex == null ? BlendModePortable.Fade : BlendModePortable.Fade // CutoutWithAlpha is also possible, but unneccessary. fade works just fine
                    : tex_opacity == "" ? BlendModePortable.Opaque : BlendModePortable.Cutout;
                outMaterial.ConceptualColor = outMaterial.Color;
            }
            catch (Exception e)
            {
                DebugLog("CreateObjShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
        }

        /// <summary>
        /// For each Revit schema name, builds a table from the schema's own property keys to the
        /// generic names that CreateRevitShader asks for, then inverts each table into
        /// RevitSchemaMapsRev. Several keys may feed one generic name; for example
        /// round_corner_radius_map and round_corner_radius_BOF both give
        /// generic_roundcorners_radius. GenericSchema has no table, and with a null map MapName
        /// uses the generic names unchanged.
        /// </summary>
        private void CreateSchemaMaps()
        {
            // Both dictionaries are replaced, so another call rebuilds from scratch. Add below
            // would throw on a schema name repeated within one build.
            RevitSchemaMaps = new Dictionary<string, Dictionary<string, string>>();
            RevitSchemaMapsRev = new Dictionary<string, Dictionary<string, string>>();

            // Keys are the property names found in a WaterSchema appearance; values are generic
            // names. CreateRevitShader returns the water preset before reading any mapped value,
            // so this map matters only to schema inference. A key repeated inside an initializer
            // would make Dictionary.Add throw when the map is built.
            var waterMap = new Dictionary<string, string>
            {
                { "water_color_by_object",                          "color_by_object" },
                { "diffuse_color",                                  "generic_diffuse" },
                { "water_diffuse_image_fade",                       "generic_diffuse_image_fade" },
                { "water_reflectivity_at_0deg",                     "generic_reflectivity_at_0deg" },
                { "water_reflectivity_at_90deg",                    "generic_reflectivity_at_90deg" },
                { "water_glossiness",                               "generic_glossiness" },
                { "water_is_metal",                                 "generic_is_metal" },
                { "transparency",                                   "generic_transparency" },
                { "water_transparency_image_fade",                  "generic_transparency_image_fade" },
                { "water_refraction_index",                         "generic_refraction_index" },
                { "water_refraction_translucency_weight",           "generic_refraction_translucency_weight" },
                { "water_cutout_opacity",                           "generic_cutout_opacity" },
                { "water_backface_cull",                            "generic_backface_cull" },
                { "water_self_illum_luminance",                     "generic_self_illum_luminance" },
                { "water_self_illum_color_temperature",             "generic_self_illum_color_temperature" },
                { "bump_map_asset",                                 "generic_bump_map" },
                { "bump_amount",                                    "generic_bump_amount" },
                { "reflection_glossy_samples",                      "generic_reflection_glossy_samples" },
                { "refraction_glossy_samples",                      "generic_refraction_glossy_samples" },
                { "water_refl_depth",                               "generic_refl_depth" },
                { "water_refr_depth",                               "generic_refr_depth" },
                { "common_Tint_toggle",                             "common_Tint_toggle" },
                { "common_Tint_color",                              "common_Tint_color" },
            };

            RevitSchemaMaps.Add("WaterSchema", waterMap);

            // transmittance_map and refr_color both map to generic_diffuse. Only one survives the
            // inversion: the one reached first when enumerating this map.
            var glazingMap = new Dictionary<string, string> {
                { "glazing_color_by_object",                        "color_by_object" },
                { "transmittance_map",                              "generic_diffuse" },
                { "refr_color",                                     "generic_diffuse" },
                { "glazing_diffuse_image_fade",                     "generic_diffuse_image_fade" },
                { "glazing_reflectance",                            "generic_reflectivity_at_0deg" },
                { "glazing_reflectivity_at_90deg",                  "generic_reflectivity_at_90deg" },
                { "glazing_glossiness",                             "generic_glossiness" },
                { "glazing_is_metal",                               "generic_is_metal" },
                { "glazing_transparency",                           "generic_transparency" },
                { "glazing_transparency_image_fade",                "generic_transparency_image_fade" },
                { "glazing_refraction_index",                       "generic_refraction_index" },
                { "glazing_refraction_translucency_weight",         "generic_refraction_translucency_weight" },
                { "glazing_cutout_opacity",                         "generic_cutout_opacity" },
                { "glazing_backface_cull",                          "generic_backface_cull" },
                { "glazing_self_illum_luminance",                   "generic_self_illum_luminance" },
                { "glazing_self_illum_color_temperature",           "generic_self_illum_color_temperature" },
                { "glazing_reflection_glossy_samples",              "generic_reflection_glossy_samples" },
                { "glazing_refraction_glossy_samples",              "generic_refraction_glossy_samples" },
                { "glazing_refl_depth",                             "generic_refl_depth" },
                { "glazing_refr_depth",                             "generic_refr_depth" },
                { "common_Tint_toggle",                             "common_Tint_toggle" },
                { "common_Tint_color",                              "common_Tint_color" },
            };
            RevitSchemaMaps.Add("GlazingSchema", glazingMap);

            var mirrorMap = new Dictionary<string, string> {
                { "mirror_color_by_object",                         "color_by_object" },
                { "mirror_tintcolor",                               "generic_diffuse" },
                { "mirror_diffuse_image_fade",                      "generic_diffuse_image_fade" },
                { "mirror_reflectivity_at_0deg",                    "generic_reflectivity_at_0deg" },
                { "mirror_reflectivity_at_90deg",                   "generic_reflectivity_at_90deg" },
                { "mirror_glossiness",                              "generic_glossiness" },
                { "mirror_is_metal",                                "generic_is_metal" },
                { "mirror_transparency",                            "generic_transparency" },
                { "mirror_transparency_image_fade",                 "generic_transparency_image_fade" },
                { "mirror_refraction_index",                        "generic_refraction_index" },
                { "mirror_refraction_translucency_weight",          "generic_refraction_translucency_weight" },
                { "mirror_cutout_opacity",                          "generic_cutout_opacity" },
                { "mirror_backface_cull",                           "generic_backface_cull" },
                { "mirror_self_illum_luminance",                    "generic_self_illum_luminance" },
                { "mirror_self_illum_color_temperature",            "generic_self_illum_color_temperature" },
                { "mirror_bump_amount",                             "generic_bump_amount" },
                { "mirror_reflection_glossy_samples",               "generic_reflection_glossy_samples" },
                { "mirror_refraction_glossy_samples",               "generic_refraction_glossy_samples" },
                { "round_corner_radius_map",                        "generic_roundcorners_radius" },
                { "round_corner_radius_BOF",                        "generic_roundcorners_radius" },
                { "mirror_roundcorners_allow_different_materials",  "generic_roundcorners_allow_different_materials" },
                { "mirror_refl_depth",                              "generic_refl_depth" },
                { "common_Tint_toggle",                             "common_Tint_toggle" },
                { "common_Tint_color",                              "common_Tint_color" },
            };
            RevitSchemaMaps.Add("MirrorSchema", mirrorMap);

            // ceramic_type and ceramic_application, which drive the ceramic adjustments, are read
            // directly and are not in this map. Only the pattern map and pattern amount feed the
            // bump step.
            var ceramicMap = new Dictionary<string, string> {
                { "ceramic_color_by_object",                            "color_by_object" },
                { "ceramic_color",                                      "generic_diffuse" },
                { "ceramic_diffuse_image_fade",                         "generic_diffuse_image_fade" },
                { "reflectivity_at_0deg",                               "generic_reflectivity_at_0deg" },
                { "reflectivity_at_90deg",                              "generic_reflectivity_at_90deg" },
                { "refl_gloss",                                         "generic_glossiness" },
                { "ceramic_is_metal",                                   "generic_is_metal" },
                { "ceramic_transparency",                               "generic_transparency" },
                { "ceramic_transparency_image_fade",                    "generic_transparency_image_fade" },
                { "ceramic_refraction_index",                           "generic_refraction_index" },
                { "ceramic_refraction_translucency_weight",             "generic_refraction_translucency_weight" },
                { "ceramic_cutout_opacity",                             "generic_cutout_opacity" },
                { "ceramic_backface_cull",                              "generic_backface_cull" },
                { "ceramic_self_illum_luminance",                       "generic_self_illum_luminance" },
                { "ceramic_self_illum_color_temperature",               "generic_self_illum_color_temperature" },
                { "ceramic_pattern_amount",                             "generic_bump_amount" },
                { "ceramic_pattern_map",                                "generic_bump_map" },
                { "reflection_glossy_samples",                          "generic_reflection_glossy_samples" },
                { "ceramic_refraction_glossy_samples",                  "generic_refraction_glossy_samples" },
                { "ceramic_ao_on",                                      "generic_ao_on" },
                { "ceramic_ao_samples",                                 "generic_ao_samples" },
                { "ceramic_ao_distance",                                "generic_ao_distance" },
                { "ceramic_ao_details",                                 "generic_ao_details" },
                { "round_corner_radius_map",                            "generic_roundcorners_radius" },
                { "round_corner_radius_BOF",                            "generic_roundcorners_radius" },
                { "ceramic_roundcorners_allow_different_materials",     "generic_roundcorners_allow_different_materials" },
                { "ceramic_refl_depth",                                 "generic_refl_depth" },
                { "common_Tint_toggle",                                 "common_Tint_toggle" },
                { "common_Tint_color",                                  "common_Tint_color" },
            };
            RevitSchemaMaps.Add("CeramicSchema", ceramicMap);

            var concreteMap = new Dictionary<string, string> {
                { "concrete_color_by_object",                           "color_by_object" },
                { "concrete_color",                                     "generic_diffuse" },
                { "concrete_diffuse_image_fade",                        "generic_diffuse_image_fade" },
                { "brdf_0_degree_refl",                                 "generic_reflectivity_at_0deg" },
                { "brdf_90_degree_refl",                                "generic_reflectivity_at_90deg" },
                { "glossiness_asset",                                   "generic_glossiness" },
                { "concrete_is_metal",                                  "generic_is_metal" },
                { "concrete_transparency",                              "generic_transparency" },
                { "concrete_transparency_image_fade",                   "generic_transparency_image_fade" },
                { "concrete_refraction_index",                          "generic_refraction_index" },
                { "concrete_refraction_translucency_weight",            "generic_refraction_translucency_weight" },
                { "concrete_cutout_opacity",                            "generic_cutout_opacity" },
                { "concrete_backface_cull",                             "generic_backface_cull" },
                { "concrete_self_illum_luminance",                      "generic_self_illum_luminance" },
                { "concrete_self_illum_color_temperature",              "generic_self_illum_color_temperature" },
                { "concrete_bump_amount",                               "generic_bump_amount" },
                { "concrete_bump_map",                                  "generic_bump_map" },
                { "concrete_ao_on",                                     "generic_ao_on" },
                { "concrete_ao_samples",                                "generic_ao_samples" },
                { "concrete_ao_distance",                               "generic_ao_distance" },
                { "concrete_ao_details",                                "generic_ao_details" },
                { "round_corner_radius_map",                            "generic_roundcorners_radius" },
                { "round_corner_radius_BOF",                            "generic_roundcorners_radius" },
                { "concrete_roundcorners_allow_different_materials",    "generic_roundcorners_allow_different_materials" },
                { "concrete_refl_depth",                                "generic_refl_depth" },
                { "reflection_glossy_samples",                          "generic_reflection_glossy_samples" },
                { "common_Tint_toggle",                                 "common_Tint_toggle" },
                { "common_Tint_color",                                  "common_Tint_color" },
            };
            RevitSchemaMaps.Add("ConcreteSchema", concreteMap);

            var decalMap = new Dictionary<string, string> {
                { "decApp_color_by_object",                         "color_by_object" },
                { "decApp_diffuse",                                 "generic_diffuse" },
                { "decApp_diffuse_image_fade",                      "generic_diffuse_image_fade" },
                { "decApp_reflectivity_at_0deg",                    "generic_reflectivity_at_0deg" },
                { "decApp_reflectivity_at_90deg",                   "generic_reflectivity_at_90deg" },
                { "decApp_glossiness",                              "generic_glossiness" },
                { "decApp_is_metal",                                "generic_is_metal" },
                { "decApp_transparency",                            "generic_transparency" },
                { "decApp_transparency_image_fade",                 "generic_transparency_image_fade" },
                { "decApp_refraction_index",                        "generic_refraction_index" },
                { "decApp_refraction_translucency_weight",          "generic_refraction_translucency_weight" },
                { "decApp_cutout_opacity",                          "generic_cutout_opacity" },
                { "decApp_backface_cull",                           "generic_backface_cull" },
                { "decApp_self_illum_luminance",                    "generic_self_illum_luminance" },
                { "decApp_self_illum_color_temperature",            "generic_self_illum_color_temperature" },
                { "decApp_self_illum_filter_map",                   "generic_self_illum_filter_map" }, 
                { "decApp_bump_ammount",                            "generic_bump_amount" },
                { "decApp_bump_map",                                "generic_bump_map" },
                { "decApp_reflection_glossy_samples",               "generic_reflection_glossy_samples" },
                { "decApp_refraction_glossy_samples",               "generic_refraction_glossy_samples" },
                { "common_Tint_toggle",                             "common_Tint_toggle" },
                { "common_Tint_color",                              "common_Tint_color" },
            };
            RevitSchemaMaps.Add("DecalAppearanceSchema", decalMap);

            // HardwoodSchema has no generic_reflectivity_at_0deg entry, so CreateRevitShader reads
            // that generic name as it is. hardwood_finish, used for the brushed adjustment, is
            // read directly and is not mapped here.
            var hardwoodMap = new Dictionary<string, string> {
                { "hardwood_color_by_object",                       "color_by_object" },
                { "hardwood_color",                                 "generic_diffuse" },
                { "hardwood_diffuse_image_fade",                    "generic_diffuse_image_fade" },
                { "glossiness",                                     "generic_glossiness" },
                { "hardwood_is_metal",                              "generic_is_metal" },
                { "hardwood_transparency",                          "generic_transparency" },
                { "hardwood_transparency_image_fade",               "generic_transparency_image_fade" },
                { "hardwood_refraction_index",                      "generic_refraction_index" },
                { "hardwood_refraction_translucency_weight",        "generic_refraction_translucency_weight" },
                { "hardwood_cutout_opacity",                        "generic_cutout_opacity" },
                { "hardwood_backface_cull",                         "generic_backface_cull" },
                { "hardwood_self_illum_luminance",                  "generic_self_illum_luminance" },
                { "hardwood_self_illum_color_temperature",          "generic_self_illum_color_temperature" },
                { "hardwood_imperfections_amount",                  "generic_bump_amount" },
                { "bump_map_asset",                                 "generic_bump_map" },
                { "reflection_glossy_samples",                      "generic_reflection_glossy_samples" },
                { "hardwood_refraction_glossy_samples",             "generic_refraction_glossy_samples" },
                { "hardwood_ao_on",                                 "generic_ao_on" },
                { "hardwood_ao_samples",                            "generic_ao_samples" },
                { "hardwood_ao_distance",                           "generic_ao_distance" },
                { "hardwood_ao_details",                            "generic_ao_details" },
                { "round_corner_radius_map",                        "generic_roundcorners_radius" },
                { "round_corner_radius_BOF",                        "generic_roundcorners_radius" },
                { "hardwood_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials" },
                { "hardwood_refl_depth",                            "generic_refl_depth" },
                { "common_Tint_toggle",                             "common_Tint_toggle" },
                { "common_Tint_color",                              "common_Tint_color" },
            };
            RevitSchemaMaps.Add("HardwoodSchema", hardwoodMap);

            var masonryMap = new Dictionary<string, string> {
                { "masonrycmu_color_by_object",                         "color_by_object" },
                { "masonrycmu_color",                                   "generic_diffuse" },
                { "masonrycmu_diffuse_image_fade",                      "generic_diffuse_image_fade" },
                { "brdf_0_degree_refl",                                 "generic_reflectivity_at_0deg" },
                { "masonrycmu_reflectivity_at_90deg",                   "generic_reflectivity_at_90deg" },
                { "refl_gloss",                                         "generic_glossiness" },
                { "masonrycmu_is_metal",                                "generic_is_metal" },
                { "masonrycmu_transparency",                            "generic_transparency" },
                { "masonrycmu_transparency_image_fade",                 "generic_transparency_image_fade" },
                { "masonrycmu_refraction_index",                        "generic_refraction_index" },
                { "masonrycmu_refraction_translucency_weight",          "generic_refraction_translucency_weight" },
                { "masonrycmu_cutout_opacity",                          "generic_cutout_opacity" },
                { "masonrycmu_backface_cull",                           "generic_backface_cull" },
                { "masonrycmu_self_illum_luminance",                    "generic_self_illum_luminance" },
                { "masonrycmu_self_illum_color_temperature",            "generic_self_illum_color_temperature" },
                { "masonrycmu_pattern_height",                          "generic_bump_amount" },
                { "masonrycmu_pattern_map",                             "generic_bump_map" },
                { "reflection_glossy_samples",                          "generic_reflection_glossy_samples" },
                { "masonrycmu_refraction_glossy_samples",               "generic_refraction_glossy_samples" },
                { "masonrycmu_ao_on",                                   "generic_ao_on" },
                { "masonrycmu_ao_samples",                              "generic_ao_samples" },
                { "masonrycmu_ao_distance",                             "generic_ao_distance" },
                { "masonrycmu_ao_details",                              "generic_ao_details" },
                { "round_corner_radius_map",                            "generic_roundcorners_radius" },
                { "round_corner_radius_BOF",                            "generic_roundcorners_radius" },
                { "masonrycmu_roundcorners_allow_different_materials",  "generic_roundcorners_allow_different_materials" },
                { "masonrycmu_refl_depth",                              "generic_refl_depth" },
                { "common_Tint_toggle",                                 "common_Tint_toggle" },
                { "common_Tint_color",                                  "common_Tint_color" },
            };
            RevitSchemaMaps.Add("MasonryCMUSchema", masonryMap);

            // Two keys each feed generic_diffuse and generic_reflectivity_at_0deg. After inversion
            // only one of each pair is used, and the inference loop tests the surviving diffuse
            // key.
            var metalMap = new Dictionary<string, string> {
                { "metal_color_by_object",                              "color_by_object" },
                { "diffuse_color",                                      "generic_diffuse" },
                { "diffuse_asset",                                      "generic_diffuse" },
                { "metal_diffuse_image_fade",                           "generic_diffuse_image_fade" },
                { "reflectivity_at_0deg",                               "generic_reflectivity_at_0deg" },
                { "reflectivity_at_0deg_asset",                         "generic_reflectivity_at_0deg" },
                { "metal_reflectivity_at_90deg",                        "generic_reflectivity_at_90deg" },
                { "refl_gloss",                                         "generic_glossiness" },
                { "is_metal",                                           "generic_is_metal" },
                { "metal_transparency",                                 "generic_transparency" },
                { "metal_transparency_image_fade",                      "generic_transparency_image_fade" },
                { "metal_refraction_index",                             "generic_refraction_index" },
                { "metal_refraction_translucency_weight",               "generic_refraction_translucency_weight" },
                { "cutout_opacity_asset",                               "generic_cutout_opacity" },
                { "metal_backface_cull",                                "generic_backface_cull" },
                { "metal_self_illum_luminance",                         "generic_self_illum_luminance" },
                { "metal_self_illum_color_temperature",                 "generic_self_illum_color_temperature" },
                { "metal_pattern_height",                               "generic_bump_amount" },
                { "bump_map_asset",                                     "generic_bump_map" },
                { "reflection_glossy_samples",                          "generic_reflection_glossy_samples" },
                { "metal_refraction_glossy_samples",                    "generic_refraction_glossy_samples" },
                { "metal_ao_on",                                        "generic_ao_on" },
                { "metal_ao_samples",                                   "generic_ao_samples" },
                { "metal_ao_distance",                                  "generic_ao_distance" },
                { "metal_ao_details",                                   "generic_ao_details" },
                { "round_corner_radius_map",                            "generic_roundcorners_radius" },
                { "round_corner_radius_BOF",                            "generic_roundcorners_radius" },
                { "metal_roundcorners_allow_different_materials",       "generic_roundcorners_allow_different_materials" },
                { "metal_refl_depth",                                   "generic_refl_depth" },
                { "common_Tint_toggle",                                 "common_Tint_toggle" },
                { "common_Tint_color",                                  "common_Tint_color" },
            };
            RevitSchemaMaps.Add("MetalSchema", metalMap);

            var metallicPaintMap = new Dictionary<string, string> {
                { "metallicpaint_pearl_color_by_object",                "color_by_object" },
                { "metallicpaint_base_color",                           "generic_diffuse" },
                { "diffuse",                                            "generic_diffuse" },
                { "metallicpaint_diffuse_image_fade",                   "generic_diffuse_image_fade" },
                { "reflectivity_at_0deg",                               "generic_reflectivity_at_0deg" },
                { "reflectivity_at_90deg",                              "generic_reflectivity_at_90deg" },
                { "glossiness",                                         "generic_glossiness" },
                { "metallicpaint_is_metal",                             "generic_is_metal" },
                { "metallicpaint_transparency",                         "generic_transparency" },
                { "metallicpaint_transparency_image_fade",              "generic_transparency_image_fade" },
                { "metallicpaint_pearl_ior",                            "generic_refraction_index" },
                { "metallicpaint_cutout_opacity",                       "generic_cutout_opacity" },
                { "metallicpaint_backface_cull",                        "generic_backface_cull" },
                { "metallicpaint_self_illum_luminance",                 "generic_self_illum_luminance" },
                { "metallicpaint_self_illum_color_temperature",         "generic_self_illum_color_temperature" },
                { "bump_amount",                                        "generic_bump_amount" },
                { "bump_map_asset",                                     "generic_bump_map" },
                { "metallicpaint_reflection_glossy_samples",            "generic_reflection_glossy_samples" },
                { "metallicpaint_refraction_glossy_samples",            "generic_refraction_glossy_samples" },
                { "metallicpaint_ao_on",                                "generic_ao_on" },
                { "metallicpaint_ao_samples",                           "generic_ao_samples" },
                { "metallicpaint_ao_distance",                          "generic_ao_distance" },
                { "metallicpaint_ao_details",                           "generic_ao_details" },
                { "round_corner_radius_map",                            "generic_roundcorners_radius" },
                { "round_corner_radius_BOF",                            "generic_roundcorners_radius" },
                { "metallicpaint_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials" },
                { "metallicpaint_refl_depth",                           "generic_refl_depth" },
                { "common_Tint_toggle",                                 "common_Tint_toggle" },
                { "common_Tint_color",                                  "common_Tint_color" },
            };
            RevitSchemaMaps.Add("MetallicPaintSchema", metallicPaintMap);

            var plasticVinylMap = new Dictionary<string, string> {
                { "plasticvinyl_color_by_object",                               "color_by_object" },
                { "plasticvinyl_color",                                         "generic_diffuse" },
                { "plasticvinyl_diffuse_image_fade",                            "generic_diffuse_image_fade" },
                { "brdf_0_degree_refl",                                         "generic_reflectivity_at_0deg" },
                { "plasticvinyl_reflectivity_at_90deg",                         "generic_reflectivity_at_90deg" },
                { "refr_gloss",                                                 "generic_glossiness" },
                { "plasticvinyl_is_metal",                                      "generic_is_metal" },
                { "transparency",                                               "generic_transparency" },
                { "plasticvinyl_transparency_image_fade",                       "generic_transparency_image_fade" },
                { "plasticvinyl_refraction_index",                              "generic_refraction_index" },
                { "refr_translucency",                                          "generic_refraction_translucency_weight" },
                { "plasticvinyl_cutout_opacity",                                "generic_cutout_opacity" },
                { "plasticvinyl_backface_cull",                                 "generic_backface_cull" },
                { "plasticvinyl_self_illum_luminance",                          "generic_self_illum_luminance" },
                { "plasticvinyl_self_illum_color_temperature",                  "generic_self_illum_color_temperature" },
                { "bump_amount",                                                "generic_bump_amount" },
                { "bump_map",                                                   "generic_bump_map" },
                { "reflection_glossy_samples",                                  "generic_reflection_glossy_samples" },
                { "refraction_glossy_samples",                                  "generic_refraction_glossy_samples" },
                { "plasticvinyl_ao_on",                                         "generic_ao_on" },
                { "plasticvinyl_ao_samples",                                    "generic_ao_samples" },
                { "plasticvinyl_ao_distance",                                   "generic_ao_distance" },
                { "plasticvinyl_ao_details",                                    "generic_ao_details" },
                { "round_corner_radius_map",                                    "generic_roundcorners_radius" },
                { "round_corner_radius_BOF",                                    "generic_roundcorners_radius" },
                { "plasticvinyl_roundcorners_allow_different_materials",        "generic_roundcorners_allow_different_materials" },
                { "plasticvinyl_refl_depth",                                    "generic_refl_depth" },
                { "plasticvinyl_refr_depth",                                    "generic_refr_depth" },
                { "common_Tint_toggle",                                         "common_Tint_toggle" },
                { "common_Tint_color",                                          "common_Tint_color" },
            };
            RevitSchemaMaps.Add("PlasticVinylSchema", plasticVinylMap);

            // The prism schemas map their own prefixed tint toggle but have no tint colour entry,
            // so common_Tint_color is read under its generic name.
            var prismLayeredMap = new Dictionary<string, string> {
                { "prism_layered_color_by_object",                              "color_by_object" },
                { "diffuse_map",                                                "generic_diffuse" },
                { "diffuse_color",                                              "generic_diffuse" },
                { "diffuse_image_fade",                                         "generic_diffuse_image_fade" },
                { "reflectivity_normal",                                        "generic_reflectivity_at_0deg" },
                { "prism_layered_reflectivity_at_90deg",                        "generic_reflectivity_at_90deg" },
                { "glossiness",                                                 "generic_glossiness" },
                { "prism_layered_is_metal",                                     "generic_is_metal" },
                { "prism_layered_transparency",                                 "generic_transparency" },
                { "prism_layered_transparency_image_fade",                      "generic_transparency_image_fade" },
                { "prism_layered_refraction_index",                             "generic_refraction_index" },
                { "prism_layered_refraction_translucency_weight",               "generic_refraction_translucency_weight" },
                { "cutout_opacity_map",                                         "generic_cutout_opacity" },
                { "prism_layered_backface_cull",                                "generic_backface_cull" },
                { "prism_layered_self_illum_luminance",                         "generic_self_illum_luminance" },
                { "prism_layered_self_illum_color_temperature",                 "generic_self_illum_color_temperature" },
                { "bump_amount",                                                "generic_bump_amount" },
                { "bump_map_asset",                                             "generic_bump_map" },
                { "prism_layered_common_Tint_toggle",                           "common_Tint_toggle" },
            };
            RevitSchemaMaps.Add("PrismLayeredSchema", prismLayeredMap);

            var prismMetalMap = new Dictionary<string, string> {
                { "prism_metal_color_by_object",                                "color_by_object" },
                { "diffuse_map",                                                "generic_diffuse" },
                { "diffuse_color",                                              "generic_diffuse" },
                { "diffuse_image_fade",                                         "generic_diffuse_image_fade" },
                { "reflectivity_normal",                                        "generic_reflectivity_at_0deg" },
                { "prism_metal_reflectivity_at_90deg",                          "generic_reflectivity_at_90deg" },
                { "glossiness",                                                 "generic_glossiness" },
                { "prism_metal_is_metal",                                       "generic_is_metal" },
                { "prism_metal_transparency",                                   "generic_transparency" },
                { "prism_metal_transparency_image_fade",                        "generic_transparency_image_fade" },
                { "prism_metal_refraction_index",                               "generic_refraction_index" },
                { "prism_metal_refraction_translucency_weight",                 "generic_refraction_translucency_weight" },
                { "cutout_opacity_map",                                         "generic_cutout_opacity" },
                { "prism_metal_backface_cull",                                  "generic_backface_cull" },
                { "prism_metal_self_illum_luminance",                           "generic_self_illum_luminance" },
                { "prism_metal_self_illum_color_temperature",                   "generic_self_illum_color_temperature" },
                { "bump_amount",                                                "generic_bump_amount" },
                { "bump_map_asset",                                             "generic_bump_map" },
                { "prism_metal_common_Tint_toggle",                             "common_Tint_toggle" },
            };
            RevitSchemaMaps.Add("PrismMetalSchema", prismMetalMap);

            var prismOpaqueMap = new Dictionary<string, string> {
                { "prism_opaque_color_by_object",                               "color_by_object" },
                { "opaque_albedo",                                              "generic_diffuse" },
                { "prism_opaque_diffuse_image_fade",                            "generic_diffuse_image_fade" },
                { "opaque_f0",                                                  "generic_reflectivity_at_0deg" },
                { "prism_opaque_reflectivity_at_90deg",                         "generic_reflectivity_at_90deg" },
                { "glossiness",                                                 "generic_glossiness" },
                { "prism_opaque_is_metal",                                      "generic_is_metal" },
                { "prism_opaque_transparency",                                  "generic_transparency" },
                { "prism_opaque_transparency_image_fade",                       "generic_transparency_image_fade" },
                { "prism_opaque_refraction_index",                              "generic_refraction_index" },
                { "prism_opaque_refraction_translucency_weight",                "generic_refraction_translucency_weight" },
                { "cutout_opacity_map",                                         "generic_cutout_opacity" },
                { "prism_opaque_backface_cull",                                 "generic_backface_cull" },
                { "prism_opaque_self_illum_luminance",                          "generic_self_illum_luminance" },
                { "prism_opaque_self_illum_color_temperature",                  "generic_self_illum_color_temperature" },
                { "bump_amount",                                                "generic_bump_amount" },
                { "bump_map_asset",                                             "generic_bump_map" },
                { "prism_opaque_common_Tint_toggle",                            "common_Tint_toggle" },
            };
            RevitSchemaMaps.Add("PrismOpaqueSchema", prismOpaqueMap);

            var prismTransparentMap = new Dictionary<string, string> {
                { "prism_transparent_color_by_object",                          "color_by_object" },
                { "transparent_color",                                          "generic_diffuse" },
                { "prism_transparent_diffuse_image_fade",                       "generic_diffuse_image_fade" },
                { "prism_transparent_reflectivity_at_0deg",                     "generic_reflectivity_at_0deg" },
                { "prism_transparent_reflectivity_at_90deg",                    "generic_reflectivity_at_90deg" },
                { "glossiness",                                                 "generic_glossiness" },
                { "prism_transparent_is_metal",                                 "generic_is_metal" },
                { "transparency",                                               "generic_transparency" },
                { "prism_transparent_transparency_image_fade",                  "generic_transparency_image_fade" },
                { "transparent_ior",                                            "generic_refraction_index" },
                { "prism_transparent_refraction_translucency_weight",            "generic_refraction_translucency_weight" },
                { "cutout_opacity_map",                                         "generic_cutout_opacity" },
                { "prism_transparent_backface_cull",                            "generic_backface_cull" },
                { "prism_transparent_self_illum_luminance",                     "generic_self_illum_luminance" },
                { "prism_transparent_self_illum_color_temperature",             "generic_self_illum_color_temperature" },
                { "bump_amount",                                                "generic_bump_amount" },
                { "bump_map_asset",                                             "generic_bump_map" },
                { "prism_transparent_common_Tint_toggle",                       "common_Tint_toggle" },
            };
            RevitSchemaMaps.Add("PrismTransparentSchema", prismTransparentMap);

            // solidglass_reflectance feeds generic_reflectivity_at_0deg, which for glass also
            // scales opacity in CreateRevitShader. Two keys feed generic_bump_map.
            var solidGlassMap = new Dictionary<string, string> {
                { "solidglass_color_by_object",                         "color_by_object" },
                { "solidglass_transmittance_custom_color",              "generic_diffuse" },
                { "diffuse_color",                                      "generic_diffuse" },
                { "solidglass_diffuse_image_fade",                      "generic_diffuse_image_fade" },
                { "solidglass_reflectance",                             "generic_reflectivity_at_0deg" },
                { "solidglass_glossiness",                              "generic_glossiness" },
                { "solidglass_is_metal",                                "generic_is_metal" },
                { "solidglass_transparency",                            "generic_transparency" },
                { "solidglass_transparency_image_fade",                 "generic_transparency_image_fade" },
                { "solidglass_refr_ior",                                "generic_refraction_index" },
                { "solidglass_refraction_translucency_weight",          "generic_refraction_translucency_weight" },
                { "solidglass_cutout_opacity",                          "generic_cutout_opacity" },
                { "solidglass_backface_cull",                           "generic_backface_cull" },
                { "solidglass_self_illum_luminance",                    "generic_self_illum_luminance" },
                { "solidglass_self_illum_color_temperature",            "generic_self_illum_color_temperature" },
                { "solidglass_bump_amount",                             "generic_bump_amount" },
                { "solidglass_bump_map",                                "generic_bump_map" },
                { "bump_map_asset",                                     "generic_bump_map" },
                { "reflection_glossy_samples",                          "generic_reflection_glossy_samples" },
                { "refraction_glossy_samples",                          "generic_refraction_glossy_samples" },
                { "round_corner_radius_map",                            "generic_roundcorners_radius" },
                { "round_corner_radius_BOF",                            "generic_roundcorners_radius" },
                { "solidglass_roundcorners_allow_different_materials",  "generic_roundcorners_allow_different_materials" },
                { "solidglass_refl_depth",                              "generic_refl_depth" },
                { "solidglass_refr_depth",                              "generic_refr_depth" },
                { "common_Tint_toggle",                                 "common_Tint_toggle" },
                { "common_Tint_color",                                  "common_Tint_color" },
            };
            RevitSchemaMaps.Add("SolidGlassSchema", solidGlassMap);

            var stoneMap = new Dictionary<string, string> {
                { "stone_color_by_object",                              "color_by_object" },
                { "stone_color",                                        "generic_diffuse" },
                { "stone_diffuse_image_fade",                           "generic_diffuse_image_fade" },
                { "brdf_0_degree_refl",                                 "generic_reflectivity_at_0deg" },
                { "stone_reflectivity_at_90deg",                        "generic_reflectivity_at_90deg" },
                { "refl_gloss",                                         "generic_glossiness" },
                { "stone_is_metal",                                     "generic_is_metal" },
                { "stone_transparency",                                 "generic_transparency" },
                { "stone_transparency_image_fade",                      "generic_transparency_image_fade" },
                { "stone_refraction_index",                             "generic_refraction_index" },
                { "stone_refraction_translucency_weight",               "generic_refraction_translucency_weight" },
                { "stone_cutout_opacity",                               "generic_cutout_opacity" },
                { "stone_backface_cull",                                "generic_backface_cull" },
                { "stone_self_illum_luminance",                         "generic_self_illum_luminance" },
                { "stone_self_illum_color_temperature",                 "generic_self_illum_color_temperature" },
                { "bump_amount",                                        "generic_bump_amount" },
                { "bump_map",                                           "generic_bump_map" },
                { "reflection_glossy_samples",                          "generic_reflection_glossy_samples" },
                { "stone_refraction_glossy_samples",                    "generic_refraction_glossy_samples" },
                { "stone_ao_on",                                        "generic_ao_on" },
                { "stone_ao_samples",                                   "generic_ao_samples" },
                { "stone_ao_distance",                                  "generic_ao_distance" },
                { "stone_ao_details",                                   "generic_ao_details" },
                { "round_corner_radius_map",                            "generic_roundcorners_radius" },
                { "round_corner_radius_BOF",                            "generic_roundcorners_radius" },
                { "stone_roundcorners_allow_different_materials",       "generic_roundcorners_allow_different_materials" },
                { "stone_refl_depth",                                   "generic_refl_depth" },
                { "common_Tint_toggle",                                 "common_Tint_toggle" },
                { "common_Tint_color",                                  "common_Tint_color" },
            };
            RevitSchemaMaps.Add("StoneSchema", stoneMap);

            var wallPaintMap = new Dictionary<string, string> {
                { "wallpaint_color_by_object",                         "color_by_object" },
                { "wallpaint_color",                                   "generic_diffuse" },
                { "wallpaint_diffuse_image_fade",                      "generic_diffuse_image_fade" },
                { "Refl_0_deg",                                        "generic_reflectivity_at_0deg" },
                { "Refl_90_deg",                                       "generic_reflectivity_at_90deg" },
                { "refl_gloss",                                        "generic_glossiness" },
                { "wallpaint_is_metal",                                "generic_is_metal" },
                { "wallpaint_transparency",                            "generic_transparency" },
                { "wallpaint_transparency_image_fade",                 "generic_transparency_image_fade" },
                { "wallpaint_refraction_index",                        "generic_refraction_index" },
                { "wallpaint_refraction_translucency_weight",          "generic_refraction_translucency_weight" },
                { "wallpaint_cutout_opacity",                          "generic_cutout_opacity" },
                { "wallpaint_backface_cull",                           "generic_backface_cull" },
                { "wallpaint_self_illum_luminance",                    "generic_self_illum_luminance" },
                { "wallpaint_self_illum_color_temperature",            "generic_self_illum_color_temperature" },
                { "bump_amount",                                       "generic_bump_amount" },
                { "bump_map_asset",                                    "generic_bump_map" },
                { "wallpaint_reflection_glossy_samples",               "generic_reflection_glossy_samples" },
                { "wallpaint_refraction_glossy_samples",               "generic_refraction_glossy_samples" },
                { "wallpaint_ao_on",                                   "generic_ao_on" },
                { "wallpaint_ao_samples",                              "generic_ao_samples" },
                { "wallpaint_ao_distance",                             "generic_ao_distance" },
                { "wallpaint_ao_details",                              "generic_ao_details" },
                { "round_corner_radius_map",                           "generic_roundcorners_radius" },
                { "round_corner_radius_BOF",                           "generic_roundcorners_radius" },
                { "wallpaint_roundcorners_allow_different_materials",  "generic_roundcorners_allow_different_materials" },
                { "wallpaint_refl_depth",                              "generic_refl_depth" },
                { "common_Tint_toggle",                                "common_Tint_toggle" },
                { "common_Tint_color",                                 "common_Tint_color" },
            };
            RevitSchemaMaps.Add("WallPaintSchema", wallPaintMap);

            // For each schema, the first pair seen for a generic name wins and later pairs with
            // the same generic name are skipped, so Add never meets a duplicate key.
            foreach (var schema in RevitSchemaMaps)
            {
                var lookup = new Dictionary<string, string>();
                foreach (var pair in schema.Value)
                {
                    if (!lookup.ContainsKey(pair.Value))
                    {
                        lookup.Add(pair.Value, pair.Key);
                    }
                }
                RevitSchemaMapsRev[schema.Key] = lookup;
            }
        }


        // PUBLIC INTERFACE

        private static MaterialConverter Instance = null;
        /// <summary>
        /// Builds a container from a JSON object with Name, Data and Source { Version, Type }, then
        /// converts it. The Guid comes from Sha1Short.GetMaterialHashedGuid over
        /// materialId.ToString(), with projectId as an extra input when supplied; the default
        /// materialId -1 hashes the text "-1". Any exception from building or converting is
        /// rethrown to the caller.
        /// </summary>
        public static Material GetMaterialFromMaterialJson(JsonObject json, int materialId = -1, bool assignRawJson = false, Guid? projectId = null)
        {
            // One converter is created lazily and shared by both public entry points, so its
            // schema maps are built once and reused.
            if (Instance == null)
            {
                Instance = new MaterialConverter();
            }
            Guid id = projectId.HasValue ? Sha1Short.GetMaterialHashedGuid(projectId.Value, materialId.ToString()) : Sha1Short.GetMaterialHashedGuid(materialId.ToString());
            var material = new Material() { Id = id };
            try
            {
                MaterialDataContainer matContainer = new MaterialDataContainer
                {
                    Name = json["Name"].AsStringValue,
                    Data = json["Data"].AsObject,
                    Version = json["Source"]["Version"].AsStringValue,
                    Type = Format.Source.GetSourceType(json["Source"]["Type"].AsStringValue)
                };
                // The transparency result is discarded; the out variable only satisfies the
                // signature.
                Instance.ConvertMaterialContainerToMaterial(matContainer, materialId, material, out var isTransparent);

                material.Id = id;
                // When requested, the whole input object is re-serialised compactly with
                // Newtonsoft.Json and kept as RawJson.
                if (assignRawJson)
                {
                    material.RawJson = Newtonsoft.Json.JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.None);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return material;
        }

        /// <summary>
        /// Same as GetMaterialFromMaterialJson, but for a container that is already built. rawJson,
        /// when non-null, is stored verbatim instead of being serialised. A null container yields
        /// the almost-black fallback rather than an error.
        /// </summary>
        public static Material ConvertMaterialContainerToMaterial(MaterialDataContainer matContainer, int materialId, string rawJson = null, Guid? projectId = null)
        {
            if (Instance == null)
            {
                Instance = new MaterialConverter();
            }
            Guid id = projectId.HasValue ? Sha1Short.GetMaterialHashedGuid(projectId.Value, materialId.ToString()) : Sha1Short.GetMaterialHashedGuid(materialId.ToString());
            var material = new Material() { Id = id };
            try
            {
                Instance.ConvertMaterialContainerToMaterial(matContainer, materialId, material, out var isTransparent);

                material.Id = id;
                if (rawJson != null)
                {
                    material.RawJson = rawJson;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return material;
        }

        /// <summary>
        /// Deserialises text into the JsonObject type through Newtonsoft.Json, so the result can be
        /// passed to GetMaterialFromMaterialJson.
        /// </summary>
        public static JsonObject DeserializeJson(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<JsonObject>(json);
        }
    }
}
