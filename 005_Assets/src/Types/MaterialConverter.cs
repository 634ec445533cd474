/*
 * Turns one JSON material record into a portable Material. GetMaterialFromMaterialJson reads Name,
 * Data and Source.Type into a MaterialDataContainer. Standard records are deserialized directly.
 * Every other type goes to a shared, lazily created instance: its
 * ConvertMaterialContainerToMaterial picks a builder per source application and then composes the
 * final name. The builders read keys through getters that return a fallback and log rather than
 * throw. The Revit builder translates generic parameter names through per-schema key maps built on
 * first use, follows ConnectedValues chains to texture maps, and encodes tiling as tags appended
 * to image names.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using LightJson;
using System.Linq;
using Material = WelmeTor.FileStream.Material;

namespace WelmeTor.FileStream.MaterialConverter
{
    /// <summary>
    /// Mixes a static entry point and static log hooks with per-instance state. That state is the
    /// id being converted and the two schema dictionaries, which the Revit path fills once and
    /// reuses for every later material.
    /// </summary>
    public class MaterialConverter
    {
        /// <summary>
        /// Created by the first GetMaterialFromMaterialJson call and kept for the life of the
        /// process. Every conversion through the static entry shares its schema maps and its
        /// currentlyConvertingId.
        /// </summary>
        private static MaterialConverter Instance = null;
        /// <summary>
        /// Each tag that RevitParseTextureMapRec adds to an image name starts with this string, for
        /// example "-F__tran 2 2 0.25 0" or "-F__tile ...". A non-tiled image nested inside a tile
        /// also gets it as a prefix. Changing the value changes every tiled texture name built
        /// here.
        /// </summary>
        public static string TextureFilenameSeparator = "-F__";//optional filename tags are seperated with this
        /// <summary>
        /// Receives all DebugLog output: getter failures, schema inference results and missing
        /// bitmap keys. When null, those messages are dropped.
        /// </summary>
        public static Action<string> DebugLogCallback = null;
        /// <summary>
        /// Only the missing-material branch of ConvertMaterialContainerToMaterial reports through
        /// this hook. Null drops the message.
        /// </summary>
        public static Action<string> DebugLogWarningCallback = null;

        /// <summary>
        /// Requires Name, Data and Source.Type in the record. materialId defaults to -1 and is used
        /// only for naming and log text. Standard records return json["StandardData"].AsMaterial()
        /// as is, skipping the builders and the id-prefixed naming that other types receive.
        /// </summary>
        public static Material GetMaterialFromMaterialJson(JsonObject json, int materialId = -1)
        {
            if (Instance == null)
                Instance = new MaterialConverter();

            // The container carries the raw Data object so that the source-specific builder can
            // read its own key layout.
            MaterialDataContainer material_data = new MaterialDataContainer();
            material_data.Name = json["Name"];
            material_data.Data = json["Data"].AsJsonObject;
            material_data.Type = Material.GetSourceType(json["Source"]["Type"].AsString);

            // Standard materials are already in the portable layout, so only their source tag is
            // set before returning.
            if (material_data.Type == Material.SourceType.Standard)
            {
                Material mm = json["StandardData"].AsMaterial();
                mm.MaterialSource = Material.SourceType.Standard;
                return mm;
            }
            // Starts as opaque. A builder may re-Init it with another blend mode or set Mode
            // directly, depending on the source type.
            Material outMaterial = new Material(BlendModePortable.Opaque);
            bool isTransparent = false;
            // The transparency flag is discarded here. Callers of this static entry see
            // transparency only through the material's Mode and Opacity.
            Instance.ConvertMaterialContainerToMaterial(materialId, material_data, outMaterial, out isTransparent);

            return outMaterial;
        }
        /// <summary>
        /// Holds the id of the conversion in progress so that the missing-bitmap message in the
        /// Revit texture parser can name the material without threading the id through every call.
        /// </summary>
        private int currentlyConvertingId = -1;

        /// <summary>
        /// Fills outMaterial in place, and isTransparent reports the builder's decision. A null
        /// container produces a near-black fallback instead of an exception. In every other case
        /// the name is rebuilt afterwards from the id, the container name and whatever name the
        /// builder left.
        /// </summary>
        public void ConvertMaterialContainerToMaterial(int id, MaterialDataContainer m, Material outMaterial, out bool isTransparent)
        {
            // Set before any builder runs, because texture parsing deep inside the Revit path
            // reads it for log messages.
            currentlyConvertingId = id;
            isTransparent = false;
            // A null container yields a very dark grey opaque Generic material named, for example,
            // "null (fallback) 7" for id 7, plus a warning.
            if (m == null)
            {
                outMaterial.Init(BlendModePortable.Opaque);

                outMaterial.Color = new Color(0.05f, 0.05f, 0.05f, 1f);
                outMaterial.ConceptualColor = outMaterial.Color;
                outMaterial.MaterialSource = Material.SourceType.Generic;
                outMaterial.Name = "null (fallback) " + id;
                DebugLogWarning("WARNING: Material " + id + " not found in ConvertMaterialToMaterial()");
            }
            else
            {
                switch (m.Type)
                {
                    // After the Revit builder runs, any texture name or file name containing '|'
                    // is cut at the first '|', so "brick.png|x" becomes "brick.png". Only
                    // TextureName is tested, but both strings are split.
                    case Material.SourceType.Revit:
                        CreateRevitShader(outMaterial, m.Data, id, out isTransparent);
                        // BumpMap and MainTex are handled separately because either may be absent.
                        // In the Revit path MainTex may hold the opacity texture rather than the
                        // diffuse one.
                        if (outMaterial.BumpMap != null && !string.IsNullOrEmpty(outMaterial.BumpMap.TextureName) && outMaterial.BumpMap.TextureName.Contains('|'))
                        {
                            outMaterial.BumpMap.TextureName = outMaterial.BumpMap.TextureName.Split('|')[0];
                            outMaterial.BumpMap.TextureFileName = outMaterial.BumpMap.TextureFileName.Split('|')[0];
                        }
                        if (outMaterial.MainTex != null && !string.IsNullOrEmpty(outMaterial.MainTex.TextureName) && outMaterial.MainTex.TextureName.Contains('|'))
                        {
                            outMaterial.MainTex.TextureName = outMaterial.MainTex.TextureName.Split('|')[0];
                            outMaterial.MainTex.TextureFileName = outMaterial.MainTex.TextureFileName.Split('|')[0];
                        }
                        break;
                    case Material.SourceType.Navisworks:
                        CreateNavisWorksShader(outMaterial, m.Data, id, out isTransparent);
                        break;
                    case Material.SourceType.FBX:
                        CreateFBXShader(outMaterial, m.Data, id, out isTransparent);
                        break;
                    case Material.SourceType.Obj:
                        CreateObjShader(outMaterial, m.Data, id, out isTransparent);
                        break;
                    case Material.SourceType.SketchUp:
                        // SketchUp is the only builder called without the id.
                        CreateSketchUpShader(outMaterial, m.Data, out isTransparent);
                        break;
                    case Material.SourceType.ArchiCAD:
                        CreateArchiCADShader(outMaterial, m.Data, id, out isTransparent);
                        break;
                    case Material.SourceType.Rhino:
                        CreateRhinoShader(outMaterial, m.Data, id, out isTransparent);
                        break;
                    // Generic and every source type not listed above land here, where the loose
                    // "mat.*", "clr.*" and "tex.*" key layout is expected.
                    default:
                        CreateGenericShader(outMaterial, m.Data, out isTransparent);
                        break;
                }
                // For id 12, container name "Brick" and builder name "(MasonryCMUSchema)", the
                // result is "12 Brick (MasonryCMUSchema)". A name left as the literal "<Unnamed>"
                // is dropped. An empty name, as set by the SketchUp and ArchiCAD builders, adds
                // only a trailing space. An exception message stored by a builder's catch block
                // ends up appended here.
                outMaterial.Name = id + " " + m.Name + (string.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
            }
        }

        /// <summary>
        /// Float wrapper over Math.Pow so that colour math stays in float.
        /// </summary>
        private static float Pow(float f, float f2)
        {
            return (float)Math.Pow(f, f2);
        }
        private static float Sqrt(float f)
        {
            return (float)Math.Sqrt(f);
        }
        /// <summary>
        /// Returns mi when f is below mi, ma when above ma, and f otherwise. NaN passes through
        /// unchanged, because both comparisons are false.
        /// </summary>
        private static float Clamp(float f, float mi, float ma)
        {
            return f < mi ? mi : (f > ma ? ma : f);
        }
        private static float Clamp01(float f)
        {
            return Clamp(f, 0f, 1f);
        }
        /// <summary>
        /// Every getter's catch block and the schema inference report through here.
        /// </summary>
        private static void DebugLog(string v)
        {
            if (DebugLogCallback != null)
                DebugLogCallback(v);
        }
        private static void DebugLogWarning(string v)
        {
            if (DebugLogWarningCallback != null)
                DebugLogWarningCallback(v);
        }
        #region helpers
        /// <summary>
        /// Only ever picks Fade or Opaque. Cutout modes are chosen explicitly by the callers that
        /// need them.
        /// </summary>
        public static BlendModePortable BlendModeFromTransparent(bool transparent)
        {
            if (transparent) return BlendModePortable.Fade;
            else return BlendModePortable.Opaque;
        }
        /// <summary>
        /// Linear ramp clamped to 0..1. With the 60..100 range used by the ArchiCAD and Navisworks
        /// builders, a shininess of 80 gives 0.5 and anything at or below 60 gives 0.
        /// </summary>
        public static float Linstep(float a, float b, float x)
        {
            if (x < a)
                return 0f;
            if (x > b)
                return 1f;
            return (x - a) / (b - a);
        }
        /// <summary>
        /// One parsed Revit bitmap. Scale and offset are read in real-world size units. After
        /// invertScale on the root result they become UV repeats and UV offsets. imageName may
        /// carry separator-prefixed tags describing tiling.
        /// </summary>
        class TextureMapData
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
        /// <summary>
        /// Translates a generic Revit key such as "generic_diffuse" into the schema-specific key
        /// from the reverse map. Unknown names and a null map return the name unchanged, which is
        /// how GenericSchema aspects are read with their own generic_ keys.
        /// </summary>
        string MapName(Dictionary<string, string> map, string name)
        {
            if (map != null)
            {
                if (map.ContainsKey(name))
                    return map[name];
            }
            return name;
        }
        /// <summary>
        /// Converts 8-bit sRGB components to linear with a 2.2 power. For example, 220 gives
        /// (220/255)^2.2 ≈ 0.72. Alpha is always 1.
        /// </summary>
        Color sRGBToLinear(int r, int g, int b)
        {
            return new Color(Pow(r / 255f, 2.2f), Pow(g / 255f, 2.2f), Pow(b / 255f, 2.2f), 1f);
        }
        /// <summary>
        /// Null-safe presence test used before nearly every JSON read.
        /// </summary>
        static bool ValidProperty(JsonObject m, string name)
        {
            return m != null && m.ContainsKey(name);
        }
        /// <summary>
        /// Revit parameters are wrapped as {name: {"Value": x}}. The fallback is returned when the
        /// key is absent, when it is not an object, or when it has no Value. Exceptions are logged,
        /// not thrown.
        /// </summary>
        static string GetRevitString(JsonObject m, string name, string fallback)
        {
            string r = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    if (m[name].IsJsonObject)
                        if (ValidProperty(m[name].AsJsonObject, "Value"))
                            r = m[name]["Value"].AsString;
                }
            }
            catch (System.Exception e)
            {
                DebugLog("Warning: GetRevitString() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return r;
        }
        /// <summary>
        /// Same wrapper layout as GetRevitString, read as a float. Many callers pass -1 as a "not
        /// present" sentinel.
        /// </summary>
        static float GetRevitFloat(JsonObject m, string name, float fallback)
        {
            float r = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    if (m[name].IsJsonObject)
                        if (ValidProperty(m[name].AsJsonObject, "Value"))
                            r = m[name]["Value"].AsFloat;
                }
            }
            catch (System.Exception e)
            {
                DebugLog("Warning: GetRevitFloat() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return r;
        }
        /// <summary>
        /// Reads a bare value with no Value wrapper, which is the layout used by the non-Revit
        /// builders.
        /// </summary>
        static float GetFloat(JsonObject m, string name, float fallback)
        {
            float r = fallback;
            try
            {
                if (ValidProperty(m, name))
                    r = m[name].AsFloat;
            }
            catch (System.Exception e)
            {
                DebugLog("Warning: GetFloat() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return r;
        }
        static bool GetBool(JsonObject m, string name, bool fallback)
        {
            bool r = fallback;
            try
            {
                if (ValidProperty(m, name))
                    r = m[name].AsBoolean;
            }
            catch (System.Exception e)
            {
                DebugLog("Warning: GetBool() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return r;
        }
        static string GetString(JsonObject m, string name, string fallback)
        {
            string r = fallback;
            try
            {
                if (ValidProperty(m, name))
                    r = m[name].AsString;
            }
            catch (System.Exception e)
            {
                DebugLog("Warning: GetString() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return r;
        }
        /// <summary>
        /// Reads an object with red, green, blue and alpha keys. Each channel is scaled by premul
        /// and no gamma is applied. A missing channel reads as 1 before scaling. With premul 1/255,
        /// {red:255, alpha:255} therefore gives r=1 and a=1, but g and b come out as 1/255.
        /// </summary>
        static Color GetColorWithLabels(JsonObject m, string name, Color fallback, float premul = 1f)
        {
            Color c = fallback;
            try
            {
                var input = ValidProperty(m, name) ? m[name].AsJsonObject : null;
                if (input != null)
                {
                    // The premul factor scales alpha as well, so 0–255 inputs need alpha in the
                    // same range.
                    c.r = GetFloat(input, "red", 1f) * premul;
                    c.g = GetFloat(input, "green", 1f) * premul;
                    c.b = GetFloat(input, "blue", 1f) * premul;
                    c.a = GetFloat(input, "alpha", 1f) * premul;
                }
            }
            catch (System.Exception e)
            {
                DebugLog("Warning: GetColorWithLabels() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return c;
        }

        /// <summary>
        /// Accepts a JSON array only. Any other value returns the fallback. RGB are multiplied by
        /// premul and then raised to 1/gamma, while alpha is only multiplied. With the default
        /// gamma, [0.5,0.5,0.5] becomes about 0.73 per channel. With premul 1/255 and gamma 1,
        /// [255,128,0] becomes (1, 0.502, 0).
        /// </summary>
        static Color GetColor(JsonObject m, string name, Color fallback, float premul = 1f, float gamma = 2.2f)
        {
            Color r = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    if (m[name].IsJsonArray)
                    {
                        var v = m[name].AsJsonArray;
                        // A three-element array gets alpha 1. Any other length is read as a
                        // four-vector, whose fourth value becomes alpha.
                        if (v.Count == 3)
                        {
                            var vv = v.AsVector3;
                            r = new Color(Pow(vv.x * premul, 1.0f / gamma), Pow(vv.y * premul, 1.0f / gamma), Pow(vv.z * premul, 1.0f / gamma), 1f);
                        }
                        else
                        {
                            var vv = v.AsVector4;
                            r = new Color(Pow(vv.x * premul, 1.0f / gamma), Pow(vv.y * premul, 1.0f / gamma), Pow(vv.z * premul, 1.0f / gamma), vv.w * premul);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                DebugLog("Warning: GetColor() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return r;
        }
        /// <summary>
        /// Only an array of exactly three numbers replaces the fallback. Other lengths leave it
        /// untouched.
        /// </summary>
        static Vector3 GetVector3(JsonObject m, string name, Vector3 fallback)
        {
            Vector3 r = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    if (m[name].IsJsonArray)
                    {
                        var v = m[name].AsJsonArray;
                        if (v.Count == 3)
                        {
                            var vv = v.AsVector3;
                            r = new Vector3(vv.x, vv.y, vv.z);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                DebugLog("Warning: Getvec() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return r;
        }


        /// <summary>
        /// White-fallback overload, so that a missing tint or metal colour leaves a multiplied
        /// colour unchanged.
        /// </summary>
        static Color GetRevitColor(JsonObject m, string name)
        {
            return GetRevitColor(m, name, Color.white);
        }

        /// <summary>
        /// Reads {name: {"Value": [r,g,b(,a)]}} and raises RGB to 1/2.2 without scaling. For
        /// example, a Value of [0.5,0.5,0.5] gives about 0.73. Alpha is copied unchanged, or set to
        /// 1 for three elements.
        /// </summary>
        static Color GetRevitColor(JsonObject m, string name, Color fallback)
        {
            var r = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    if (ValidProperty(m[name].AsJsonObject, "Value"))
                    {
                        if (m[name]["Value"].IsJsonArray)
                        {
                            if (m[name]["Value"].AsJsonArray.Count == 3)
                            {
                                var vv = m[name]["Value"].AsJsonArray.AsVector3;
                                r = new Color(Pow(vv.x, 1f / 2.2f), Pow(vv.y, 1f / 2.2f), Pow(vv.z, 1f / 2.2f), 1f);
                            }
                            else
                            {
                                var vv = m[name]["Value"].AsJsonArray.AsVector4;
                                r = new Color(Pow(vv.x, 1f / 2.2f), Pow(vv.y, 1f / 2.2f), Pow(vv.z, 1f / 2.2f), vv.w);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                DebugLog("Warning: GetRevitColor() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return r;
        }
        /// <summary>
        /// Curve through (0,0), (0.5, curve) and (1,1). For example, x = 0.5 gives
        /// (0.5·curve)/(0.5) = curve.
        /// </summary>
        static float Rsmul(float x, float curve)
        {
            return (curve * x) / (2 * curve * x - curve - x + 1);
        }
        #endregion
        /// <summary>
        /// Fixed light-blue, highly reflective look with a named bump texture and the
        /// animated-water flag. It sets no blend mode, so the material keeps whatever mode it
        /// already had. The caller reports it as transparent.
        /// </summary>
        void CreateWaterShader(Material outMaterial)
        {
            outMaterial.Color = new Color(0.5f, 0.8f, 1f, 1f);
            outMaterial.ConceptualColor = outMaterial.Color;
            outMaterial.Opacity = 0.7f;
            outMaterial.ReflectAmount = 0.88f;
            outMaterial.ReflectGlossiness = 0.92f;
            outMaterial.Tint = new Color(0.93f, 1, 1, 1f);
            outMaterial.BumpMap = new Texture("waves-bump-fallback", false, Texture.TextureType.Bump);
            outMaterial.BumpAmount = 1f;
            outMaterial.MainTexAmount = 0f;
            outMaterial.IsAnimatedWater = true;
        }
        /*****************
         *Setup root json access pattens and helpers
         *****************/
        JsonObject RevitAccessPath(JsonObject m, List<string> li)
        {
            // Walks a key path from m. The segment "*" steps into the single child of an object
            // that has exactly one entry, whatever its key. Any missing key returns null. The
            // typical path is {name, "ConnectedValues", "*", "Value"}.
            JsonObject c = m;
            foreach (string index in li)
            {
                // When the object has more or fewer than one entry, "*" is treated as a literal
                // key, which normally ends the walk with null.
                if (index == "*" && c.Count == 1)
                    c = c.ElementAt(0).AsJsonObject;
                else if (c.ContainsKey(index))
                    c = c[index].AsJsonObject;
                else
                    return null;
            }
            return c;
        }
        /// <summary>
        /// Entry for a top-level map. Passing a null root marks the call as root, so the result's
        /// scale is inverted to UV repeats. The tiled flag is not needed by callers.
        /// </summary>
        TextureMapData RevitParseTextureMap(JsonObject obj, string name, int debugId = -1)
        {
            bool throwAway;
            return RevitParseTextureMapRec(obj, name, debugId, null, out throwAway);
        }
        /// <summary>
        /// Either reads a plain unified bitmap or, when the object has tile_BrickColor, recurses
        /// into the brick-colour texture and wraps its name in tags. wasTile tells the caller
        /// whether obj itself was a tile, so an outer tile knows whether the inner name is already
        /// tagged.
        /// </summary>
        TextureMapData RevitParseTextureMapRec(JsonObject obj, string name, int debugId, TextureMapData tileRootInfo, out bool wasTile)
        {
            TextureMapData r = null;
            // Only the outermost call passes a null tileRootInfo. Nested calls keep real-world
            // sizes so that they can be divided by the root's sizes.
            bool isRoot = tileRootInfo == null;
            bool isTile = ValidProperty(obj, "tile_BrickColor");
            wasTile = isTile;
            if (!isTile)
            {
                string imageName = "";
                try
                {
                    // A missing bitmap key throws inside this block and is only logged, leaving
                    // imageName empty.
                    imageName = obj["unifiedbitmap_Bitmap"]["Value"].AsString;
                }
                catch
                {
                    DebugLog("Missing unifiedbitmap_Bitmap key for " + name + " " + currentlyConvertingId);
                }
                // A missing or empty bitmap name means this object is not a usable texture, and
                // the caller may try another path.
                if (imageName == "")
                    return null;
                r = new TextureMapData();
                ReadRevitTextureSizeAndOffset(obj, r, name);
                // This read sits outside the try block.
                r.colorGain = obj["unifiedbitmap_RGBAmount"]["Value"].AsFloat;
                r.imageName = imageName;
            }
            else
            {
                //tiling in revit - we're returning a more complex imagefilename character string
                TextureMapData texInside = null;
                bool insideTiled = false;
                // The tile's brick colour may be bound to another texture, found one
                // ConnectedValues level down.
                var path = RevitAccessPath(obj, new List<string>() { "tile_BrickColor", "ConnectedValues", "*", "Value" });
                r = new TextureMapData();
                ReadRevitTextureSizeAndOffset(obj, r, name);
                // The outermost tile's own sizes become the reference for all nested levels.
                if (isRoot)
                    tileRootInfo = r;
                if (path != null)
                    texInside = RevitParseTextureMapRec(path, name, debugId, tileRootInfo, out insideTiled);

                // A tile with no readable inner bitmap gets the placeholder name
                // "NO_TEXTURE_SOURCE". Its scale is copied from the root and its offsets stay 0,
                // so the tran ratios below are (1,1,0,0) and no tran tag is added.
                if (texInside == null)
                {
                    insideTiled = false;
                    texInside = new TextureMapData();
                    texInside.scaleU = tileRootInfo.scaleU;
                    texInside.scaleV = tileRootInfo.scaleV;
                    texInside.colorGain = 1f;
                    texInside.imageName = "NO_TEXTURE_SOURCE";
                }
                // An inner tile already carries its own tags from the deeper call, so only a plain
                // inner bitmap is prefixed and given a tran tag here.
                if (!insideTiled)
                {
                    texInside.imageName = TextureFilenameSeparator + texInside.imageName;
                    // Expresses the inner bitmap relative to the root tile. With root size 24,
                    // inner size 12 and inner offset 6, this gives x = 24/12 = 2 and z = 6/24 =
                    // 0.25.
                    Vector4 uvMat = new Vector4(
                        tileRootInfo.scaleU / texInside.scaleU,
                        tileRootInfo.scaleV / texInside.scaleV,
                    texInside.offsetU / tileRootInfo.scaleU,
                        texInside.offsetV / tileRootInfo.scaleV
                    );
                    // An identity transform adds no tag, so plain names stay unchanged.
                    if (uvMat.x != 1f || uvMat.y != 1f || uvMat.z != 0f || uvMat.w != 0f)
                        texInside.imageName += TextureFilenameSeparator + "tran " + uvMat.x + " " + uvMat.y + " " + uvMat.z + " " + uvMat.w;
                }
                // The tile result takes the inner name, with all tags, as its own image name.
                r.imageName = texInside.imageName;
                if (String.IsNullOrEmpty(r.fileName) && !String.IsNullOrEmpty(texInside.fileName))
                    r.fileName = texInside.fileName;
                r.colorGain = texInside.colorGain;
                // Gap values are scaled by 0.5 and by 1/12, then divided by the root's real-world
                // size. For example, a gap of 0.25 with root size 24 gives 0.25·0.5/12/24 ≈
                // 0.00043.
                float tilePerMeterToPerInch = 1f / 12f;
                float perMeterToPerInch = 0.5f;
                // The V-named count is read from tile_HorizontalCount, and the H-named count from
                // tile_VerticalCount. The tag writes the H-named count first.
                float tileVCount = GetRevitFloat(obj, "tile_HorizontalCount", 1f);
                float tileHCount = GetRevitFloat(obj, "tile_VerticalCount", 1f);
                float tileVGap = GetRevitFloat(obj, "tile_VerticalGap", 0f) * perMeterToPerInch * tilePerMeterToPerInch / tileRootInfo.scaleU;
                float tileHGap = GetRevitFloat(obj, "tile_HorizontalGap", 0f) * perMeterToPerInch * tilePerMeterToPerInch / tileRootInfo.scaleV;
                // The default colour has alpha 0, so a missing mortar colour suppresses the tile
                // tag even when gaps exist. A three-component colour read here gets alpha 1.
                Color grout = GetRevitColor(obj, "tile_MortarColor", new Color(0f, 0f, 0f, 0f));
                if (tileVGap != 0f || tileHGap != 0f)
                {
                    if (grout.a != 0f)
                    {
                        // At the root level r is tileRootInfo, so both factors are 1. For a nested
                        // tile whose size is half the root's, the x factor is 0.5, which halves
                        // the gap and doubles the count in the tag.
                        Vector2 sizeScaleFactor = new Vector2(r.scaleU / tileRootInfo.scaleU, r.scaleV / tileRootInfo.scaleV);
                        // Ten numbers follow "tile": vertical gap, horizontal gap, mortar r, g, b,
                        // a, two counts, and two offsets relative to the root. They are written
                        // with the default float-to-string formatting.
                        r.imageName += TextureFilenameSeparator + "tile " + (tileVGap * sizeScaleFactor.x) + " " + (tileHGap * sizeScaleFactor.y) + " " + grout.r + " " + grout.g + " " + grout.b + " " + grout.a + " " + (tileHCount * (1f / sizeScaleFactor.x)) + " " + (tileVCount * (1f / sizeScaleFactor.y)) + " " + (sizeScaleFactor.x * r.offsetU / tileRootInfo.scaleU) + " " + (sizeScaleFactor.y * r.offsetV / tileRootInfo.scaleV);
                    }
                }
            }
            // Only the outermost result is converted to UV space. Nested results stay in
            // real-world units, because only their ratios were used above.
            if (isRoot)
            {
                invertScale(r);
            }
            return r;
        }
        /// <summary>
        /// Revit names the same size and offset parameters with either a texture_ or a
        /// unifiedbitmap_ prefix. The first prefix whose RealWorldScaleX is present is used. With
        /// neither present, all five fields keep their previous values (zero on a new
        /// TextureMapData) and a warning is logged.
        /// </summary>
        void ReadRevitTextureSizeAndOffset(JsonObject obj, TextureMapData outData, string debugName)
        {
            //texture_
            //unifiedbitmap_
            string prefix = "";
            if (ValidProperty(obj, "texture_RealWorldScaleX"))
                prefix = "texture_";
            else if (ValidProperty(obj, "unifiedbitmap_RealWorldScaleX"))
                prefix = "unifiedbitmap_";
            else
                DebugLog("Warning, unexpected material prefix: " + debugName + " (skipping scaling and rotation parameters)");
            if (prefix != "")
            {
                // Once RealWorldScaleX is found, the other four keys with the same prefix are read
                // without presence checks.
                outData.scaleU = obj[prefix + "RealWorldScaleX"]["Value"].AsFloat;
                outData.scaleV = obj[prefix + "RealWorldScaleY"]["Value"].AsFloat;
                outData.offsetU = obj[prefix + "RealWorldOffsetX"]["Value"].AsFloat;
                outData.offsetV = obj[prefix + "RealWorldOffsetY"]["Value"].AsFloat;
                outData.angle = obj[prefix + "WAngle"]["Value"].AsFloat;
            }
        }
        /// <summary>
        /// Converts real-world sizes to repeats and offsets to UV offsets. Size 24 with offset 6
        /// gives scaleU ≈ 0.0417 and offsetU = -0.0417·6 = -0.25. The new scale is used for the
        /// offset, so the order of the four assignments matters.
        /// </summary>
        void invertScale(TextureMapData t)
        {
            t.scaleU = 1f / t.scaleU;
            t.scaleV = 1f / t.scaleV;
            t.offsetU = -t.scaleU * t.offsetU;
            t.offsetV = -t.scaleV * t.offsetV;
        }
        /// <summary>
        /// Text form of toRevitUVMatrix. For an inverted map, the first two numbers give the
        /// real-world sizes back.
        /// </summary>
        string debugRevitUVMatrix(TextureMapData t)
        {
            return "" + (1f / t.scaleU) + " " + (1f / t.scaleV) + " " + t.offsetU / t.scaleU + " " + t.offsetV / t.scaleV;
        }
        Vector4 toRevitUVMatrix(TextureMapData t)
        {
            return new Vector4(1f / t.scaleU, 1f / t.scaleV, t.offsetU / t.scaleU, t.offsetV / t.scaleV);
        }
        TextureMapData RevitLookForTextureMap(JsonObject m, string name, int debugId = -1)
        {
            TextureMapData r = null;
            var path = RevitAccessPath(m, new List<string>() { name, "ConnectedValues", "*", "Value" });
            if (path != null)
            {
                r = RevitParseTextureMap(path, name, debugId);
                if (r == null)
                {
                    path = RevitAccessPath(path, new List<string>() { "tile_BrickColor", "ConnectedValues", "*", "Value" });
                    r = RevitParseTextureMap(path, name, debugId);
                }
            }
            return r;
        }

        /// <summary>
        /// Builds a material from a Revit Appearance object. The steps are: resolve decals, find
        /// the schema, fall back to the flat Generic section when no schema map applies, and treat
        /// water specially. Otherwise transparency, textures, colour, reflection and bump are read
        /// through the schema's key map, fixed presets are applied for ceramic, metal, glass and
        /// hardwood, and specular values are derived from the final reflection numbers.
        /// </summary>
        private void CreateRevitShader(Material outMaterial, JsonObject data, int id, out bool isTransparent)
        {
            // The reverse maps are needed both for schema inference and for MapName, so they are
            // built before the first Revit material is read.
            if (RevitSchemaMapsRev == null)
                CreateSchemaMaps();
            Dictionary<string, string> map = null;
            string revitType = "";
            // Null when Appearance is absent or not an object, which sends the method to the
            // Generic fallback.
            JsonObject aspect = data["Appearance"].AsJsonObject;
            if (aspect != null)
            {
                // A decal aspect stores the real appearance under
                // decal-1/Value/DecalAppearance/Value. If that path cannot be read, the outer
                // aspect is kept and a warning is logged.
                if (ValidProperty(aspect, "decalelementId") && ValidProperty(aspect, "decal-1"))
                {
                    try
                    {
                        aspect = aspect["decal-1"]["Value"]["DecalAppearance"]["Value"].AsJsonObject;
                    }
                    catch (System.Exception e)
                    {
                        DebugLog("Warning, missing decal-1/Value/DecalAppearance/Value " + e.Message + "\n\n" + e.StackTrace);
                    }
                }
                // The sentinel string marks "no schema found" through the inference steps below
                // and in log text.
                revitType = GetRevitString(aspect, "BaseSchema", "NO_SCHEMA_AVALABLE");
                if (revitType == "NO_SCHEMA_AVALABLE")
                {
                    // Picks the first schema whose own diffuse key exists in the aspect. Every map
                    // built here has a generic_diffuse entry, so the indexer finds a key. A key
                    // such as diffuse_color appears in several maps, so the winner depends on the
                    // dictionary's enumeration order.
                    foreach (var pair in RevitSchemaMapsRev)
                    {
                        if (ValidProperty(aspect, pair.Value["generic_diffuse"]))
                        {
                            revitType = pair.Key;
                            break;
                        }
                    }
                    // Later fallbacks only run while the sentinel is still set, so an earlier
                    // match is never overwritten.
                    if (revitType == "NO_SCHEMA_AVALABLE")
                        if (ValidProperty(aspect, "glazing_reflectance"))
                            revitType = "GlazingSchema";
                    if (revitType == "NO_SCHEMA_AVALABLE")
                        if (ValidProperty(aspect, "metal_color"))
                            revitType = "MetalSchema";
                    // GenericSchema has no entry in the reverse maps, so map stays null and
                    // MapName returns the generic_ keys unchanged.
                    if (revitType == "NO_SCHEMA_AVALABLE")
                        if (ValidProperty(aspect, "generic_diffuse"))
                            revitType = "GenericSchema";
                    // Both outcomes dump the aspect's keys so that an unrecognised layout can be
                    // inspected from the log.
                    if (revitType == "NO_SCHEMA_AVALABLE")
                        DebugLog("NO_SCHEMA_AVALABLE " + revitType + " " + id + " failed to infer material type " + string.Join("\n", aspect.Keys.ToArray()));
                    else
                        DebugLog("Fallback found: revitType inferred to be " + revitType + "\n" + string.Join("\n", aspect.Keys.ToArray()));
                }
                map = RevitSchemaMapsRev.ContainsKey(revitType) ? RevitSchemaMapsRev[revitType] : null;
            }
            // && binds tighter than ||. The fallback runs when there is no aspect, or when no map
            // was found for a schema other than GenericSchema.
            if (aspect == null || map == null && revitType != "GenericSchema")
            {
                JsonValue g = data["Generic"];
                JsonObject generic = g.AsJsonObject;
                // With neither appearance nor Generic data, the result is plain opaque red.
                if (generic == null)
                {
                    outMaterial.Init(BlendModePortable.Opaque);

                    outMaterial.Color = new Color(1f, 0f, 0f, 1f);
                    outMaterial.ConceptualColor = outMaterial.Color;
                    outMaterial.EmissionColor = Color.black;
                    outMaterial.MaterialSource = Material.SourceType.Revit;
                    isTransparent = false;
                    DebugLog("Generic fallback failed " + id);
                    return;
                }
                else
                {
                    DebugLog("Using Generic fallback " + id);
                    // Holds opacity despite its name. A Transparency of 0.3 gives 0.7 and Fade
                    // mode, and a missing key gives 1 and Opaque mode.
                    float transparency = 1f - GetFloat(generic, "Transparency", 0f);
                    outMaterial.Init(BlendModeFromTransparent(transparency != 1f));

                    // The Generic colour is on a 0–255 scale and is not gamma-adjusted, so
                    // [255,128,0] gives (1, 0.502, 0). Missing colour gives yellow.
                    outMaterial.Color = GetColor(generic, "Color", new Color(1f, 1f, 0f, 1f), (1f / 255f), gamma: 1);
                    outMaterial.ConceptualColor = outMaterial.Color;
                    outMaterial.Opacity = transparency;
                    isTransparent = transparency != 1f;
                    outMaterial.ReflectAmount = 0f;
                    outMaterial.MaterialSource = Material.SourceType.Revit;
                }
                return;
            }
            // Water ignores the schema map and every later parameter.
            if (revitType == "WaterSchema")
            {
                CreateWaterShader(outMaterial);
                isTransparent = true;
                return;
            }
            float transparency2 = 0f;
            // A texture bound to the transparency parameter replaces the numeric value. In that
            // case transparency2 stays 0 and the texture is later used with the Fade type.
            var opacityTexture = RevitLookForTextureMap(aspect, MapName(map, "generic_transparency"));
            bool usingTransparentTexture = false;
            if (opacityTexture != null)
                usingTransparentTexture = true;
            else
                transparency2 = GetRevitFloat(aspect, MapName(map, "generic_transparency"), 0f);
            // These three schemas are always treated as transparent, whatever their transparency
            // value.
            bool forceTransparency = revitType == "GlazingSchema" || revitType == "SolidGlassSchema" || revitType == "PrismTransparentSchema";
            // Perforations and cutout maps are tried only when no transparency texture exists. The
            // first one found becomes the opacity texture.
            if (opacityTexture == null)
                opacityTexture = RevitLookForTextureMap(aspect, MapName(map, "metal_perforations_shader"));
            if (opacityTexture == null)
                opacityTexture = RevitLookForTextureMap(aspect, MapName(map, "generic_cutout_opacity"));

            bool isTransparent2 = forceTransparency || transparency2 > 0f;
            // An opacity texture on an otherwise opaque material gives CutoutWithAlpha. Any
            // transparency, forced or numeric, gives Fade even when an opacity texture exists.
            BlendModePortable mode = opacityTexture != null && !isTransparent2 ? BlendModePortable.CutoutWithAlpha : BlendModeFromTransparent(isTransparent2);

            outMaterial.Init(mode);

            // Passes the id so that logs from diffuse parsing can name the material.
            var diffuse = RevitLookForTextureMap(aspect, MapName(map, "generic_diffuse"), id);

            Texture t = null;
            // UV scale, offset and angle come from the diffuse map when present, otherwise from
            // the opacity map, so both share one transform.
            if (diffuse != null || opacityTexture != null)
            {
                var trans = diffuse != null ? diffuse : opacityTexture;
                outMaterial.MainTex_ScaleAndOffset = new Vector4(trans.scaleU, trans.scaleV, trans.offsetU, trans.offsetV);
                outMaterial.MainTex_Angle = trans.angle;
            }
            if (diffuse != null)
            {
                t = new Texture(diffuse.imageName, true, Texture.TextureType.Normal);
                if (!string.IsNullOrEmpty(diffuse.fileName))
                    t.TextureFileName = diffuse.fileName;
                outMaterial.MainTex = t;

                // t was just created above, so the fade value is always read, defaulting to full
                // strength.
                outMaterial.MainTexAmount = t == null ? 0f : GetRevitFloat(aspect, MapName(map, "generic_diffuse_image_fade"), 1f);
                outMaterial.MainTexGain = diffuse.colorGain;
            }
            else
            {
                outMaterial.MainTexAmount = 0f;

            }
            // The same parameter holds both the colour Value and, under ConnectedValues, the
            // texture read earlier.
            Color diffuseColor = GetRevitColor(aspect, MapName(map, "generic_diffuse"), Color.white);
            float reflectionAt0Deg = GetRevitFloat(aspect, MapName(map, "generic_reflectivity_at_0deg"), 0f);
            float reflectionGlosiness = GetRevitFloat(aspect, MapName(map, "generic_glossiness"), 0.95f);//in revit blender node, values>1.0 are valid
            float reflectionFac = reflectionAt0Deg;
            // -1 marks "not set", so the derivation near the end fills both values.
            float specularAmount = -1f;
            float specularSize = -1f;
            // Both metal weights come from the same parameter. The metal preset below overrides
            // them with 1.
            outMaterial.ReflectMetal = GetRevitFloat(aspect, MapName(map, "generic_is_metal"), 0f);
            outMaterial.SpecularMetal = GetRevitFloat(aspect, MapName(map, "generic_is_metal"), 0f);
            if (revitType == "MirrorSchema")
                reflectionFac = 1f;
            // Forced-transparent schemas scale opacity by 0.8 times the reflectance at 0 degrees.
            // For example, transparency 0.9 and reflectance 0.5 give 0.1·0.5·0.8 = 0.04.
            float opacity = 1f - transparency2;
            if (forceTransparency)
                opacity *= reflectionAt0Deg * 0.8f;
            const float minOpacity = 0.1f;
            // PrismTransparent is clamped up to 0.1. Every other case, including PrismTransparent
            // at or above 0.1, is remapped into 0.1..1 with 0 kept at 0. For example, 0.04 becomes
            // 0.136, 0.5 becomes 0.55 and 1 stays 1.
            if (revitType == "PrismTransparentSchema" && opacity < minOpacity)
                opacity = minOpacity;
            else
                opacity = (opacity == 0 ? 0f : opacity * (1 - minOpacity) + minOpacity);
            outMaterial.Opacity = opacity;
            isTransparent = isTransparent2;
            // When no mapped bump exists, the unmapped metal pattern map is tried, and its
            // strength then comes from metal_pattern_height.
            var bumpTexture = RevitLookForTextureMap(aspect, MapName(map, "generic_bump_map"));
            bool usingPerforation = false;
            if (bumpTexture == null)
            {
                // The flag is set before the second lookup. When that lookup also fails, the
                // branch below still sets the amount to 0.
                usingPerforation = true;
                bumpTexture = RevitLookForTextureMap(aspect, "metal_pattern_shader");
            }
            if (bumpTexture != null)
            {
                Texture t2 = new Texture(bumpTexture.imageName, true, Texture.TextureType.Bump);
                if (!string.IsNullOrEmpty(bumpTexture.fileName))
                    t2.TextureFileName = bumpTexture.fileName;
                outMaterial.BumpMap = t2;
                if (usingPerforation)
                {
                    outMaterial.BumpAmount = GetRevitFloat(aspect, "metal_pattern_height", 0f);
                }
                else
                    outMaterial.BumpAmount = GetRevitFloat(aspect, MapName(map, "generic_bump_amount"), 0f);
            }
            else
            {
                outMaterial.BumpAmount = 0f;
            }
            // The luminance is compressed by a square root and scaled by 0.015 and then 8, a total
            // factor of 0.12, so a luminance of 100 gives 1.2.
            float selfIlum = GetRevitFloat(aspect, MapName(map, "generic_self_illum_luminance"), 0f);
            selfIlum = Sqrt(selfIlum) * 0.015f;
            selfIlum *= 8f;//scale up for brightness
            // The filter colour defaults to black, so emission stays black unless that colour
            // exists. Only the decal map renames this key.
            outMaterial.EmissionColor = selfIlum * GetRevitColor(aspect, MapName(map, "generic_self_illum_filter_map"), Color.black);
            Color tint = Color.white;
            // The tint colour is read only when the toggle is non-zero. The Prism maps rename only
            // the toggle, so their colour lookup uses the raw common_Tint_color key.
            if (GetRevitFloat(aspect, MapName(map, "common_Tint_toggle"), 0) != 0)
            {
                tint = GetRevitColor(aspect, MapName(map, "common_Tint_color"));
            }

            // -1 flags an absent parameter. The ceramic keys are read unmapped, so they apply to
            // any aspect that carries them.
            float ceramic_type = GetRevitFloat(aspect, "ceramic_type", -1);
            if (ceramic_type != -1)
            {
                float ceramic_application = GetRevitFloat(aspect, "ceramic_application", 0f);
                // Values 0, 1 and 2 replace glossiness and reflection with fixed presets. Any
                // other value keeps the schema-derived numbers.
                if (ceramic_application == 0f)
                { //glossy

                    reflectionGlosiness = 0.97f;
                    reflectionFac = 0.30f;
                }
                else if (ceramic_application == 1f)
                {//semigloss

                    reflectionGlosiness = 0.6f;
                    reflectionFac = 0.15f;
                }
                else if (ceramic_application == 2f)
                {//unglazed

                    reflectionGlosiness = 0.2f;
                    reflectionFac = 0f;
                }
            }
            // Finish defaults to 3 when absent. Each known metal type multiplies the diffuse
            // colour by a linear tint and sets a reflection strength. An unknown type keeps colour
            // and reflection, but still gets the finish-based glossiness and full metal weights.
            float metal_type = GetRevitFloat(aspect, "metal_type", -1);
            if (metal_type != -1)
            {
                float finish = GetRevitFloat(aspect, "metal_finish", 3);
                if (metal_type == 0f)
                {
                    // 0 - Steel ~light grey
                    diffuseColor = diffuseColor * sRGBToLinear(220, 220, 220);
                    reflectionFac = 0.75f;
                }
                else if (metal_type == 1f)
                {
                    // 1 - Steel Shiny
                    diffuseColor = diffuseColor * GetRevitColor(aspect, "metal_color");
                    reflectionFac = 0.9f;
                    // Types 1 and 7 force the roughest finish, whatever metal_finish says.
                    finish = 3;
                }
                else if (metal_type == 2f)
                {
                    // 2 - Steel Conditioned  ~lighter grey
                    diffuseColor = diffuseColor * sRGBToLinear(230, 230, 230);
                    reflectionFac = 0.97f;
                }
                else if (metal_type == 3f)
                {
                    // 3 - Steel Stainless ~beigishgrey (but also needs some blue)
                    diffuseColor = diffuseColor * sRGBToLinear(245, 184, 142);
                    reflectionFac = 0.96f;
                }
                else if (metal_type == 4f)
                {
                    // 4 - Steel Galvanized ~pale yellow
                    diffuseColor = diffuseColor * sRGBToLinear(240, 218, 127);
                    reflectionFac = 0.96f;
                }
                else if (metal_type == 5f)
                {
                    // 5 - Steel Weathering ~pale tan
                    diffuseColor = diffuseColor * sRGBToLinear(198, 179, 145);
                    reflectionFac = 0.75f;
                }
                else if (metal_type == 6f)
                {
                    // 6 - Steel Textured ~light grey
                    diffuseColor = diffuseColor * sRGBToLinear(220, 220, 220);
                    reflectionFac = 0.9f;
                }
                else if (metal_type == 7f)
                {
                    // 7 - Steel Diamond Plate ~light grey
                    diffuseColor = diffuseColor * sRGBToLinear(220, 220, 220);
                    reflectionFac = 0.9f;
                    finish = 3;
                }
                // Finish 0 to 3 maps to glossiness 0.97, 0.85, 0.6 and 0.3. Any other finish keeps
                // 1.0 and is logged.
                float fr = 1.0f;
                if (finish == 0)
                    fr = 0.97f;
                else if (finish == 1)
                    fr = 0.85f;
                else if (finish == 2)
                    fr = 0.6f;
                else if (finish == 3)
                    fr = 0.3f;
                else
                    DebugLog("Unexpected metal_finish " + finish);
                reflectionGlosiness = fr;
                outMaterial.ReflectMetal = 1f;
                outMaterial.SpecularMetal = 1f;
            }
            // This runs after the ceramic and metal presets, so glass reflection and glossiness
            // win over them.
            if (forceTransparency)
            {
                reflectionFac = 0.98f;
                outMaterial.OpacityStyle = 0.4f;
                if (revitType == "SolidGlassSchema")
                {
                    outMaterial.ReflectByAngle = 0.84f;
                }
                reflectionGlosiness = 0.92f;
            }
            // The opacity texture replaces MainTex. It is typed Fade when it came from the
            // transparency parameter and Cutout otherwise, and the diffuse image name is passed
            // alongside. Back faces are drawn by setting Cull to 0.
            if (opacityTexture != null)
            {
                outMaterial.Cull = 0;
                outMaterial.MainTex = new Texture(opacityTexture.imageName, true, usingTransparentTexture ? Texture.TextureType.Fade : Texture.TextureType.Cutout, diffuse == null ? "" : diffuse.imageName);
                if (!string.IsNullOrEmpty(opacityTexture.fileName))
                    outMaterial.MainTex.TextureFileName = opacityTexture.fileName;
                // Without a diffuse map, MainTexAmount keeps the 0 set earlier, so only the mask
                // is applied.
                if (diffuse != null)
                    outMaterial.MainTexAmount = GetRevitFloat(aspect, MapName(map, "generic_diffuse_image_fade"), 1f);
            }
            var hardwood_finish = GetRevitFloat(aspect, "hardwood_finish", -1);
            if (hardwood_finish != -1)
            {// ...0 = Unpolished / 1 = Polished / 3 = Satined

                // Adds up to 0.2 reflection, scaled by (3 - finish)/3 and clamped. Finish 0 adds
                // 0.2, finish 1 adds about 0.133, and finish 3 adds nothing.
                reflectionFac = Clamp01(reflectionFac + 0.2f * Clamp01((3f - hardwood_finish) / 3f));
            }
            outMaterial.Color = diffuseColor;
            outMaterial.Tint = tint;
            outMaterial.ReflectAmount = reflectionFac;
            outMaterial.ReflectGlossiness = reflectionGlosiness;
            // Reflection 0.3 with glossiness 0.97 gives 3·0.3·(1 + 0.37/0.4) ≈ 1.73. Glossiness at
            // or below 0.6 adds no boost.
            if (specularAmount == -1)
                specularAmount = 3f * reflectionFac * (1 + (Clamp01(reflectionGlosiness - 0.6f) / 0.4f));
            // Glossiness 0.97 gives 0.35·0.03 + 0.1 ≈ 0.11. Glossiness 0 gives the widest size,
            // 0.45.
            if (specularSize == -1)
                specularSize = 0.35f * (1 - reflectionGlosiness) + 0.1f;
            outMaterial.SpecularAmount = specularAmount;
            outMaterial.SpecularSize = specularSize;

            outMaterial.MaterialSource = Material.SourceType.Revit;
            var genericAspect = data["Generic"].AsJsonObject;
            if (genericAspect != null)
            {
                // When the flat Generic section exists, its 0–255 colour is used without gamma as
                // the conceptual colour, even though the rendered colour came from the appearance.
                outMaterial.ConceptualColor = GetColor(genericAspect, "Color", new Color(1f, 1f, 0f, 1f), (1f / 255f), 1f);
            }
            else
            {
                outMaterial.ConceptualColor = outMaterial.Color;
            }

            // The schema tag, for example "(GlazingSchema)", is appended to the final name by
            // ConvertMaterialContainerToMaterial.
            outMaterial.Name = "(" + revitType + ")";
        }
        /// <summary>
        /// Handles loosely keyed data: opacity is the first element of the "mat.opacity" array, the
        /// texture path is "tex.file", and the colour is the "clr.diffuse" array used without
        /// gamma. Any exception is logged and becomes the material name, and the source is still
        /// set to Generic.
        /// </summary>
        private void CreateGenericShader(Material outMaterial, JsonObject m, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                float opacity = ValidProperty(m, "mat.opacity") ? m["mat.opacity"].AsJsonArray[0].AsFloat : 1f;
                BlendModePortable blendMode = BlendModeFromTransparent(opacity != 1f);
                string texturePath = GetString(m, "tex.file", "");
                Texture texture = null;

                if (texturePath != "")
                {
                    // PNG detection looks at the last three characters, compared
                    // case-insensitively. A path shorter than three characters throws into the
                    // catch block.
                    bool isPng = texturePath.Substring(texturePath.Length - 3).ToLower() == "png";
                    texture = new Texture(texturePath);
                    // An opaque material with a PNG is flagged so that it can switch to alpha
                    // cutout if the texture turns out to have transparency.
                    if ((blendMode == BlendModePortable.Opaque) & isPng)
                        outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
                }

                outMaterial.Init(blendMode);

                Color col = Color.white;
                var arr = ValidProperty(m, "clr.diffuse") ? m["clr.diffuse"].AsJsonArray : null;
                if (arr != null)
                {
                    // The array needs at least three elements. Alpha is always 1, because opacity
                    // is stored separately.
                    col.r = arr[0].AsFloat;
                    col.g = arr[1].AsFloat;
                    col.b = arr[2].AsFloat;
                    col.a = 1.0f;
                }


                outMaterial.Color = col;
                outMaterial.ConceptualColor = col;
                outMaterial.Opacity = opacity;
                isTransparent = opacity != 1.0f;

                if (texture != null)
                {
                    outMaterial.MainTex = texture;
                    outMaterial.MainTexAmount = 1;
                }
                else
                    outMaterial.MainTexAmount = 0;
            }
            catch (System.Exception e)
            {
                DebugLog("Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }

            outMaterial.MaterialSource = Material.SourceType.Generic;
        }
        /// <summary>
        /// Reads Opacity, Texture and a labelled 0–255 Color. For example, {red:255, green:0,
        /// blue:0, alpha:255} gives (1,0,0,1). The PNG rule is the same as in the generic builder.
        /// </summary>
        private void CreateSketchUpShader(Material outMaterial, JsonObject m, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                float opacity = GetFloat(m, "Opacity", 1f);
                BlendModePortable blendMode = BlendModeFromTransparent(opacity != 1f);
                string texturePath = GetString(m, "Texture", "");
                Texture texture = null;


                if (texturePath != "")
                {
                    bool isPng = texturePath.Substring(texturePath.Length - 3).ToLower() == "png";
                    texture = new Texture(texturePath);
                    if ((blendMode == BlendModePortable.Opaque) & isPng)
                        outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
                }

                outMaterial.Init(blendMode);

                Color col = GetColorWithLabels(m, "Color", Color.white, (1f / 255f));


                outMaterial.Color = col;
                outMaterial.ConceptualColor = col;
                outMaterial.Opacity = opacity;
                isTransparent = opacity != 1.0f;

                if (texture != null)
                {
                    outMaterial.MainTex = texture;
                    outMaterial.MainTexAmount = 1;
                }
                else
                    outMaterial.MainTexAmount = 0;

                // The empty name makes the final composed name end with the container name and a
                // space.
                outMaterial.Name = "";
            }
            catch (System.Exception e)
            {
                DebugLog("Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }

            outMaterial.MaterialSource = Material.SourceType.SketchUp;
        }
        /// <summary>
        /// Reads ArchiCAD keys. Opacity is 1 - Transparency. The texture's rotation and reciprocal
        /// scales are applied, so ScaleX 2 gives a repeat of 0.5. Materials below 0.7 opacity get a
        /// fixed glass-like reflection, and the others get reflection from Shininess.
        /// </summary>
        private void CreateArchiCADShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                float opacity = 1f - GetFloat(m, "Transparency", 0f);
                BlendModePortable blendMode = BlendModeFromTransparent(opacity != 1f);
                string texturePath = GetString(m, "TextureName", "");
                Texture texture = null;

                if (texturePath != "")
                {
                    bool isTransparentPat = GetBool(m, "IsTransparentPattern", false);
                    bool hasAlpha = GetBool(m, "HasAlphaChannel", false);

                    texture = new Texture(texturePath);

                    // The cutout switch needs all three conditions: opaque, with an alpha channel,
                    // and marked as a transparent pattern.
                    if ((blendMode == BlendModePortable.Opaque) & hasAlpha & isTransparentPat)
                        outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;

                    outMaterial.MainTex_Angle = GetFloat(m, "TextureRotation", 0f);
                    outMaterial.MainTex_ScaleAndOffset.x = 1f / GetFloat(m, "ScaleX", 1f);
                    outMaterial.MainTex_ScaleAndOffset.y = 1f / GetFloat(m, "ScaleY", 1f);
                }

                if (opacity < 0.7f)
                {
                    outMaterial.ReflectAmount = 0.8f;
                    outMaterial.OpacityStyle = 0.5f;
                    outMaterial.ReflectGlossiness = 0.94f;
                }
                else
                {
                    // Shininess 80 gives 0.6·0.5 = 0.3 reflection, and anything at or below 60
                    // gives none.
                    outMaterial.ReflectAmount = 0.6f * Linstep(60f, 100f, GetFloat(m, "Shininess", 0f));
                    outMaterial.ReflectGlossiness = 0.9f;
                }

                outMaterial.Init(blendMode);

                Color col = Color.white;
                JsonArray colArr = ValidProperty(m, "DiffuseColor") ? m["DiffuseColor"].AsJsonArray : null;

                if (colArr != null)
                {
                    // DiffuseColor values are used as given, without gamma or scaling, so they are
                    // expected in 0..1.
                    col.r = colArr[0].AsFloat;
                    col.g = colArr[1].AsFloat;
                    col.b = colArr[2].AsFloat;
                    col.a = 1f;
                }

                outMaterial.Color = col;
                outMaterial.ConceptualColor = col;
                outMaterial.Opacity = opacity;
                isTransparent = opacity != 1f;

                if (texture != null)
                {
                    outMaterial.MainTex = texture;
                    outMaterial.MainTexAmount = 1f;
                }
                else
                    outMaterial.MainTexAmount = 0f;

                outMaterial.Name = "";
            }
            catch (System.Exception e)
            {
                DebugLog("CreateArchiCADShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }

            // Both the success and exception paths end by setting MaterialSource to
            // SourceType.SketchUp.
            outMaterial.MaterialSource = Material.SourceType.SketchUp;
        }

        /// <summary>
        /// Reads array colours in 0..1 (gamma 1/2.2 is applied), Shininess and Transparency. Mode
        /// is set directly rather than through Init, no texture is used, and isTransparent is left
        /// false, so transparency shows only through Mode and Opacity.
        /// </summary>
        private void CreateNavisWorksShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                // assume 2.2 gamma correction
                Color col = GetColor(m, "Diffuse", Color.white);
                Color emissive = GetColor(m, "Emissive", Color.black);
                float shininess = GetFloat(m, "Shininess", 0f);
                float opacity = 1f - GetFloat(m, "Transparency", 0f);

                // Same shininess ramp as ArchiCAD: reflection rises linearly from 0 at 60 to 0.6
                // at 100.
                outMaterial.ReflectAmount = 0.6f * Linstep(60f, 100f, shininess);
                outMaterial.Mode = BlendModeFromTransparent(opacity != 1f);
                outMaterial.Color = col;
                outMaterial.ConceptualColor = col;
                outMaterial.EmissionColor = emissive;
                outMaterial.Opacity = opacity;
                outMaterial.MainTexAmount = 0f;
            }
            catch (System.Exception e)
            {
                DebugLog("CreateNavisWorksShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
        }

        /// <summary>
        /// One Rhino texture slot, with defaults applied by GetRhinoTexture when keys are missing.
        /// </summary>
        class RhinoTextureInfo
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
        /// Returns null when the slot key is missing. Otherwise every field gets a value, with
        /// alpha and repeats defaulting to 1 and rotation and offsets to 0.
        /// </summary>
        RhinoTextureInfo GetRhinoTexture(JsonObject m, string whichMap)
        {
            RhinoTextureInfo info = null;
            if (ValidProperty(m, whichMap))
            {
                var entry = m[whichMap].AsJsonObject;
                info = new RhinoTextureInfo();
                info.Filename = GetString(entry, "Filename", "");
                info.AlphaConstant = GetFloat(entry, "AlphaConstant", 1f);
                info.RotationAngle = GetFloat(entry, "RotationAngle", 0f);
                info.URepeat = GetFloat(entry, "U-Repeat", 1f);
                info.VRepeat = GetFloat(entry, "V-Repeat", 1f);
                info.UOffset = GetFloat(entry, "U-Offset", 0f);
                info.VOffset = GetFloat(entry, "V-Offset", 0f);
            }
            return info;
        }
        /// <summary>
        /// A slot counts only when it has a non-empty file name, so an entry without a filename is
        /// treated as absent.
        /// </summary>
        bool GetRhinoTextureValid(RhinoTextureInfo rhinoTex)
        {
            return rhinoTex != null && !string.IsNullOrEmpty(rhinoTex.Filename);
        }
        /// <summary>
        /// Colours are 0–255 arrays that are scaled and then raised to 1/2.2, so [255,128,0] gives
        /// about (1, 0.73, 0). Reflectivity is copied directly. Mode is chosen only from the
        /// numeric transparency, even when a cutout texture is attached, and isTransparent stays
        /// false.
        /// </summary>
        private void CreateRhinoShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                // assume 2.2 gamma correction
                Color col = GetColor(m, "DiffuseColor", Color.white, 1f / 255f);
                Color emissive = GetColor(m, "EmissionColor", Color.black, 1f / 255f);
                float reflectivity = GetFloat(m, "Reflectivity", 0f);
                float transparency = GetFloat(m, "Transparency", 0f);
                float opacity = 1f - transparency;

                RhinoTextureInfo colorTex = null;
                RhinoTextureInfo bumpTex = null;
                RhinoTextureInfo transTex = null;

                // Null when Textures is not an object. In that case all three slots stay null and
                // no texture is attached.
                var texs = m["Textures"].AsJsonObject;
                if (texs != null)
                {
                    colorTex = GetRhinoTexture(texs, "Bitmap");
                    bumpTex = GetRhinoTexture(texs, "Bump");
                    transTex = GetRhinoTexture(texs, "Transparency");
                }

                if (GetRhinoTextureValid(colorTex))
                {
                    // With both a colour and a transparency map, the main texture is a cutout
                    // built from the transparency file, carrying the colour file as its second
                    // image.
                    if (!GetRhinoTextureValid(transTex))
                        outMaterial.MainTex = new Texture(colorTex.Filename);
                    else
                    {//checking for both color texture and cutouts
                        outMaterial.MainTex = new Texture(transTex.Filename, true, Texture.TextureType.Cutout, colorTex.Filename);
                    }
                    // AlphaConstant sets how strongly the colour texture shows, so 0.5 blends it
                    // half with the base colour.
                    outMaterial.MainTexAmount = colorTex.AlphaConstant;
                    outMaterial.MainTex_UVRotationCenter = Vector2.zero;
                    outMaterial.MainTex_Angle = colorTex.RotationAngle;
                    float offU = colorTex.UOffset;
                    float offV = colorTex.VOffset;
                    outMaterial.MainTex_ScaleAndOffset = new Vector4(colorTex.URepeat, colorTex.VRepeat, offU, offV);
                }
                else
                {
                    // if we don't have a main texture, color texture, choose alphatexture
                    if (GetRhinoTextureValid(transTex))
                        outMaterial.MainTex = new Texture(transTex.Filename, true, Texture.TextureType.Cutout);
                    outMaterial.MainTexAmount = 0f;
                }

                if (GetRhinoTextureValid(bumpTex))
                {
                    outMaterial.BumpMap = new Texture(bumpTex.Filename, true, Texture.TextureType.Bump);
                    outMaterial.BumpAmount = 1f;
                }

                outMaterial.ReflectAmount = reflectivity;
                outMaterial.Mode = BlendModeFromTransparent(opacity != 1f);
                outMaterial.Color = col;
                outMaterial.ConceptualColor = col;
                outMaterial.EmissionColor = emissive;
                outMaterial.Opacity = opacity;
            }
            catch (System.Exception e)
            {
                DebugLog("CreateRhinoShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
        }

        /// <summary>
        /// One OBJ texture slot. Scale and OriginOffset are three-vectors, and only their x and y
        /// are used as UV scale and offset.
        /// </summary>
        class ObjTextureInfo
        {
            public string Filename;
            public Vector3 Scale;
            public Vector3 OriginOffset;
            public float TextureResolution;
            public float BumpMultiplier;
        }

        /// <summary>
        /// Returns null when the slot key is missing. Otherwise, Scale defaults to one,
        /// OriginOffset to zero and BumpMultiplier to 0.
        /// </summary>
        ObjTextureInfo GetObjTexture(JsonObject m, string whichMap)
        {
            ObjTextureInfo info = null;
            if (ValidProperty(m, whichMap))
            {
                var entry = m[whichMap].AsJsonObject;
                info = new ObjTextureInfo();
                info.Filename = GetString(entry, "Filename", "");
                info.Scale = GetVector3(entry, "Scale", Vector3.one);
                info.OriginOffset = GetVector3(entry, "OriginOffset", Vector3.zero);
                info.TextureResolution = GetFloat(entry, "TextureResolution", 0f);
                info.BumpMultiplier = GetFloat(entry, "BumpMultiplier", 0f);
            }
            return info;
        }
        bool GetObjTextureValid(ObjTextureInfo ObjTex)
        {
            return ObjTex != null && !string.IsNullOrEmpty(ObjTex.Filename);
        }
        /// <summary>
        /// Reads AlphaScale as opacity and array colours, which GetColor raises to 1/2.2. Textures
        /// come from the Kd_Diffuse, d_Alpha and bump_Bump slots under Textures. Mode follows
        /// opacity alone, and isTransparent stays false.
        /// </summary>
        private void CreateObjShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                // the gamma is applied in the conversion process
                float opacity = GetFloat(m, "AlphaScale", 1f);
                Color col = GetColor(m, "DiffuseColor", Color.white);
                // When SpecularColor is absent, the gray fallback is returned untouched, so
                // reflection becomes 0.5·0.3 = 0.15.
                Color specular = GetColor(m, "SpecularColor", Color.gray);

                // textures can be found, we try those now.
                // if we can find textures, we use those, but we should combine the alpha and kd if we have em
                // textures are on Kd_Diffuse, d_Alpha, and bump_Bump
                ObjTextureInfo colorTex = null;
                ObjTextureInfo bumpTex = null;
                ObjTextureInfo transTex = null;
                var texs = m["Textures"].AsJsonObject;
                if (texs != null)
                {
                    colorTex = GetObjTexture(texs, "Kd_Diffuse");
                    bumpTex = GetObjTexture(texs, "bump_Bump");
                    transTex = GetObjTexture(texs, "d_Alpha");
                }

                if (GetObjTextureValid(colorTex))
                {
                    if (GetObjTextureValid(transTex) == false)
                        outMaterial.MainTex = new Texture(colorTex.Filename, true, Texture.TextureType.Normal);
                    else
                        outMaterial.MainTex = new Texture(transTex.Filename, true, Texture.TextureType.Cutout, colorTex.Filename);
                    outMaterial.MainTexAmount = 1f;
                    // UV scale and offset follow the diffuse slot even when the main texture is
                    // the cutout built from the alpha map.
                    outMaterial.MainTex_ScaleAndOffset = new Vector4(colorTex.Scale.x, colorTex.Scale.y, colorTex.OriginOffset.x, colorTex.OriginOffset.y);
                }
                else
                {
                    // if we don't have a main texture, color texture, choose alphatexture
                    if (GetObjTextureValid(transTex))
                        outMaterial.MainTex = new Texture(transTex.Filename, true, Texture.TextureType.Cutout);
                    outMaterial.MainTexAmount = 0f;
                }

                if (GetObjTextureValid(bumpTex))
                {
                    outMaterial.BumpMap = new Texture(bumpTex.Filename, true, Texture.TextureType.Bump);
                    // A bump slot without BumpMultiplier attaches the map at strength 0.
                    outMaterial.BumpAmount = bumpTex.BumpMultiplier;
                }

                // Unity's grayscale weights the channels 0.299, 0.587 and 0.114. A white specular
                // colour therefore gives 0.3 reflection.
                outMaterial.ReflectAmount = Clamp01(specular.grayscale) * 0.3f; // clamp specular, .3 * rangecombined specular color
                outMaterial.Mode = BlendModeFromTransparent(opacity != 1f);
                outMaterial.Color = col;
                outMaterial.ConceptualColor = col;
                outMaterial.Opacity = opacity;
            }
            catch (System.Exception e)
            {
                DebugLog("CreateObjShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
        }

        /// <summary>
        /// Reads labelled colours without scaling or gamma, clamped Opacity, and Shininess/100 as
        /// glossiness, so 20 gives 0.2. The "Texture", "TransparentColor Texture" and "Bump
        /// Texture" objects each provide a FileName. Reflection is always 0, and isTransparent
        /// stays false.
        /// </summary>
        private void CreateFBXShader(Material outMaterial, JsonObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                // the gamma is applied in the conversion process
                outMaterial.Color = GetColorWithLabels(m, "Diffuse", Color.white);
                outMaterial.EmissionColor = GetColorWithLabels(m, "Emissive", Color.black);
                outMaterial.Opacity = Clamp01(GetFloat(m, "Opacity", 1f));
                outMaterial.ReflectAmount = 0f;
                outMaterial.ReflectGlossiness = Clamp01(GetFloat(m, "Shininess", 1f) / 100f);

                // get alphaMaptexture path
                string atexPath = "";
                // The transparent-colour map decides whether textures become cutouts and whether
                // the mode becomes CutoutWithAlpha.
                var atexObj = ValidProperty(m, "TransparentColor Texture") ? m["TransparentColor Texture"].AsJsonObject : null;
                if (atexObj != null)
                    atexPath = GetString(atexObj, "FileName", "");

                var texObj = ValidProperty(m, "Texture") ? m["Texture"].AsJsonObject : null;
                outMaterial.MainTexAmount = 0f;
                // When a Texture object exists, MainTexAmount becomes 1. If both file names are
                // empty, MainTex is set to null.
                if (texObj != null)
                {
                    string texPath = GetString(texObj, "FileName", "");
                    Texture t = null;
                    if (texPath != "" || atexPath != "")
                    {
                        if (atexPath == "")
                            t = new Texture(texPath);
                        else
                            t = new Texture(atexPath, true, Texture.TextureType.Cutout, texPath);
                    }

                    outMaterial.MainTex = t;
                    outMaterial.MainTexAmount = 1;
                }
                else if (atexPath != "")
                {
                    // A mask without a Texture object becomes a cutout with an empty colour image,
                    // leaving MainTexAmount at 0.
                    outMaterial.MainTex = new Texture(atexPath, true, Texture.TextureType.Cutout, "");
                }

                var btexObj = ValidProperty(m, "Bump Texture") ? m["Bump Texture"].AsJsonObject : null;
                if (btexObj != null)
                {
                    string btexPath = GetString(btexObj, "FileName", "");

                    if (btexPath != "")
                    {
                        outMaterial.BumpMap = new Texture(btexPath, true, Texture.TextureType.Bump);
                        outMaterial.BumpAmount = 1;
                    }
                }

                // Partial opacity gives Fade. Otherwise a mask path gives CutoutWithAlpha and no
                // mask gives Opaque.
                outMaterial.Mode = outMaterial.Opacity != 1f ? BlendModePortable.Fade : (atexPath == "" ? BlendModePortable.Opaque : BlendModePortable.CutoutWithAlpha);
                outMaterial.ConceptualColor = outMaterial.Color;
            }
            catch (System.Exception e)
            {
                DebugLog("CreateObjShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
        }
        /// <summary>
        /// Schema name → (schema-specific key → generic key). Only the reverse maps are read during
        /// conversion.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> RevitSchemaMaps;
        /// <summary>
        /// Schema name → (generic key → schema key). Null until CreateSchemaMaps runs.
        /// CreateRevitShader uses its null state to build both maps once per instance.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> RevitSchemaMapsRev;
        /// <summary>
        /// Fills both maps with one forward dictionary per Revit schema, then derives each reverse
        /// dictionary. A repeated key inside one initializer would throw ArgumentException the
        /// first time a Revit material is converted.
        /// </summary>
        void CreateSchemaMaps()
        {
            RevitSchemaMaps = new Dictionary<string, Dictionary<string, string>>();
            RevitSchemaMapsRev = new Dictionary<string, Dictionary<string, string>>();
            // WaterSchema returns to CreateWaterShader before any MapName call, so this map is
            // only consulted during schema inference, through diffuse_color.
            Dictionary<string, string> water = new Dictionary<string, string>{
                {"water_color_by_object","color_by_object"},
                {"diffuse_color","generic_diffuse"},
                {"water_diffuse_image_fade","generic_diffuse_image_fade"},
                {"water_reflectivity_at_0deg","generic_reflectivity_at_0deg"},
                {"water_reflectivity_at_90deg","generic_reflectivity_at_90deg"},
                {"water_glossiness","generic_glossiness"},
                {"water_is_metal","generic_is_metal"},
                {"transparency","generic_transparency"},
                {"water_transparency_image_fade","generic_transparency_image_fade"},
                {"water_refraction_index","generic_refraction_index"},
                {"water_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"water_cutout_opacity","generic_cutout_opacity"},
                {"water_backface_cull","generic_backface_cull"},
                {"water_self_illum_luminance","generic_self_illum_luminance"},
                {"water_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"bump_map_asset","generic_bump_map"},
                {"bump_amount","generic_bump_amount"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"refraction_glossy_samples","generic_refraction_glossy_samples"},
                {"water_refl_depth","generic_refl_depth"},
                {"water_refr_depth","generic_refr_depth"},
                {"common_Tint_toggle","common_Tint_toggle"},
                {"common_Tint_color","common_Tint_color"}
                };
            RevitSchemaMaps.Add("WaterSchema", water);
            // Two keys map to generic_diffuse. The reverse map keeps transmittance_map, the first.
            // With no bump entry, MapName passes the raw generic_bump_map name through for
            // glazing.
            Dictionary<string, string> glass = new Dictionary<string, string>{
                {"glazing_color_by_object","color_by_object"},
                {"transmittance_map","generic_diffuse"},
                {"refr_color","generic_diffuse"},
                {"glazing_diffuse_image_fade","generic_diffuse_image_fade"},
                {"glazing_reflectance","generic_reflectivity_at_0deg"},
                {"glazing_reflectivity_at_90deg","generic_reflectivity_at_90deg"},
                {"glazing_glossiness","generic_glossiness"},
                {"glazing_is_metal","generic_is_metal"},
                {"glazing_transparency","generic_transparency"},
                {"glazing_transparency_image_fade","generic_transparency_image_fade"},
                {"glazing_refraction_index","generic_refraction_index"},
                {"glazing_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"glazing_cutout_opacity","generic_cutout_opacity"},
                {"glazing_backface_cull","generic_backface_cull"},
                {"glazing_self_illum_luminance","generic_self_illum_luminance"},
                {"glazing_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"glazing_reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"glazing_refraction_glossy_samples","generic_refraction_glossy_samples"},
                {"glazing_refl_depth","generic_refl_depth"},
                {"glazing_refr_depth","generic_refr_depth"},
                {"common_Tint_toggle","common_Tint_toggle"},
                {"common_Tint_color","common_Tint_color"}
                };
            RevitSchemaMaps.Add("GlazingSchema", glass);
            // Mirrors take their diffuse colour from mirror_tintcolor. CreateRevitShader then
            // forces reflection to 1.
            Dictionary<string, string> mirror = new Dictionary<string, string>{
                {"mirror_color_by_object","color_by_object"},
                {"mirror_tintcolor","generic_diffuse"},
                {"mirror_diffuse_image_fade","generic_diffuse_image_fade"},
                {"mirror_reflectivity_at_0deg","generic_reflectivity_at_0deg"},
                {"mirror_reflectivity_at_90deg","generic_reflectivity_at_90deg"},
                {"mirror_glossiness","generic_glossiness"},
                {"mirror_is_metal","generic_is_metal"},
                {"mirror_transparency","generic_transparency"},
                {"mirror_transparency_image_fade","generic_transparency_image_fade"},
                {"mirror_refraction_index","generic_refraction_index"},
                {"mirror_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"mirror_cutout_opacity","generic_cutout_opacity"},
                {"mirror_backface_cull","generic_backface_cull"},
                {"mirror_self_illum_luminance","generic_self_illum_luminance"},
                {"mirror_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"mirror_bump_amount","generic_bump_amount"},
                {"mirror_reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"mirror_refraction_glossy_samples","generic_refraction_glossy_samples"},
                {"round_corner_radius_map","generic_roundcorners_radius"},
                {"round_corner_radius_BOF","generic_roundcorners_radius"},
                {"mirror_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"mirror_refl_depth","generic_refl_depth"},
                {"common_Tint_toggle","common_Tint_toggle"},
                {"common_Tint_color","common_Tint_color"}
                };
            RevitSchemaMaps.Add("MirrorSchema", mirror);
            // The ceramic pattern map and amount serve as the bump. round_corner_radius_map wins
            // the reverse lookup over the _BOF variant.
            Dictionary<string, string> ceramic = new Dictionary<string, string>{
                {"ceramic_color_by_object","color_by_object"},
                {"ceramic_color","generic_diffuse"},
                {"ceramic_diffuse_image_fade","generic_diffuse_image_fade"},
                {"reflectivity_at_0deg","generic_reflectivity_at_0deg"},
                {"reflectivity_at_90deg","generic_reflectivity_at_90deg"},
                {"refl_gloss","generic_glossiness"},
                {"ceramic_is_metal","generic_is_metal"},
                {"ceramic_transparency","generic_transparency"},
                {"ceramic_transparency_image_fade","generic_transparency_image_fade"},
                {"ceramic_refraction_index","generic_refraction_index"},
                {"ceramic_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"ceramic_cutout_opacity","generic_cutout_opacity"},
                {"ceramic_backface_cull","generic_backface_cull"},
                {"ceramic_self_illum_luminance","generic_self_illum_luminance"},
                {"ceramic_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"ceramic_pattern_amount","generic_bump_amount"},
                {"ceramic_pattern_map","generic_bump_map"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"ceramic_refraction_glossy_samples","generic_refraction_glossy_samples"},
                {"ceramic_ao_on","generic_ao_on"},
                {"ceramic_ao_samples","generic_ao_samples"},
                {"ceramic_ao_distance","generic_ao_distance"},
                {"ceramic_ao_details","generic_ao_details"},
                {"round_corner_radius_map","generic_roundcorners_radius"},
                {"round_corner_radius_BOF","generic_roundcorners_radius"},
                {"ceramic_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"ceramic_refl_depth","generic_refl_depth"},
                {"common_Tint_toggle","common_Tint_toggle"},
                {"common_Tint_color","common_Tint_color"}
                };
            RevitSchemaMaps.Add("CeramicSchema", ceramic);
            // Reflectance at 0 degrees comes from brdf_0_degree_refl. The same key is used by the
            // masonry, plastic and stone maps.
            Dictionary<string, string> concrete = new Dictionary<string, string>{
                {"concrete_color_by_object","color_by_object"},
                {"concrete_color","generic_diffuse"},
                {"concrete_diffuse_image_fade","generic_diffuse_image_fade"},
                {"brdf_0_degree_refl","generic_reflectivity_at_0deg"},
                {"brdf_90_degree_refl","generic_reflectivity_at_90deg"},
                {"glossiness_asset","generic_glossiness"},
                {"concrete_is_metal","generic_is_metal"},
                {"concrete_transparency","generic_transparency"},
                {"concrete_transparency_image_fade","generic_transparency_image_fade"},
                {"concrete_refraction_index","generic_refraction_index"},
                {"concrete_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"concrete_cutout_opacity","generic_cutout_opacity"},
                {"concrete_backface_cull","generic_backface_cull"},
                {"concrete_self_illum_luminance","generic_self_illum_luminance"},
                {"concrete_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"concrete_bump_amount","generic_bump_amount"},
                {"concrete_bump_map","generic_bump_map"},
                {"concrete_ao_on","generic_ao_on"},
                {"concrete_ao_samples","generic_ao_samples"},
                {"concrete_ao_distance","generic_ao_distance"},
                {"concrete_ao_details","generic_ao_details"},
                {"round_corner_radius_map","generic_roundcorners_radius"},
                {"round_corner_radius_BOF","generic_roundcorners_radius"},
                {"concrete_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"concrete_refl_depth","generic_refl_depth"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"common_Tint_toggle","common_Tint_toggle"},
                {"common_Tint_color","common_Tint_color"}
                };
            RevitSchemaMaps.Add("ConcreteSchema", concrete);
            // Reached when a decal aspect is unwrapped. It is the only map with a key for
            // generic_self_illum_filter_map, and its bump amount key is decApp_bump_ammount.
            Dictionary<string, string> decal = new Dictionary<string, string>{
                {"decApp_color_by_object","color_by_object"},
                {"decApp_diffuse","generic_diffuse"},
                {"decApp_diffuse_image_fade","generic_diffuse_image_fade"},
                {"decApp_reflectivity_at_0deg","generic_reflectivity_at_0deg"},
                {"decApp_reflectivity_at_90deg","generic_reflectivity_at_90deg"},
                {"decApp_glossiness","generic_glossiness"},
                {"decApp_is_metal","generic_is_metal"},
                {"decApp_transparency","generic_transparency"},
                {"decApp_transparency_image_fade","generic_transparency_image_fade"},
                {"decApp_refraction_index","generic_refraction_index"},
                {"decApp_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"decApp_cutout_opacity","generic_cutout_opacity"},
                {"decApp_backface_cull","generic_backface_cull"},
                {"decApp_self_illum_luminance","generic_self_illum_luminance"},
                {"decApp_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"decApp_self_illum_filter_map","generic_self_illum_filter_map"},
                {"decApp_bump_ammount","generic_bump_amount"},
                {"decApp_bump_map","generic_bump_map"},
                {"decApp_reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"decApp_refraction_glossy_samples","generic_refraction_glossy_samples"},
                {"common_Tint_toggle","common_Tint_toggle"},
                {"common_Tint_color","common_Tint_color"}
                };
            RevitSchemaMaps.Add("DecalAppearanceSchema", decal);
            // There is no reflectivity entry, so hardwood reads the raw
            // generic_reflectivity_at_0deg key. The hardwood_finish adjustment is applied later.
            Dictionary<string, string> wood = new Dictionary<string, string>{
                {"hardwood_color_by_object","color_by_object"},
                {"hardwood_color","generic_diffuse"},
                {"hardwood_diffuse_image_fade","generic_diffuse_image_fade"},
                {"glossiness","generic_glossiness"},
                {"hardwood_is_metal","generic_is_metal"},
                {"hardwood_transparency","generic_transparency"},
                {"hardwood_transparency_image_fade","generic_transparency_image_fade"},
                {"hardwood_refraction_index","generic_refraction_index"},
                {"hardwood_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"hardwood_cutout_opacity","generic_cutout_opacity"},
                {"hardwood_backface_cull","generic_backface_cull"},
                {"hardwood_self_illum_luminance","generic_self_illum_luminance"},
                {"hardwood_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"hardwood_imperfections_amount","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"hardwood_refraction_glossy_samples","generic_refraction_glossy_samples"},
                {"hardwood_ao_on","generic_ao_on"},
                {"hardwood_ao_samples","generic_ao_samples"},
                {"hardwood_ao_distance","generic_ao_distance"},
                {"hardwood_ao_details","generic_ao_details"},
                {"round_corner_radius_map","generic_roundcorners_radius"},
                {"round_corner_radius_BOF","generic_roundcorners_radius"},
                {"hardwood_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"hardwood_refl_depth","generic_refl_depth"},
                {"common_Tint_toggle","common_Tint_toggle"},
                {"common_Tint_color","common_Tint_color"}
                };
            RevitSchemaMaps.Add("HardwoodSchema", wood);
            // The masonry pattern height and map act as bump amount and bump map.
            Dictionary<string, string> cmu = new Dictionary<string, string>{
                {"masonrycmu_color_by_object","color_by_object"},
                {"masonrycmu_color","generic_diffuse"},
                {"masonrycmu_diffuse_image_fade","generic_diffuse_image_fade"},
                {"brdf_0_degree_refl","generic_reflectivity_at_0deg"},
                {"masonrycmu_reflectivity_at_90deg","generic_reflectivity_at_90deg"},
                {"refl_gloss","generic_glossiness"},
                {"masonrycmu_is_metal","generic_is_metal"},
                {"masonrycmu_transparency","generic_transparency"},
                {"masonrycmu_transparency_image_fade","generic_transparency_image_fade"},
                {"masonrycmu_refraction_index","generic_refraction_index"},
                {"masonrycmu_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"masonrycmu_cutout_opacity","generic_cutout_opacity"},
                {"masonrycmu_backface_cull","generic_backface_cull"},
                {"masonrycmu_self_illum_luminance","generic_self_illum_luminance"},
                {"masonrycmu_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"masonrycmu_pattern_height","generic_bump_amount"},
                {"masonrycmu_pattern_map","generic_bump_map"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"masonrycmu_refraction_glossy_samples","generic_refraction_glossy_samples"},
                {"masonrycmu_ao_on","generic_ao_on"},
                {"masonrycmu_ao_samples","generic_ao_samples"},
                {"masonrycmu_ao_distance","generic_ao_distance"},
                {"masonrycmu_ao_details","generic_ao_details"},
                {"round_corner_radius_map","generic_roundcorners_radius"},
                {"round_corner_radius_BOF","generic_roundcorners_radius"},
                {"masonrycmu_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"masonrycmu_refl_depth","generic_refl_depth"},
                {"common_Tint_toggle","common_Tint_toggle"},
                {"common_Tint_color","common_Tint_color"}
                };
            RevitSchemaMaps.Add("MasonryCMUSchema", cmu);
            // diffuse_color wins over diffuse_asset, and reflectivity_at_0deg wins over its _asset
            // variant, in the reverse map. The metal_type presets read unmapped keys.
            Dictionary<string, string> metal = new Dictionary<string, string>{
                {"metal_color_by_object","color_by_object"},
                {"diffuse_color","generic_diffuse"},
                {"diffuse_asset","generic_diffuse"},
                {"metal_diffuse_image_fade","generic_diffuse_image_fade"},
                {"reflectivity_at_0deg","generic_reflectivity_at_0deg"},
                {"reflectivity_at_0deg_asset","generic_reflectivity_at_0deg"},
                {"metal_reflectivity_at_90deg","generic_reflectivity_at_90deg"},
                {"refl_gloss","generic_glossiness"},
                {"is_metal","generic_is_metal"},
                {"metal_transparency","generic_transparency"},
                {"metal_transparency_image_fade","generic_transparency_image_fade"},
                {"metal_refraction_index","generic_refraction_index"},
                {"metal_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"cutout_opacity_asset","generic_cutout_opacity"},
                {"metal_backface_cull","generic_backface_cull"},
                {"metal_self_illum_luminance","generic_self_illum_luminance"},
                {"metal_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"metal_pattern_height","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"metal_refraction_glossy_samples","generic_refraction_glossy_samples"},
                {"metal_ao_on","generic_ao_on"},
                {"metal_ao_samples","generic_ao_samples"},
                {"metal_ao_distance","generic_ao_distance"},
                {"metal_ao_details","generic_ao_details"},
                {"round_corner_radius_map","generic_roundcorners_radius"},
                {"round_corner_radius_BOF","generic_roundcorners_radius"},
                {"metal_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"metal_refl_depth","generic_refl_depth"},
                {"common_Tint_toggle","common_Tint_toggle"},
                {"common_Tint_color","common_Tint_color"}
                };
            RevitSchemaMaps.Add("MetalSchema", metal);
            // metallicpaint_base_color is listed before diffuse, so it is the key used for the
            // diffuse colour.
            Dictionary<string, string> paint = new Dictionary<string, string>{
                {"metallicpaint_pearl_color_by_object","color_by_object"},
                {"metallicpaint_base_color","generic_diffuse"},
                {"diffuse","generic_diffuse"},
                {"metallicpaint_diffuse_image_fade","generic_diffuse_image_fade"},
                {"reflectivity_at_0deg","generic_reflectivity_at_0deg"},
                {"reflectivity_at_90deg","generic_reflectivity_at_90deg"},
                {"glossiness","generic_glossiness"},
                {"metallicpaint_is_metal","generic_is_metal"},
                {"metallicpaint_transparency","generic_transparency"},
                {"metallicpaint_transparency_image_fade","generic_transparency_image_fade"},
                {"metallicpaint_pearl_ior","generic_refraction_index"},
                {"metallicpaint_cutout_opacity","generic_cutout_opacity"},
                {"metallicpaint_backface_cull","generic_backface_cull"},
                {"metallicpaint_self_illum_luminance","generic_self_illum_luminance"},
                {"metallicpaint_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"metallicpaint_reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"metallicpaint_refraction_glossy_samples","generic_refraction_glossy_samples"},
                {"metallicpaint_ao_on","generic_ao_on"},
                {"metallicpaint_ao_samples","generic_ao_samples"},
                {"metallicpaint_ao_distance","generic_ao_distance"},
                {"metallicpaint_ao_details","generic_ao_details"},
                {"round_corner_radius_map","generic_roundcorners_radius"},
                {"round_corner_radius_BOF","generic_roundcorners_radius"},
                {"metallicpaint_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"metallicpaint_refl_depth","generic_refl_depth"},
                {"common_Tint_toggle","common_Tint_toggle"},
                {"common_Tint_color","common_Tint_color"}
                };
            RevitSchemaMaps.Add("MetallicPaintSchema", paint);
            // Glossiness comes from refr_gloss, and transparency from the bare transparency key,
            // which the water and Prism transparent maps also use.
            Dictionary<string, string> plastic = new Dictionary<string, string>{
                {"plasticvinyl_color_by_object","color_by_object"},
                {"plasticvinyl_color","generic_diffuse"},
                {"plasticvinyl_diffuse_image_fade","generic_diffuse_image_fade"},
                {"brdf_0_degree_refl","generic_reflectivity_at_0deg"},
                {"plasticvinyl_reflectivity_at_90deg","generic_reflectivity_at_90deg"},
                {"refr_gloss","generic_glossiness"},
                {"plasticvinyl_is_metal","generic_is_metal"},
                {"transparency","generic_transparency"},
                {"plasticvinyl_transparency_image_fade","generic_transparency_image_fade"},
                {"plasticvinyl_refraction_index","generic_refraction_index"},
                {"refr_translucency","generic_refraction_translucency_weight"},
                {"plasticvinyl_cutout_opacity","generic_cutout_opacity"},
                {"plasticvinyl_backface_cull","generic_backface_cull"},
                {"plasticvinyl_self_illum_luminance","generic_self_illum_luminance"},
                {"plasticvinyl_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map","generic_bump_map"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"refraction_glossy_samples","generic_refraction_glossy_samples"},
                {"plasticvinyl_ao_on","generic_ao_on"},
                {"plasticvinyl_ao_samples","generic_ao_samples"},
                {"plasticvinyl_ao_distance","generic_ao_distance"},
                {"plasticvinyl_ao_details","generic_ao_details"},
                {"round_corner_radius_map","generic_roundcorners_radius"},
                {"round_corner_radius_BOF","generic_roundcorners_radius"},
                {"plasticvinyl_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"plasticvinyl_refl_depth","generic_refl_depth"},
                {"plasticvinyl_refr_depth","generic_refr_depth"},
                {"common_Tint_toggle","common_Tint_toggle"},
                {"common_Tint_color","common_Tint_color"}
                };
            RevitSchemaMaps.Add("PlasticVinylSchema", plastic);
            // The four Prism maps rename only the tint toggle, not the tint colour. diffuse_map is
            // listed before diffuse_color, so the reverse lookup reads diffuse_map.
            Dictionary<string, string> prism2 = new Dictionary<string, string>{
                {"prism_layered_color_by_object","color_by_object"},
                {"diffuse_map","generic_diffuse"},
                {"diffuse_color","generic_diffuse"},
                {"diffuse_image_fade","generic_diffuse_image_fade"},
                {"reflectivity_normal","generic_reflectivity_at_0deg"},
                {"prism_layered_reflectivity_at_90deg","generic_reflectivity_at_90deg"},
                {"glossiness","generic_glossiness"},
                {"prism_layered_is_metal","generic_is_metal"},
                {"prism_layered_transparency","generic_transparency"},
                {"prism_layered_transparency_image_fade","generic_transparency_image_fade"},
                {"prism_layered_refraction_index","generic_refraction_index"},
                {"prism_layered_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"cutout_opacity_map","generic_cutout_opacity"},
                {"prism_layered_backface_cull","generic_backface_cull"},
                {"prism_layered_self_illum_luminance","generic_self_illum_luminance"},
                {"prism_layered_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"prism_layered_common_Tint_toggle","common_Tint_toggle"}
                };
            RevitSchemaMaps.Add("PrismLayeredSchema", prism2);
            // Same layout as the layered Prism map, with prism_metal_ prefixes for the
            // schema-specific keys.
            Dictionary<string, string> prism = new Dictionary<string, string>{
                {"prism_metal_color_by_object","color_by_object"},
                {"diffuse_map","generic_diffuse"},
                {"diffuse_color","generic_diffuse"},
                {"diffuse_image_fade","generic_diffuse_image_fade"},
                {"reflectivity_normal","generic_reflectivity_at_0deg"},
                {"prism_metal_reflectivity_at_90deg","generic_reflectivity_at_90deg"},
                {"glossiness","generic_glossiness"},
                {"prism_metal_is_metal","generic_is_metal"},
                {"prism_metal_transparency","generic_transparency"},
                {"prism_metal_transparency_image_fade","generic_transparency_image_fade"},
                {"prism_metal_refraction_index","generic_refraction_index"},
                {"prism_metal_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"cutout_opacity_map","generic_cutout_opacity"},
                {"prism_metal_backface_cull","generic_backface_cull"},
                {"prism_metal_self_illum_luminance","generic_self_illum_luminance"},
                {"prism_metal_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"prism_metal_common_Tint_toggle","common_Tint_toggle"}
                };
            RevitSchemaMaps.Add("PrismMetalSchema", prism);
            // The albedo and f0 keys supply the diffuse colour and the reflectance at 0 degrees.
            Dictionary<string, string> prism3 = new Dictionary<string, string>{
                {"prism_opaque_color_by_object","color_by_object"},
                {"opaque_albedo","generic_diffuse"},
                {"prism_opaque_diffuse_image_fade","generic_diffuse_image_fade"},
                {"opaque_f0","generic_reflectivity_at_0deg"},
                {"prism_opaque_reflectivity_at_90deg","generic_reflectivity_at_90deg"},
                {"glossiness","generic_glossiness"},
                {"prism_opaque_is_metal","generic_is_metal"},
                {"prism_opaque_transparency","generic_transparency"},
                {"prism_opaque_transparency_image_fade","generic_transparency_image_fade"},
                {"prism_opaque_refraction_index","generic_refraction_index"},
                {"prism_opaque_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"cutout_opacity_map","generic_cutout_opacity"},
                {"prism_opaque_backface_cull","generic_backface_cull"},
                {"prism_opaque_self_illum_luminance","generic_self_illum_luminance"},
                {"prism_opaque_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"prism_opaque_common_Tint_toggle","common_Tint_toggle"}
                };
            RevitSchemaMaps.Add("PrismOpaqueSchema", prism3);
            // This schema is forced transparent, and its opacity is clamped to at least 0.1
            // instead of being remapped.
            Dictionary<string, string> prism4 = new Dictionary<string, string>{
                {"prism_transparent_color_by_object","color_by_object"},
                {"transparent_color","generic_diffuse"},
                {"prism_transparent_diffuse_image_fade","generic_diffuse_image_fade"},
                {"prism_transparent_reflectivity_at_0deg","generic_reflectivity_at_0deg"},
                {"prism_transparent_reflectivity_at_90deg","generic_reflectivity_at_90deg"},
                {"glossiness","generic_glossiness"},
                {"prism_transparent_is_metal","generic_is_metal"},
                {"transparency","generic_transparency"},
                {"prism_transparent_transparency_image_fade","generic_transparency_image_fade"},
                {"transparent_ior","generic_refraction_index"},
                {"prism_transparent_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"cutout_opacity_map","generic_cutout_opacity"},
                {"prism_transparent_backface_cull","generic_backface_cull"},
                {"prism_transparent_self_illum_luminance","generic_self_illum_luminance"},
                {"prism_transparent_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"prism_transparent_common_Tint_toggle","common_Tint_toggle"}
                };
            RevitSchemaMaps.Add("PrismTransparentSchema", prism4);
            // The custom transmittance colour wins over diffuse_color, and solidglass_bump_map
            // wins over bump_map_asset. Solid glass also gets the ReflectByAngle value.
            Dictionary<string, string> solid = new Dictionary<string, string>{
                {"solidglass_color_by_object","color_by_object"},
                {"solidglass_transmittance_custom_color","generic_diffuse"},
                {"diffuse_color","generic_diffuse"},
                {"solidglass_diffuse_image_fade","generic_diffuse_image_fade"},
                {"solidglass_reflectance","generic_reflectivity_at_0deg"},
                {"solidglass_glossiness","generic_glossiness"},
                {"solidglass_is_metal","generic_is_metal"},
                {"solidglass_transparency","generic_transparency"},
                {"solidglass_transparency_image_fade","generic_transparency_image_fade"},
                {"solidglass_refr_ior","generic_refraction_index"},
                {"solidglass_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"solidglass_cutout_opacity","generic_cutout_opacity"},
                {"solidglass_backface_cull","generic_backface_cull"},
                {"solidglass_self_illum_luminance","generic_self_illum_luminance"},
                {"solidglass_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"solidglass_bump_amount","generic_bump_amount"},
                {"solidglass_bump_map","generic_bump_map"},
                {"bump_map_asset","generic_bump_map"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"refraction_glossy_samples","generic_refraction_glossy_samples"},
                {"round_corner_radius_map","generic_roundcorners_radius"},
                {"round_corner_radius_BOF","generic_roundcorners_radius"},
                {"solidglass_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"solidglass_refl_depth","generic_refl_depth"},
                {"solidglass_refr_depth","generic_refr_depth"},
                {"common_Tint_toggle","common_Tint_toggle"},
                {"common_Tint_color","common_Tint_color"}
                };
            RevitSchemaMaps.Add("SolidGlassSchema", solid);
            // Stone shares brdf_0_degree_refl and refl_gloss with the masonry and concrete maps.
            Dictionary<string, string> stone = new Dictionary<string, string>{
                {"stone_color_by_object","color_by_object"},
                {"stone_color","generic_diffuse"},
                {"stone_diffuse_image_fade","generic_diffuse_image_fade"},
                {"brdf_0_degree_refl","generic_reflectivity_at_0deg"},
                {"stone_reflectivity_at_90deg","generic_reflectivity_at_90deg"},
                {"refl_gloss","generic_glossiness"},
                {"stone_is_metal","generic_is_metal"},
                {"stone_transparency","generic_transparency"},
                {"stone_transparency_image_fade","generic_transparency_image_fade"},
                {"stone_refraction_index","generic_refraction_index"},
                {"stone_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"stone_cutout_opacity","generic_cutout_opacity"},
                {"stone_backface_cull","generic_backface_cull"},
                {"stone_self_illum_luminance","generic_self_illum_luminance"},
                {"stone_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map","generic_bump_map"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"stone_refraction_glossy_samples","generic_refraction_glossy_samples"},
                {"stone_ao_on","generic_ao_on"},
                {"stone_ao_samples","generic_ao_samples"},
                {"stone_ao_distance","generic_ao_distance"},
                {"stone_ao_details","generic_ao_details"},
                {"round_corner_radius_map","generic_roundcorners_radius"},
                {"round_corner_radius_BOF","generic_roundcorners_radius"},
                {"stone_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"stone_refl_depth","generic_refl_depth"},
                {"common_Tint_toggle","common_Tint_toggle"},
                {"common_Tint_color","common_Tint_color"}
                };
            RevitSchemaMaps.Add("StoneSchema", stone);
            // Wall paint uses the capitalised Refl_0_deg and Refl_90_deg keys for reflectance.
            Dictionary<string, string> wall = new Dictionary<string, string>{
                {"wallpaint_color_by_object","color_by_object"},
                {"wallpaint_color","generic_diffuse"},
                {"wallpaint_diffuse_image_fade","generic_diffuse_image_fade"},
                {"Refl_0_deg","generic_reflectivity_at_0deg"},
                {"Refl_90_deg","generic_reflectivity_at_90deg"},
                {"refl_gloss","generic_glossiness"},
                {"wallpaint_is_metal","generic_is_metal"},
                {"wallpaint_transparency","generic_transparency"},
                {"wallpaint_transparency_image_fade","generic_transparency_image_fade"},
                {"wallpaint_refraction_index","generic_refraction_index"},
                {"wallpaint_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"wallpaint_cutout_opacity","generic_cutout_opacity"},
                {"wallpaint_backface_cull","generic_backface_cull"},
                {"wallpaint_self_illum_luminance","generic_self_illum_luminance"},
                {"wallpaint_self_illum_color_temperature","generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"wallpaint_reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"wallpaint_refraction_glossy_samples","generic_refraction_glossy_samples"},
                {"wallpaint_ao_on","generic_ao_on"},
                {"wallpaint_ao_samples","generic_ao_samples"},
                {"wallpaint_ao_distance","generic_ao_distance"},
                {"wallpaint_ao_details","generic_ao_details"},
                {"round_corner_radius_map","generic_roundcorners_radius"},
                {"round_corner_radius_BOF","generic_roundcorners_radius"},
                {"wallpaint_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"wallpaint_refl_depth","generic_refl_depth"},
                {"common_Tint_toggle","common_Tint_toggle"},
                {"common_Tint_color","common_Tint_color"}
                };
            RevitSchemaMaps.Add("WallPaintSchema", wall);

            // Every schema gets a reverse entry, so ContainsKey on the reverse maps fails only for
            // schema names never added, such as GenericSchema.
            foreach (var x in RevitSchemaMaps)
            {
                Dictionary<string, string> r = new Dictionary<string, string>();
                foreach (var v in x.Value)
                {
                    // When several keys map to one generic name, only the first in the initializer
                    // is kept, so the later aliases are never looked up.
                    if (!r.ContainsKey(v.Value))
                        r.Add(v.Value, v.Key);
                }

                // The indexer replaces any previous entry, so this step can run again without
                // throwing.
                RevitSchemaMapsRev[x.Key] = r;
            }
        }
    }
}
