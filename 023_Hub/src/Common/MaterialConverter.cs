/*
 * Converts serialized material descriptions from several authoring sources into the renderer's
 * Material objects. The static entry points derive a hashed GUID for the material, create one
 * shared converter on first use, and pass a MaterialDataContainer to the instance method, which
 * picks one Create...Shader routine by source type. Each routine reads its JSON through tolerant
 * getters that return defaults and log instead of throwing, then fills color, opacity, blend mode,
 * textures and reflection values. Revit data also goes through schema-name maps built on first use
 * and a recursive texture parser that writes tiling and UV transforms into texture names. Failures
 * are logged, and a Material carrying its ID is returned anyway.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.IMF
{
    /// <summary>
    /// Holds the per-source conversion routines and the Revit schema tables. State lives on one
    /// shared instance: the schema maps, built once, and currentlyConvertingId, which is
    /// overwritten on every conversion.
    /// </summary>
    public class MaterialConverter
    {
        /// <summary>
        /// Created by whichever static entry point runs first and reused afterwards, so its schema
        /// maps and currentlyConvertingId are shared by all conversions that go through it.
        /// </summary>
        static MaterialConverter Instance = null;

        /// <summary>
        /// Prefix written before the image name and before each directive that the Revit texture
        /// parser appends to it. For example, "brick.png" becomes "-F__brick.png", and further
        /// "-F__tran ..." or "-F__tile ..." segments may follow.
        /// </summary>
        public static string TextureFilenameSeparator = "-F__";

        /// <summary>
        /// Optional sinks for diagnostic text. While they are null, DebugLog and DebugLogWarning
        /// drop their messages without error.
        /// </summary>
        public static Action<string> DebugLogCallback = null;
        public static Action<string> DebugLogWarningCallback = null;
        
        /// <summary>
        /// Intermediate result of Revit texture parsing. Scale and offset are first read as
        /// real-world sizes. At the outermost parse level invertScale turns them into repeat
        /// counts. imageName can gather separator directives, while fileName keeps the bare image
        /// file name.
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
        
        /// <summary>
        /// One Rhino texture slot as filled by GetRhinoTexture, which gives repeat 1, offset 0,
        /// rotation 0 and alpha 1 for any key that is absent.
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
        /// One OBJ texture slot as filled by GetObjTexture. Scale defaults to one and OriginOffset
        /// to zero when the key is missing or is not a three-entry array.
        /// </summary>
        private class ObjTextureInfo
        {
            public string Filename;
            public float BumpMultiplier;
            public float TextureResolution;
            public Vec3 OriginOffset;
            public Vec3 Scale;
        }

        /// <summary>
        /// Per schema name, a map from schema-specific Revit property name to generic name.
        /// CreateSchemaMaps builds it and derives the reverse maps from it.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> RevitSchemaMaps;
        /// <summary>
        /// Per schema name, a map from generic name, such as generic_diffuse, to the first
        /// schema-specific name declared for it. MapName looks names up here, and CreateRevitShader
        /// treats a null value as the cue to build both tables.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> RevitSchemaMapsRev;
        
        /// <summary>
        /// Main entry point for a serialized IMF version 7+ material.
        /// </summary>
        public static Material GetMaterialFromMaterialJson(
            JObject json,
            int materialId = -1,
            bool assignRawJson = false,
            Guid? projectId = null)
        {
            // The shared instance is created on the first call through either static entry point,
            // so the schema maps hang off a single object for all later conversions.
            if (Instance == null)
            {
                Instance = new MaterialConverter();
            }

            // With a project ID, the hashed GUID comes from both the project and the numeric
            // material ID. Without one it comes from the material ID alone. materialId defaults to
            // -1, so callers that omit it all hash the string "-1".
            Guid matId = projectId.HasValue ?
                    Utils.GetMaterialHashedGuid(projectId.Value, materialId.ToString()) :
                    Utils.GetMaterialHashedGuid(materialId.ToString());

            // The material is created with its ID before any parsing, so the caller still gets an
            // identified material if something below throws.
            Material outMaterial = new Material { Id = matId };

            // The casts below throw on an unexpected layout. For example, JSON without a Source
            // key gives null for json["Source"], and indexing that null for "Version" throws. The
            // catch below logs this and the bare material is returned.
            try
            {
                // parsing doesn't know about our newer format, so let's check the type here
                MaterialDataContainer matContainer = new MaterialDataContainer
                {
                    Name = (string)json["Name"],
                    Data = (JObject)json["Data"],
                    Version =  (string)json["Source"]["Version"],
                    Type = Utils.GetSourceType((string)json["Source"]["Type"])
                };                
                
                // Fills outMaterial in place according to the container's source type. The
                // transparency flag is produced by the instance overload and not passed on from
                // here.
                Instance.ConvertMaterialContainerToMaterial(matContainer, materialId, outMaterial, out bool isTransparent);

                // The id we receive here may not be the hashed GUID, so just set it again here
                outMaterial.Id = matId;

                // RawJson is a fresh serialization of the parsed object, so its formatting follows
                // Json.Net output rather than the caller's original text.
                if (assignRawJson)
                {
                    outMaterial.RawJson = JsonConvert.SerializeObject(json);
                }
            }
            catch (Exception ex)
            {
                // Errors end here after logging. The caller always receives a Material, which may
                // hold only its ID and whatever the shader routine set before the failure.
                Logger.LogError($"[GetMaterialFromMaterialJson] Unable to convert material. {ex}");
            }

            return outMaterial;
        }

        /// <summary>
        /// Same flow as GetMaterialFromMaterialJson for a container that is already parsed. The
        /// optional rawJson string is stored as given instead of being produced by serialization.
        /// </summary>
        public static Material ConvertMaterialContainerToMaterial(
            MaterialDataContainer matContainer,
            int materialId,
            string rawJson = null,
            Guid? projectId = null)
        {
            if (Instance == null)
            {
                Instance = new MaterialConverter();
            }
            
            Guid matId = projectId.HasValue ?
                    Utils.GetMaterialHashedGuid(projectId.Value, materialId.ToString()) :
                    Utils.GetMaterialHashedGuid(materialId.ToString());

            Material outMaterial = new Material { Id = matId };

            try
            {
                // Same instance conversion as the JSON entry point. It may overwrite Id, which is
                // why the hashed GUID is assigned again afterwards.
                Instance.ConvertMaterialContainerToMaterial(matContainer, materialId, outMaterial, out bool isTransparent);

                // The id we receive here may not be the hashed GUID, so just set it again here
                outMaterial.Id = matId;

                // A null rawJson leaves RawJson at whatever the new Material holds by default.
                if (rawJson != null)
                {
                    outMaterial.RawJson = rawJson;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError($"[ConvertMaterialContainerToMaterial] Unable to convert material. {ex}");
            }

            return outMaterial;
        }

        /// <summary>
        /// Simple wrapper of Json.Net deserializer.
        /// </summary>
        public static JObject DeserializeJson(string json)
        {
            return JsonConvert.DeserializeObject<JObject>(json);
        }
        
        /// <summary>
        /// Manually generates a RawJson string for a material from a source Type, ID, Name version and Data.
        ///
        /// This wrapper simply creates a JObject (from Json.Net) with known keys and passes that to
        /// JsonConvert.SerializeObject.
        /// 
        /// It's still a bit of a hack though since we avoid using an intermediate "JSONMaterial" data type
        /// which must exist somewhere outside this library (IMF); for example, the LoaderCore or WelmeTor apps.
        /// I thought using ANY local variables defined in IMF would be too risky though.
        /// </summary>
        public static string GenerateRawJson(SourceType type, int materialId, string name, string sourceVersion, JObject data)
        {
            // The top-level Version records the executing assembly's version, while Source.Version
            // records the authoring tool's version. GetMaterialFromMaterialJson reads Name, Data,
            // Source.Version and Source.Type back from this same layout.
            JObject rawObj = new JObject {
                ["Source"] = new JObject{ ["Type"] = new JValue(type.ToString()), ["Version"] = new JValue(sourceVersion) },
                ["Name"] = new JValue(name),
                ["Id"] = new JValue(materialId),
                ["Version"] = new JValue(Assembly.GetExecutingAssembly().GetName().Version.ToString()),
                ["Data"] = data
            };

            return JsonConvert.SerializeObject(rawObj);
        }

        /// <summary>
        /// Forwards material data to appropriate shader helpers for each shader type encountered while flattening the material tree.
        /// </summary>   
        public void ConvertMaterialContainerToMaterial(
            MaterialDataContainer m,
            int id,
            Material outMaterial,
            out bool isTransparent)
        {
            // Kept on the instance so that log messages deep inside the Revit texture parser can
            // name the material. It keeps this value after the call returns.
            currentlyConvertingId = id;
            // Stays false on the null-container path and for a source type that matches no branch
            // below. In that case outMaterial is returned exactly as it came in.
            isTransparent = false;

            // A missing container still yields a dark, opaque Generic material named after the ID.
            // For example, id 42 gives the name "null (fallback) 42".
            if (m == null)
            {
                outMaterial.Init(BlendModePortable.Opaque);
                outMaterial.Color = new Color(0.05f, 0.05f, 0.05f, 1.0f);
                outMaterial.ConceptualColor = outMaterial.Color;
                outMaterial.MaterialSource = SourceType.Generic;
                outMaterial.Name = "null (fallback) " + id;

                DebugLogWarning("WARNING: Material " + id + " not found in ConvertMaterialToMaterial()");
                return;
            }
            
            // Each branch fills the material and then rebuilds its name as the ID, the container
            // name, and the name set by the routine unless that name is "<Unnamed>". For example,
            // id 7, container "Brick" and routine name "(MetalSchema)" give "7 Brick
            // (MetalSchema)".
            if (m.Type == SourceType.FBX)
            {
                CreateFBXShader(outMaterial, m.Data, id, out isTransparent);
                // When a shader routine catches an exception, it stores the message in Name, so
                // the message ends up in the final name after the container name.
                outMaterial.Name = id + " " + m.Name + (string.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
            }
            else if (m.Type == SourceType.Obj)
            {
                CreateObjShader(outMaterial, m.Data, id, out isTransparent);
                outMaterial.Name = id + " " + m.Name + (string.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
            }
            else if (m.Type == SourceType.Rhino)
            {
                CreateRhinoShader(outMaterial, m.Data, id, out isTransparent);
                outMaterial.Name = id + " " + m.Name + (string.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
            }
            else if (m.Type == SourceType.Navisworks)
            {
                CreateNavisWorksShader(outMaterial, m.Data, id, out isTransparent);
                outMaterial.Name = id + " " + m.Name + (string.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
            }
            else if (m.Type == SourceType.ArchiCAD)
            {
                CreateArchiCADShader(outMaterial, m.Data, id, out isTransparent);
                outMaterial.Name = id + " " + m.Name + (string.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
            }
            else if (m.Type == SourceType.Revit)
            {
                // CreateRevitShader leaves the name as the schema in parentheses on its main path.
                // The branch then builds the full name before trimming the texture names below.
                CreateRevitShader(outMaterial, m.Data, id, out isTransparent);
                outMaterial.Name = id + " " + m.Name + (string.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);

                // remove second texture channel marker (if any)
                // This is hacky but it doesn't work unless it is done after name is assigned
                // to the material in the line immediately above this comment
                if (outMaterial.BumpMap != null && !string.IsNullOrEmpty(outMaterial.BumpMap.TextureName)
                    && outMaterial.BumpMap.TextureName.Contains("|"))
                {
                    // Texture names may carry a second channel after a '|'. Only the text before
                    // the first '|' is kept, so "a.png|b.png" becomes "a.png". The file name is
                    // split the same way and stays whole if it has no '|'.
                    outMaterial.BumpMap.TextureName = outMaterial.BumpMap.TextureName.Split('|')[0];
                    outMaterial.BumpMap.TextureFileName = outMaterial.BumpMap.TextureFileName.Split('|')[0];
                }

                // Same trimming for the main texture. MainTex may have been rebuilt from a
                // transparency or perforation map, and its name passes through here as well.
                if (outMaterial.MainTex != null && !string.IsNullOrEmpty(outMaterial.MainTex.TextureName)
                    && outMaterial.MainTex.TextureName.Contains("|"))
                {
                    outMaterial.MainTex.TextureName = outMaterial.MainTex.TextureName.Split('|')[0];
                    outMaterial.MainTex.TextureFileName = outMaterial.MainTex.TextureFileName.Split('|')[0];
                }
            }
            else if (m.Type == SourceType.SketchUp)
            {
                // The SketchUp and Generic routines take no ID. Their final names are built the
                // same way as for the other sources.
                CreateSketchUpShader(outMaterial, m.Data, out isTransparent);
                outMaterial.Name = id + " " + m.Name + (string.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
            }
            else if (m.Type == SourceType.Generic)
            {
                CreateGenericShader(outMaterial, m.Data, out isTransparent);
                outMaterial.Name = id + " " + m.Name + (string.Equals(outMaterial.Name, "<Unnamed>") ? "" : " " + outMaterial.Name);
            }
        }

        /// <summary>
        /// Float wrapper over Math.Pow, used for the gamma curves. A negative base with a
        /// fractional exponent gives NaN, which the color code passes straight through.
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
        /// Returns mi when v is below it and ma when v is above it. A NaN v fails both comparisons
        /// and is returned unchanged.
        /// </summary>
        private static float Clamp(float v, float mi, float ma)
        {
            if (v < mi)
            {
                return mi;
            }
            else if (v > ma)
            {
                return ma;
            }
            return v;
        }

        private static float Clamp01(float f)
        {
            return Clamp(f, 0, 1);
        }

        private static void DebugLog(string v)
        {
            if (DebugLogCallback != null)
            {
                DebugLogCallback(v);
            }
        }

        private static void DebugLogWarning(string v)
        {
            if (DebugLogWarningCallback != null)
            {
                DebugLogWarningCallback(v);
            }
        }
            
        /// <summary>
        /// Transparent maps to Fade and everything else to Opaque. The cutout mode is chosen
        /// separately by the routines that use one.
        /// </summary>
        public static BlendModePortable BlendModeFromTransparent(bool transparent)
        {
            return transparent ? BlendModePortable.Fade : BlendModePortable.Opaque;
        }
            
        /// <summary>
        /// Linear ramp from 0 at a to 1 at b, held at 0 below a and at 1 above b. It expects a &lt;
        /// b. For example, Linstep(60, 100, 80) = 20 / 40 = 0.5.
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
        /// Translates a generic name into the schema-specific key through a reverse map. A null map
        /// or an unknown name returns the name unchanged, so the generic key is then looked up
        /// directly in the JSON.
        /// </summary>
        private string MapName(Dictionary<string, string> map, string name)
        {
            if (map != null && map.ContainsKey(name))
            {
                return map[name];
            }
            return name;
        }
            
        /// <summary>
        /// Decodes sRGB bytes with a plain 2.2 power rather than the piecewise sRGB curve. For
        /// example, 128 gives (128/255)^2.2 ≈ 0.22. Alpha is always 1.
        /// </summary>
        private Color sRGBToLinear(int r, int g, int b)
        {
            return new Color(
                    Pow(r / (float)255, 2.2f), 
                    Pow(g / (float)255, 2.2f), 
                    Pow(b / (float)255, 2.2f), 
                    1.0f);
        }

        /// <summary>
        /// Gate used by every getter below. It is true only when m has values, the name is
        /// non-empty, and the named token exists and itself has child values. A JSON object or a
        /// non-empty array passes. A bare number, string or boolean has no children and does not
        /// pass.
        /// </summary>
        private static bool ValidProperty(JObject m, string name)
        {
            if (m == null || !m.HasValues || string.IsNullOrEmpty(name) || !m.TryGetValue(name, out JToken val) || val == null || !val.HasValues)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Revit properties are objects whose payload sits under "Value". The cast runs only when
        /// both the property and its Value pass ValidProperty. Otherwise, or when the cast throws,
        /// the fallback is returned and the exception is logged through DebugLog.
        /// </summary>
        private static string GetRevitString(JObject m, string name, string fallback)
        {
            var val = fallback;
            try
            {
                if (ValidProperty(m, name) && (JObject)m[name] != null && ValidProperty((JObject)m[name], "Value"))
                {
                    val = (string)m[name]["Value"];
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetRevitString() Exception " +  name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return val;
        }

        /// <summary>
        /// Like GetRevitString, but it also requires the property to be a JObject before casting. A
        /// non-object property then falls through to the fallback without an exception.
        /// </summary>
        private static float GetRevitFloat(JObject m, string name, float fallback)
        {
            var val = fallback;
            try
            {
                if (ValidProperty(m, name) && m[name] is JObject && ValidProperty((JObject)m[name], "Value"))
                {
                    val = (float)m[name]["Value"];
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetRevitFloat() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return val;
        }

        /// <summary>
        /// Getter for plain keys, without the Value wrapper. It casts only after ValidProperty
        /// accepts the token. A cast that throws is logged and yields the fallback.
        /// </summary>
        private static float GetFloat(JObject m, string name, float fallback)
        {
            var val = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    val = (float)m[name];
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetFloat() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return val;
        }

        /// <summary>
        /// Same pattern as GetFloat for booleans. The fallback covers absent keys, tokens rejected
        /// by ValidProperty and failed casts.
        /// </summary>
        private static bool GetBool(JObject m, string name, bool fallback)
        {
            var val = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    val = (bool)m[name];
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetBool() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return val;
        }

        /// <summary>
        /// Same pattern as GetFloat for strings, with the same fallback rules.
        /// </summary>
        private static string GetString(JObject m, string name, string fallback)
        {
            var val = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    val = (string)m[name];
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetString() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return val;
        }

        /// <summary>
        /// Reads a color stored as an object with red, green, blue and alpha keys. Each channel
        /// defaults to 1 and is multiplied by premul, so premul 1/255 turns 0–255 components into
        /// 0–1, alpha included. No gamma is applied. When the object is absent the fallback is
        /// returned.
        /// </summary>
        private static Color GetColorWithLabels(JObject m, string name, Color fallback, float premul = 1.0f)
        {
            var val = fallback;
            try
            {
                // returns an Color ARGB container
                var o = ValidProperty(m, name) ? (JObject)m[name] : null;
                if (o != null)
                {
                    val.R = GetFloat(o, "red", 1.0f) * premul;
                    val.G = GetFloat(o, "green", 1.0f) * premul;
                    val.B = GetFloat(o, "blue", 1.0f) * premul;
                    val.A = GetFloat(o, "alpha", 1.0f) * premul;
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetColorWithLabels() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return val;
        }

        /// <summary>
        /// Array form. Three entries give an opaque color, and any other count goes through AsVec4.
        /// Each RGB channel is scaled by premul and then raised to 1/gamma. Alpha is only scaled.
        /// With gamma 2.2 a value of 0.5 becomes about 0.73. Callers that pass gamma 1 only
        /// rescale, so premul 1/255 maps [255, 128, 0] to (1, 0.502, 0, 1).
        /// </summary>
        private static Color GetColor(JObject m, string name, Color fallback, float premul = 1.0f, float gamma = 2.2f)
        {
            var val = fallback;
            try
            {
                if (ValidProperty(m, name) && (m[name] is JArray))
                {
                    JArray o = (JArray)m[name];
                    if (o.Count == 3)
                    {
                        var tempVal = o.AsVec3();
                        val = new Color(
                            Pow(tempVal.X * premul, 1.0f / gamma),
                            Pow(tempVal.Y * premul, 1.0f / gamma),
                            Pow(tempVal.Z * premul, 1.0f / gamma),
                            1.0f);
                    }
                    else
                    {
                        var tempVal = o.AsVec4();
                        val = new Color(
                            Pow(tempVal.X * premul, 1.0f / gamma),
                            Pow(tempVal.Y * premul, 1.0f / gamma),
                            Pow(tempVal.Z * premul, 1.0f / gamma),
                            tempVal.W * premul);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetColor() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return val;
        }
            
        /// <summary>
        /// Only a three-entry array replaces the fallback. Arrays of other lengths and non-array
        /// values keep it.
        /// </summary>
        private static Vec3 GetVec3(JObject m, string name, Vec3 fallback)
        {
            var val = fallback;
            try
            {
                if (ValidProperty(m, name) && (m[name] is JArray))
                {
                    JArray o = (JArray)m[name];
                    if (o.Count == 3)
                    {
                        var tempVal = o.AsVec3();
                        val = new Vec3(tempVal.X, tempVal.Y, tempVal.Z);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: Getvec() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return val;
        }

        /// <summary>
        /// Overload that uses white when the property is missing.
        /// </summary>
        private static Color GetRevitColor(JObject m, string name)
        {
            return GetRevitColor(m, name, Color.White);
        }

        /// <summary>
        /// Expects the color array under "Value". RGB is raised to 1/2.2 with no premul, so 0.5
        /// becomes about 0.73. Alpha is 1 for three entries and is taken as-is from a fourth entry.
        /// </summary>
        private static Color GetRevitColor(JObject m, string name, Color fallback)
        {
            var val = fallback;
            try
            {
                if (ValidProperty(m, name))
                {
                    if (ValidProperty((JObject)m[name], "Value") && m[name]["Value"] is JArray)
                    {
                        if (((JArray)m[name]["Value"]).Count == 3)
                        {
                            var tempVal = ((JArray)m[name]["Value"]).AsVec3();
                            val = new Color(
                                Pow(tempVal.X, 1.0f / 2.2f),
                                Pow(tempVal.Y, 1.0f / 2.2f),
                                Pow(tempVal.Z, 1.0f / 2.2f),
                                1.0f);
                        }
                        else
                        {
                            var tempVal = ((JArray)m[name]["Value"]).AsVec4();
                            val = new Color(
                                Pow(tempVal.X, 1.0f / 2.2f),
                                Pow(tempVal.Y, 1.0f / 2.2f),
                                Pow(tempVal.Z, 1.0f / 2.2f),
                                tempVal.W);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog("Warning: GetRevitColor() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return val;
        }
            
        private static float Rsmul(float x, float curve)
        {
            return (curve * x) / (2.0f * curve * x - curve - x + 1.0f);
        }
            
        /// <summary>
        /// Fixed water preset that ignores the appearance's own values: a light blue tinted color,
        /// opacity 0.7, high reflection, a named built-in bump texture, no main texture, and the
        /// animated-water flag.
        /// </summary>
        private void CreateWaterShader(Material outMaterial)
        {
            outMaterial.Color = new Color(0.5f, 0.8f, 1.0f, 1.0f);
            outMaterial.ConceptualColor = outMaterial.Color;
            outMaterial.Opacity = 0.7f;
            outMaterial.ReflectAmount = 0.88f;
            outMaterial.ReflectGlossiness = 0.92f;
            outMaterial.Tint = new Color(0.93f, 1.0f, 1.0f, 1.0f);
            outMaterial.BumpMap = new Texture("waves-bump-fallback", false, Texture.TextureType.Bump);
            outMaterial.BumpAmount = 1;
            outMaterial.MainTexAmount = 0.0f;
            outMaterial.IsAnimatedWater = true;
        }
            
        // go down path of json
        private JObject RevitAccessPath(JObject m, List<string> li)
        {
            // use this instead of recursion
            JObject cur = m;
            // Each step must land on an object. A missing key ends the walk with null, and a
            // present non-object value makes the cast throw. For "*" on an object with more than
            // one property, the code falls through to a literal "*" lookup, which misses unless
            // such a key exists.
            foreach (var name in li)
            {
                // "*" steps into the only child of a single-entry object
                if (name == "*" && cur.Count == 1)
                {
                    cur = (JObject)((JProperty)cur.First).Value;
                }
                else if (cur[name] != null)
                {
                    cur = (JObject)cur[name];
                }
                else
                {
                    return null;
                }
            }
            return cur;
        }
            
        /// <summary>
        /// Entry point for one top-level texture map. Passing a null tile root makes the recursive
        /// parser treat this level as the root, so invertScale is applied to its result.
        /// </summary>
        private TextureMapData RevitParseTextureMap(JObject obj, string name, int debugId = -1)
        {
            bool wasTile;
            var res = RevitParseTextureMapRec(obj, name, debugId, null, out wasTile);
            return res;
        }
            
        /// <summary>
        /// Handles two node shapes. One is a plain bitmap carrying unifiedbitmap_Bitmap. The other
        /// is a tile pattern carrying tile_BrickColor, whose brick color may be another map reached
        /// through ConnectedValues. Recursion follows nested tiles. The outermost tile becomes
        /// tileRootInfo, and nested results are remapped into its UV space. A bitmap with an empty
        /// image name returns null.
        /// </summary>
        private TextureMapData RevitParseTextureMapRec(JObject obj, string name, int debugId, TextureMapData tileRootInfo, out bool wasTile)
        {
            TextureMapData retval = null;

            // Only the outermost call gets a null tileRootInfo. Nested calls receive the root's
            // data, which drives both the UV remapping and the single final invertScale.
            bool isRoot = tileRootInfo == null;
            // wasTile tells the caller that this node was a tile. The caller then skips remapping,
            // because a tile result already carries directives expressed in the root's space.
            wasTile = ValidProperty(obj, "tile_BrickColor");
            if (!wasTile)
            {
                string imageName = "";

                // Sometimes unifiedbitmap_Bitmap doesn't exist.
                try {
                    // When unifiedbitmap_Bitmap is missing, the indexer gives null and the
                    // following "Value" lookup throws. The catch logs this and leaves the name
                    // empty.
                    imageName = ((string)obj[@"unifiedbitmap_Bitmap"]["Value"]);
                }
                catch {
                    DebugLog("Missing unifiedbitmap_Bitmap key for " + name + " " + currentlyConvertingId);
                }

                // Without an image there is nothing to sample. Returning null makes
                // RevitLookForTextureMap report no map, so the shader keeps plain colors for that
                // slot.
                if (imageName == "")
                {
                    return null;
                }

                retval = new TextureMapData();
                // Fills real-world size, offset and angle from texture_ or unifiedbitmap_ keys.
                ReadRevitTextureSizeAndOffset(obj, retval, name);
                // This lookup has no guard and throws when RGBAmount or its Value is missing.
                // Nothing in the Revit path catches it, so the static entry point's catch logs it
                // and returns the partly filled material.
                retval.colorGain = (float)obj["unifiedbitmap_RGBAmount"]["Value"];
                retval.imageName = imageName;
            }
            else
            {
                TextureMapData subRet = null;
                bool subRetWasTile = false;
                // Descends from the tile's brick color through its single connected value to the
                // nested map's object. A plain colored tile has no connection and yields null.
                JObject nonTileMap = RevitAccessPath(obj, new List<string>() { "tile_BrickColor", "ConnectedValues", "*", "Value" });
                retval = new TextureMapData();
                // The tile's own real-world size and offset. When this is the root, these become
                // the reference space for everything nested beneath it.
                ReadRevitTextureSizeAndOffset(obj, retval, name);
                if (isRoot)
                {
                    tileRootInfo = retval;
                }

                if (nonTileMap != null)
                {
                    // A nested tile sets subRetWasTile, and its imageName then already holds the
                    // separator-prefixed name and directives.
                    subRet = RevitParseTextureMapRec(nonTileMap, name, debugId, tileRootInfo, out subRetWasTile);
                }
                
                // A plain colored tile gets a placeholder image name and the root's scale. The
                // transform below then comes out as ratio 1 and offset 0, so no tran directive is
                // appended.
                if (subRet == null)
                {
                    subRetWasTile = false;//not going to do the thing where we map to the root with translation anyway
                    subRet = new TextureMapData();
                    subRet.scaleU = tileRootInfo.scaleU;
                    subRet.scaleV = tileRootInfo.scaleV;
                    subRet.colorGain = 1;
                    subRet.imageName = "NO_TEXTURE_SOURCE";
                }

                if (!subRetWasTile)
                {
                    // fileName receives the bare image name before the separator prefix is added,
                    // so it stays a plain file name while imageName gathers directives.
                    if (string.IsNullOrEmpty(subRet.fileName))
                    {
                        subRet.fileName = subRet.imageName;
                    }
                    // For example, "brick.png" becomes "-F__brick.png".
                    subRet.imageName = TextureFilenameSeparator + subRet.imageName;

                    //map sub texture UVs to root tile map space
                    var finalUVTransform = new Vec4(
                        tileRootInfo.scaleU / subRet.scaleU,
                        tileRootInfo.scaleV / subRet.scaleV,
                        subRet.offsetU / tileRootInfo.scaleU,
                        subRet.offsetV / tileRootInfo.scaleV);

                    // Worked case: root scale 2 by 2 and sub-map scale 1 by 1 with offset (0.5, 0)
                    // give the transform (2, 2, 0.25, 0). That appends "-F__tran 2 2 0.25 0". An
                    // identity transform appends nothing.
                    if (finalUVTransform.X != 1 || finalUVTransform.Y != 1 || finalUVTransform.Z != 0 || finalUVTransform.W != 0)
                    {
                        subRet.imageName += (TextureFilenameSeparator + "tran " +
                            (finalUVTransform.X) + " " +
                            (finalUVTransform.Y) + " " +
                            (finalUVTransform.Z) + " " +
                            (finalUVTransform.W));
                    }
                }

                // The tile takes over the nested map's image name with all its directives. Its own
                // fileName is filled only while still empty.
                retval.imageName = subRet.imageName;
                if (string.IsNullOrEmpty(retval.fileName) && !string.IsNullOrEmpty(subRet.fileName))
                {
                    retval.fileName = subRet.fileName;
                }
                // Color gain comes from the nested map, or is 1 for the placeholder.
                retval.colorGain = subRet.colorGain;

                // Revit Tiles put the original offset/size in the tile_ fields
                // so in the examples given, the final revit values of offsetU/scaleU/scaleV are meaningless on their own

                //default number of pixels per inch in the tile pattern image.
                //reference cycles-materials repo at commit: c808ae763efc1ad50f87a2a671cc4f991238d266
                //found in brick.xml
                //<output value="0.083333336 0.083333336 0.083333336 1"mode="srgb_texture"version="2"/>
                float conversionFactor = 0.083333336f;
                // Used together with conversionFactor to scale the gap. A gap of 0.25 becomes 0.25
                // × 0.5 × 0.0833 ≈ 0.0104 before the division by the root scale below.
                float scaleConversionFactor = 0.5f;

                var verticalCount = GetRevitFloat(obj, "tile_HorizontalCount", 1);
                var horizontalCount = GetRevitFloat(obj, "tile_VerticalCount", 1);

                //dividing by the tile's scaleU, scaleV recovers original coords

                var verticalGap = GetRevitFloat(obj, "tile_VerticalGap", 0) * scaleConversionFactor * conversionFactor / tileRootInfo.scaleU;
                // Dividing by the root tile's real-world size along each axis turns the scaled gap
                // into a fraction of one root tile.
                var horizontalGap = GetRevitFloat(obj, "tile_HorizontalGap", 0) * scaleConversionFactor * conversionFactor / tileRootInfo.scaleV;

                // Value true/false should be handled by the shader itself, as it will just be alpha == 0
                var mortarColor = GetRevitColor(obj, "tile_MortarColor", new Color(0, 0, 0, 0));
                
                // The tile directive is appended only when some gap is non-zero and the mortar
                // color has non-zero alpha. The default mortar color is fully transparent, so a
                // missing tile_MortarColor suppresses it.
                if (verticalGap != 0 || horizontalGap != 0) {
                    //put gap into tiling shader
                    if (mortarColor.A != 0) {
                        
                        //map gap radius into tile map space
                        var scaleRatio = new Vec2(
                            retval.scaleU / tileRootInfo.scaleU,
                            retval.scaleV / tileRootInfo.scaleV);

                        // Layout after the separator: "tile", then two gaps, mortar R, G, B and A,
                        // two counts, and two offsets, each written with default float-to-string
                        // formatting. For the root tile scaleRatio is (1, 1), so gaps and counts
                        // pass through unchanged and each offset becomes offset divided by scale.
                        retval.imageName += (
                            TextureFilenameSeparator +
                            "tile " +
                            verticalGap * scaleRatio.X + " " +
                            horizontalGap * scaleRatio.Y + " " +
                            mortarColor.R + " " +
                            mortarColor.G + " " +
                            mortarColor.B + " " +
                            mortarColor.A + " " +
                            horizontalCount * (1.0f / scaleRatio.X) + " " +
                            verticalCount * (1.0f / scaleRatio.Y) + " " +
                            scaleRatio.X * retval.offsetU / tileRootInfo.scaleU + " " +
                            scaleRatio.Y * retval.offsetV / tileRootInfo.scaleV);
                    }
                }
            }
            
            // Only the outermost level turns real-world sizes into repeat counts. Nested levels
            // keep real-world units, which the ratio arithmetic above relies on.
            if (isRoot)
            {
                invertScale(retval);
            }

            return retval;
        }

        /// <summary>
        /// Picks the key prefix by which RealWorldScaleX variant passes ValidProperty, with
        /// texture_ checked before unifiedbitmap_. With neither, the output fields keep their zero
        /// defaults. Once a prefix is chosen, the five lookups have no guard and throw if a key is
        /// absent.
        /// </summary>
        private void ReadRevitTextureSizeAndOffset(JObject obj, TextureMapData outData, string debugName)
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
                outData.scaleU = (float)obj[prefix + "RealWorldScaleX"]["Value"];
                outData.scaleV = (float)obj[prefix + "RealWorldScaleY"]["Value"];
                outData.offsetU = (float)obj[prefix + "RealWorldOffsetX"]["Value"];
                outData.offsetV = (float)obj[prefix + "RealWorldOffsetY"]["Value"];
                outData.angle = (float)obj[prefix + "WAngle"]["Value"];
            }
        }
            
        /// <summary>
        /// Turns a real-world size into a repeat count and scales the offset by the new value. For
        /// example, scale 4 and offset 2 become repeat 0.25 and offset 0.5. Under float division, a
        /// zero scale gives infinity.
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
            return (1.0f / t.scaleU) +
            " " + (1.0f / t.scaleV) +
            " " + (t.offsetU / t.scaleU) +
            " " + (t.offsetV / t.scaleV);
        }
            
        private Vec4 toRevitUVMatrix(TextureMapData t)
        {
            return new Vec4(1.0f / t.scaleU, 1.0f / t.scaleV, t.offsetU / t.scaleU, t.offsetV / t.scaleV);
        }
            
        /// <summary>
        /// Maps hang off a property's ConnectedValues, with one connection expected. This returns
        /// the parsed map found there, or null when the property, its connection or the map's image
        /// is missing.
        /// </summary>
        private TextureMapData RevitLookForTextureMap(JObject m, string name, int debugId = -1)
        {
            JObject cur = RevitAccessPath(m, new List<string>()
            {
                name, "ConnectedValues", "*", "Value"
            });
            if (cur != null)
            {
                var tempVal = RevitParseTextureMap(cur, name, debugId);
                // Logs an extra warning for one specific material ID. It does not change the
                // returned map.
                if (debugId == 8129811)
                {
                    if (cur != null)
                    {
                        MaterialConverter.DebugLogWarning("! Yay ! " + debugId + " " + name);
                    }
                    else
                    {
                        MaterialConverter.DebugLogWarning("! Noo ! " + debugId + " " + name);
                    }
                }
                return tempVal;
            }
            else
            {
                return null;
            }
        }
            
        /// <summary>
        /// Builds the material from the Appearance asset. It identifies the schema, or falls back
        /// to the simpler Generic block when no schema map applies. It then finds transparency,
        /// perforation, diffuse and bump maps through schema-specific names and derives blend mode,
        /// opacity, reflection, emission and specular values. Water, mirror, glass, ceramic, metal
        /// and hardwood get overrides.
        /// </summary>
        private void CreateRevitShader(Material outMaterial, JObject data, int id, out bool isTransparent)
        {
            // from shaders.lib.js
            if (RevitSchemaMapsRev == null)
            {
                // The maps are built on the first Revit conversion and kept on the shared
                // instance.
                CreateSchemaMaps();
            }
            
            var schema = new Dictionary<string, string>();
            string revitType = "";

            // A missing Appearance, or one whose schema has no map other than GenericSchema, is
            // sent to the Generic fallback below.
            var a = (JObject)data["Appearance"];
            if (a != null)
            {
                // The placeholder string marks an unknown schema for the inference steps that
                // follow. Note its spelling when comparing against it.
                revitType = GetRevitString(a, "BaseSchema", @"NO_SCHEMA_AVALABLE");

                // fallback: if an Appearance exists but does not have a defined schema, use an attempt at inferring the revitType
                if (revitType == @"NO_SCHEMA_AVALABLE")
                {
                    // Scans the reverse maps in the dictionary's enumeration order and takes the
                    // first schema whose own diffuse key is present. WaterSchema and MetalSchema
                    // both resolve generic_diffuse to diffuse_color, so an appearance with that
                    // key matches whichever of the two is enumerated first.
                    foreach (KeyValuePair<string, Dictionary<string, string>> item in RevitSchemaMapsRev)
                    {
                        if (ValidProperty(a, item.Value[@"generic_diffuse"]))
                        {
                            revitType = item.Key;
                            break;
                        }
                    }

                    // some extra hardcoded heuristics that could help to infer revitType
                    if (revitType == @"NO_SCHEMA_AVALABLE" && ValidProperty(a, "glazing_reflectance"))
                    {
                        revitType = @"GlazingSchema";
                    }

                    if (revitType == @"NO_SCHEMA_AVALABLE" && ValidProperty(a, "metal_color"))
                    {
                        revitType = @"MetalSchema";
                    }

                    if (revitType == @"NO_SCHEMA_AVALABLE" && ValidProperty(a, "generic_diffuse"))
                    {
                        revitType = @"GenericSchema";
                    }

                    // A type that could not be inferred keeps the placeholder, which is not a key
                    // in the reverse maps. schema then becomes null and the Generic fallback is
                    // taken.
                    if (revitType == @"NO_SCHEMA_AVALABLE")
                    {
                        DebugLog("NO_SCHEMA_AVALABLE " + revitType + " " + id + " failed to infer material type " + string.Join("\n", a.Properties().Select(x => x.Name).ToArray()));
                    }
                    else
                    {
                        DebugLog("Fallback found: revitType inferred to be " + revitType + "\n" + string.Join("\n", a.Properties().Select(x => x.Name).ToArray()));
                    }
                }
                
                // GenericSchema has no entry either, so it also gets a null schema. MapName then
                // passes generic names through unchanged, which is why GenericSchema is exempt
                // from the fallback check below.
                schema = RevitSchemaMapsRev.ContainsKey(revitType) ? RevitSchemaMapsRev[revitType] : null;
            }
            
            // groupId 97516 "glassMatId" || ceramic tile white lines
            // important note for some mats: check m.Data mat.png before deciding if it's a fake glass mat
            if (a == null || ((schema == null) && (revitType != "GenericSchema")))
            {
                // The Generic block holds only a plain color and a transparency. With neither
                // Appearance nor Generic, the result is an opaque pure red material with no
                // emission.
                a = (JObject)data["Generic"];
                if (a == null)
                {
                    outMaterial.Init(BlendModePortable.Opaque);
                    outMaterial.Color = new Color(1.0f, 0, 0, 1.0f);
                    outMaterial.ConceptualColor = outMaterial.Color;
                    outMaterial.EmissionColor = Color.Black;
                    outMaterial.MaterialSource = SourceType.Revit;

                    isTransparent = false;

                    DebugLog("Generic fallback failed " + id);
                    return;
                }
                
                DebugLog("Using Generic fallback " + id);
                                
                // Opacity is the complement of Transparency. 0 gives opacity 1 and the opaque
                // mode, while 0.4 gives opacity 0.6 and Fade.
                var transparentValue = 1.0f - GetFloat(a, "Transparency", 0);
                // The color that follows uses 0–255 components scaled by 1/255 with gamma 1 and
                // defaults to opaque yellow.
                outMaterial.Init(MaterialConverter.BlendModeFromTransparent(transparentValue != 1.0f));
                
                //should have broken down the return value for this one
                outMaterial.Color = GetColor(a, "Color", new Color(1.0f, 1.0f, 0, 1.0f), 1.0f/255f, 1.0f);
                outMaterial.ConceptualColor = outMaterial.Color;
                outMaterial.Opacity = transparentValue;
                isTransparent = transparentValue != 1.0f;
                // The fallback never reflects and skips textures entirely.
                outMaterial.ReflectAmount = 0;
                outMaterial.MaterialSource = SourceType.Revit;

                return;
            }


            // Water ignores every appearance value, uses the fixed preset and is always flagged
            // transparent.
            if (revitType == "WaterSchema")
            {
                CreateWaterShader(outMaterial);
                isTransparent = true;
                return;
            }

            // Lookups go through MapName. For example, GlazingSchema reads glazing_transparency
            // for generic_transparency, while a null map reads generic_transparency itself.
            var transparencyTexture = RevitLookForTextureMap(a, MapName(schema, "generic_transparency"));
            var transparencyTextureValid = false;
            float transparency = 0;
            // A transparency map means the scalar transparency is not read and stays 0.
            // transparencyTextureValid records that the map came from the transparency slot and
            // not from metal perforations.
            if (transparencyTexture != null)
            {
                transparencyTextureValid = true;
            }
            else
            {
                //not sure why this is 2 sometimes, seems like it is usually 0
                transparency = GetRevitFloat(a, MapName(schema, "generic_transparency"), 0);
            }

            // Glazing and solid glass count as emissive here. This forces transparency, scales
            // opacity by reflectivity and applies the glass reflection preset further down.
            var expectEmissive = revitType == "GlazingSchema" || revitType == "SolidGlassSchema";

            if (transparencyTexture == null) {
                // Perforations are looked up by their literal name, since no reverse map has that
                // key and MapName returns it unchanged.
                transparencyTexture = RevitLookForTextureMap(a, MapName(schema, "metal_perforations_shader"));
            }

            // Transparency counts only when it is strictly positive. A negative value keeps the
            // material opaque unless it is glass.
            var trans = expectEmissive || transparency > 0;

            // A map on a material that is otherwise not transparent selects alpha cutout instead
            // of blending. For example, perforated metal with transparency 0 becomes
            // CutoutWithAlpha.
            var cutoutAlpha = transparencyTexture != null && !trans;

            var blendMode = cutoutAlpha ? 
                    BlendModePortable.CutoutWithAlpha :
                    MaterialConverter.BlendModeFromTransparent(trans);

            outMaterial.Init(blendMode);

            // The diffuse map is the only lookup that passes the material ID, which
            // RevitLookForTextureMap uses only for its extra logging.
            var diffuseTexture = RevitLookForTextureMap(a, MapName(schema, "generic_diffuse"), id);
            Texture mainTexObj = null;
            
            if (diffuseTexture != null || transparencyTexture != null)
            {
                // UV scale, offset and angle come from the diffuse map when present, otherwise
                // from the transparency or perforation map, so both layers share one UV set.
                var tempUV = diffuseTexture != null ? diffuseTexture : transparencyTexture;

                outMaterial.MainTex_ScaleAndOffset = new Vec4(tempUV.scaleU, tempUV.scaleV, tempUV.offsetU, tempUV.offsetV);
                outMaterial.MainTex_Angle = tempUV.angle;
            }

            if (diffuseTexture != null)
            {
                mainTexObj = new Texture(diffuseTexture.imageName, true);
                if (!string.IsNullOrEmpty(diffuseTexture.fileName))
                {
                    mainTexObj.TextureFileName = diffuseTexture.fileName;
                }
                outMaterial.MainTex = mainTexObj;
                // Texture strength comes from the schema's diffuse image fade, defaulting to 1.
                outMaterial.MainTexAmount = mainTexObj == null ? 0 : GetRevitFloat(a, MapName(schema, "generic_diffuse_image_fade"), 1);
                outMaterial.MainTexGain = diffuseTexture.colorGain;
            }
            else
            {
                outMaterial.MainTexAmount = 0;
            }

            // Diffuse color defaults to white. The metal branch below multiplies it by a preset or
            // by metal_color.
            Color diffuseColor = GetRevitColor(a, MapName(schema, "generic_diffuse"), Color.White);
            // Reflectivity at normal incidence is the starting reflect amount. Mirror, ceramic,
            // metal, glass and hardwood adjust it later.
            float reflectivity = GetRevitFloat(a, MapName(schema, "generic_reflectivity_at_0deg"), 0);
            float finalGlossiness = GetRevitFloat(a, MapName(schema, "generic_glossiness"), 0.95f);
            float reflectAmount = reflectivity;
            float specularAmount = -1;
            float specularSize = -1;

            // The same is_metal value feeds both reflection and specular metalness. The metal
            // branch below sets both to 1.
            outMaterial.ReflectMetal = GetRevitFloat(a, MapName(schema, "generic_is_metal"), 0);
            outMaterial.SpecularMetal = GetRevitFloat(a, MapName(schema, "generic_is_metal"), 0);
            
            if (revitType == "MirrorSchema")
            {
                reflectAmount = 1;
            }
            // Opacity starts as 1 − transparency. Glass scales it by reflectivity × 0.8, so
            // reflectivity 0.5 gives 0.4.
            var opacityProxy = 1.0f - transparency;

            if (expectEmissive)
            {
                opacityProxy *= reflectivity * 0.8f;
            }
            //Bump up blend mode cutoff regardless of reflectivity or transmittance
            //Unexpectedly using blending on anything creates a large amount of overdraw.
            var opacityFudge = 0.1f;
            // A non-zero opacity o becomes o × 0.9 + 0.1, so 0.4 becomes 0.46 and 1 stays 1.
            // Exactly 0 stays 0.
            opacityProxy = (opacityProxy == 0 ? 0 : (opacityProxy * (1 - opacityFudge) + opacityFudge));

            outMaterial.Opacity = opacityProxy;

            isTransparent = trans;

            // usingBump becomes true only when the metal pattern fallback is taken. It then makes
            // metal_pattern_height the bump strength.
            bool usingBump = false;
            // Revit bump
            var bumpTexture = RevitLookForTextureMap(a, MapName(schema, "generic_bump_map"));

            // fallback: metal
            if (bumpTexture == null)
            {
                usingBump = true;
                bumpTexture = RevitLookForTextureMap(a, "metal_pattern_shader");
            }
            
            if (bumpTexture != null)
            {
                // The bump texture keeps the full directive-bearing image name. Any '|' channel
                // suffix is trimmed by the caller after naming.
                var bmap = new Texture(bumpTexture.imageName, true, Texture.TextureType.Bump);
                if (!string.IsNullOrEmpty(bumpTexture.fileName))
                {
                    bmap.TextureFileName = bumpTexture.fileName;
                }
                outMaterial.BumpMap = bmap;
                
                if (usingBump)
                {
                    outMaterial.BumpAmount = GetRevitFloat(a, "metal_pattern_height", 0);
                }
                else
                {
                    outMaterial.BumpAmount = GetRevitFloat(a, MapName(schema, "generic_bump_amount"), 0);
                }
            }
            else
            {
                outMaterial.BumpAmount = 0.0f;
            }

            //selfIllum
            var selfIllumLuminance = GetRevitFloat(a, MapName(schema, "generic_self_illum_luminance"), 0);
            // Luminance is compressed by a square root and scaled. For example, 100 gives 10 ×
            // 0.015 = 0.15, and the ×8 below makes it 1.2.
            selfIllumLuminance = Sqrt(selfIllumLuminance) * 0.015f;

            //convert to nits to lumens where 1 meter = 15.7 inches, and assume 1 square meter of emission.
            selfIllumLuminance *= 8;
            
            // The filter color defaults to black, so without it emission stays black whatever the
            // luminance.
            outMaterial.EmissionColor = selfIllumLuminance * GetRevitColor(a, MapName(schema, "generic_self_illum_filter_map"), Color.Black);
            var tintColor = Color.White;

            // Tint applies only when the toggle reads non-zero. Otherwise it stays white.
            if (GetRevitFloat(a, MapName(schema, "common_Tint_toggle"), 0) != 0)
            {
                tintColor = GetRevitColor(a, MapName(schema, "common_Tint_color"));
            }

            // -1 marks an appearance without ceramic_type. Ceramic application 0, 1 and 2 replace
            // glossiness and reflect amount with fixed pairs. Other values keep the earlier
            // values.
            var ceramicType = GetRevitFloat(a, "ceramic_type", -1);

            if (ceramicType != -1)
            {
                if (ceramicType != 0)
                {
                    // not handled in renderer
                }

                var ceramicFinish = GetRevitFloat(a, "ceramic_application", 0);
                if (ceramicFinish == 0)
                {
                    finalGlossiness = .97f;
                    reflectAmount = .3f;
                }
                else if (ceramicFinish == 1)
                {
                    finalGlossiness = 0.6f;
                    reflectAmount = 0.15f;
                }
                else if (ceramicFinish == 2)
                {
                    finalGlossiness = 0.2f;
                    reflectAmount = 0;
                }
            }

            // Each metal type multiplies the diffuse color by a fixed sRGB tint decoded through
            // sRGBToLinear and sets the reflect amount. Steel multiplies by metal_color instead.
            // Steel and stainless steel force finish 3. An unlisted type keeps color and
            // reflectivity but still gets the finish glossiness and both metal flags.
            var metalType = GetRevitFloat(a, "metal_type", -1);
            if (metalType != -1)
            {
                // these should all probably be set to neon
                var finish = GetRevitFloat(a, "metal_finish", 3);
                if (metalType == 0)
                {
                    // aluminum
                    diffuseColor *= this.sRGBToLinear(220, 220, 220);
                    reflectAmount = 0.75f;
                }
                else if (metalType == 1)
                {
                    // steel
                    diffuseColor *= GetRevitColor(a, "metal_color");
                    reflectAmount = 0.9f;
                    finish = 3;
                }
                else if (metalType == 2)
                {
                    // chrome
                    diffuseColor *= this.sRGBToLinear(230, 230, 230);
                    reflectAmount = 0.97f;
                }
                else if (metalType == 3)
                {
                    // copper
                    diffuseColor *= this.sRGBToLinear(245, 184, 142);
                    reflectAmount = 0.96f;
                }
                else if (metalType == 4)
                {
                    // gold
                    diffuseColor *= this.sRGBToLinear(240, 218, 127);
                    reflectAmount = 0.96f;
                }
                else if (metalType == 5)
                {
                    // nickel
                    diffuseColor *= this.sRGBToLinear(198, 179, 145);
                    reflectAmount = 0.75f;
                }
                else if (metalType == 6)
                {
                    // silver
                    diffuseColor *= this.sRGBToLinear(220, 220, 220);
                    reflectAmount = 0.9f;
                }
                else if (metalType == 7)
                {
                    // stainless steel
                    diffuseColor *= this.sRGBToLinear(220, 220, 220);
                    reflectAmount = 0.9f;
                    finish = 3;
                }
                // Finish 0 to 3 gives glossiness 0.97, 0.85, 0.6 or 0.3. Any other value logs and
                // leaves 1.0. Either way this replaces the schema's glossiness.
                var metalFinish = 1.0f;

                if (finish == 0)
                {
                    // polished
                    metalFinish = 0.97f;
                }
                else if (finish == 1)
                {
                    // medium
                    metalFinish = 0.85f;
                }
                else if (finish == 2)
                {
                    // rough
                    metalFinish = 0.6f;
                }
                else if (finish == 3)
                {
                    // neon
                    metalFinish = 0.3f;
                }
                else
                {
                    DebugLog("Unexpected metal_finish " + finish);
                }

                finalGlossiness = metalFinish;
                
                outMaterial.ReflectMetal = 1.0f;
                outMaterial.SpecularMetal = 1.0f;
            }

            // The glass preset runs after the ceramic and metal presets and overrides their
            // reflection and glossiness. Angle-dependent reflection is set only for solid glass.
            if (expectEmissive)
            {
                // make it reflective for emissive materials
                reflectAmount = 0.98f;
                outMaterial.OpacityStyle = 0.4f;
                if (revitType == "SolidGlassSchema")
                {
                    outMaterial.ReflectByAngle = 0.84f;
                }
                finalGlossiness = 0.92f;
            }

            // A transparency or perforation map replaces MainTex with a combined texture: the map
            // supplies alpha and the diffuse image, if any, supplies color. A map from the
            // transparency slot is ColorAlphaCombined, and a perforation map is Cutout. Culling is
            // turned off so both faces of the surface render.
            if (transparencyTexture != null) {
                outMaterial.Cull = (int)CullMode.Off;

                outMaterial.MainTex = new Texture(
                    transparencyTexture.imageName,
                    true,
                    transparencyTextureValid ? Texture.TextureType.ColorAlphaCombined : Texture.TextureType.Cutout,
                    diffuseTexture == null ? "" : diffuseTexture.imageName);
                if (!string.IsNullOrEmpty(transparencyTexture.fileName))
                {
                    outMaterial.MainTex.TextureFileName = transparencyTexture.fileName;
                }
                // The fade is read again here because this branch can run with no diffuse map, in
                // which case the earlier code set the strength to 0.
                outMaterial.MainTexAmount = GetRevitFloat(a, MapName(schema, "generic_diffuse_image_fade"), 1.0f);
            }

            // Hardwood finish adds up to 0.2 reflection, falling linearly as the finish value
            // rises. Finish 0 adds 0.2, finish 1.5 adds 0.1, and 3 or more adds nothing. The sum
            // is clamped to 0..1, and -1 means the key is absent.
            var hardwoodFinishProxy = GetRevitFloat(a, "hardwood_finish", -1);
            if (hardwoodFinishProxy != -1)
            {
                reflectAmount = Clamp01(reflectAmount + .2f * Clamp01((3.0f - hardwoodFinishProxy) / 3.0f));
            }

            outMaterial.Color = diffuseColor;
            outMaterial.Tint = tintColor;
            outMaterial.ReflectAmount = reflectAmount;
            outMaterial.ReflectGlossiness = finalGlossiness;

            // custom specular is disabled, but is the generic method for specular-type materials (only possibility is custom specular)
            if (specularAmount == -1)
            {
                // Specular is 3 × reflect × (1 + clamp01(gloss − 0.6) / 0.4). For example, reflect
                // 0.5 and gloss 0.8 give 3 × 0.5 × 1.5 = 2.25.
                specularAmount = 3 * reflectAmount * (1 + Clamp01(finalGlossiness - 0.6f) / (1 - 0.6f));
            }

            if (specularSize == -1)
            {
                // Highlight size shrinks as glossiness rises. Gloss 0.95 gives 0.35 × 0.05 + 0.1 =
                // 0.1175, and gloss 0 gives 0.45.
                specularSize = 0.35f * (1 - finalGlossiness) + 0.1f;
            }

            outMaterial.SpecularAmount = specularAmount;
            outMaterial.SpecularSize = specularSize;
            outMaterial.MaterialSource = SourceType.Revit;

            // The conceptual color prefers the Generic block's color, read as 0–255 with gamma 1,
            // over the rendered diffuse color.
            var generic = (JObject)data["Generic"];

            if (generic != null)
            {
                outMaterial.ConceptualColor = GetColor(generic, "Color", new Color(1.0f, 1.0f, 0, 1.0f), 1.0f / 255f, 1.0f);
            }
            else
            {
                outMaterial.ConceptualColor = outMaterial.Color;
            }
            
            // Only the schema in parentheses, such as "(MetalSchema)". The caller prepends the ID
            // and container name.
            outMaterial.Name = "(" + revitType + ")";
        }

        /// <summary>
        /// Reads the Generic source layout: an opacity array under mat.opacity, an RGB array under
        /// clr.diffuse and a texture file name under tex.file. A thrown exception is caught, and
        /// its message becomes the material name.
        /// </summary>
        private void CreateGenericShader(Material outMaterial, JObject m, out bool isTransparent)
        {
            isTransparent = false;
            
            try
            {
                // Only the first entry of the opacity array is used. A key rejected by
                // ValidProperty gives 1 and the opaque mode.
                float opacity = ValidProperty(m, "mat.opacity") ? (float)m["mat.opacity"][0] : 1.0f;

                BlendModePortable blendMode = MaterialConverter.BlendModeFromTransparent(opacity != 1.0f);
				
                string diffuseTextureFn = GetString(m, "tex.file", "");
                Texture mainTexObj = null;

                if (diffuseTextureFn != "")
                {
                    // Compares the last three characters, ignoring case, so "wood.PNG" counts as
                    // PNG. A name shorter than three characters makes Substring throw into the
                    // catch below.
                    bool png = diffuseTextureFn.Substring(diffuseTextureFn.Length - 3).ToLower() == "png";
                    mainTexObj = new Texture(diffuseTextureFn, true);
                    // Only opaque materials get the flag. A PNG may contain alpha, and the flag
                    // allows a switch to alpha cutout when the texture turns out to be
                    // transparent.
                    if (blendMode == BlendModePortable.Opaque && png)
                    {
                        outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
                    }
                }

                outMaterial.Init(blendMode);

                Color diffuseColor = Color.White;
                // The array's first three entries are used as given, with no scaling or gamma.
                // Alpha is forced to 1 because opacity is stored separately.
                JArray clrDiffuse = ValidProperty(m, "clr.diffuse") ? (JArray)m["clr.diffuse"] : null;
                if (clrDiffuse != null)
                {
                    diffuseColor.R = (float)clrDiffuse[0];
                    diffuseColor.G = (float)clrDiffuse[1];
                    diffuseColor.B = (float)clrDiffuse[2];
                    diffuseColor.A = 1;
                }

                outMaterial.Color = diffuseColor;
                outMaterial.ConceptualColor = diffuseColor; // Conceptual Shading
                outMaterial.Opacity = opacity;
                isTransparent = opacity != 1.0f;

                if (mainTexObj != null)
                {
                    outMaterial.MainTex = mainTexObj;
                    outMaterial.MainTexAmount = 1f;
                }
                else
                {
                    outMaterial.MainTexAmount = 0f;
                }
            }
            catch (Exception e)
            {
                DebugLog("Exception " + e.Message + "\n\n" + e.StackTrace);
                // Whatever was set before the failure stays on the material. The message then
                // appears in the final name built by the caller.
                outMaterial.Name = e.Message;
            }

            outMaterial.MaterialSource = SourceType.Generic;
        }
            
        /// <summary>
        /// What our renderer considers to be SketchUp.
        /// So "SketchUp in-python" is handled here too.
        /// </summary>
        private void CreateSketchUpShader(Material outMaterial, JObject m, out bool isTransparent)
        {
            // Same flow as the Generic routine with SketchUp keys: a scalar Opacity, a Texture
            // file name, and a labelled Color object.
            isTransparent = false;
            
            try
            {
                float opacity = GetFloat(m, "Opacity", 1.0f);
                BlendModePortable blendMode = MaterialConverter.BlendModeFromTransparent(opacity != 1.0f);
                string diffuseTextureFn = GetString(m, "Texture", "");
                Texture mainTexObj = null;

                if (diffuseTextureFn != "")
                {
                    bool png = diffuseTextureFn.Substring(diffuseTextureFn.Length - 3).ToLower() == "png";
                    mainTexObj = new Texture(diffuseTextureFn, true);
                    if (blendMode == BlendModePortable.Opaque && png)
                    {
                        outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
                    }
                }

                outMaterial.Init(blendMode);

                // The labelled color uses 0–255 components scaled by 1/255 with no gamma, and
                // alpha is scaled by 1/255 as well.
                Color diffuseColor = GetColorWithLabels(m, "Color", Color.White, 1.0f/255f);
                
                outMaterial.Color = diffuseColor;
                outMaterial.ConceptualColor = diffuseColor;
                outMaterial.Opacity = opacity;
                isTransparent = opacity != 1.0f;

                if (mainTexObj != null)
                {
                    outMaterial.MainTex = mainTexObj;
                    outMaterial.MainTexAmount = 1f;
                }
                else
                {
                    outMaterial.MainTexAmount = 0f;
                }
                // Clearing the name means the caller appends only a space after the container
                // name.
                outMaterial.Name = "";
            }
            catch (Exception e)
            {
                DebugLog("Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }

            outMaterial.MaterialSource = SourceType.SketchUp;
        }

        /// <summary>
        /// ArchiCAD layout: Transparency with 0 meaning opaque, a texture with rotation and
        /// per-axis scale, reflection based on shininess, and an RGB DiffuseColor array used as
        /// given.
        /// </summary>
        private void CreateArchiCADShader(Material outMaterial, JObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                // Opacity is 1 − Transparency, so 0.25 gives 0.75 and Fade.
                float transparencyValue = 1 - GetFloat(m, "Transparency", 0);

                BlendModePortable blendMode = MaterialConverter.BlendModeFromTransparent(transparencyValue != 1.0f);
				
                string diffuseTextureFn = GetString(m, "TextureName", "");
                Texture mainTexObj = null;

                if (diffuseTextureFn != "")
                {
                    // Cutout switching needs both the alpha-channel flag and the
                    // transparent-pattern flag on a material that is otherwise opaque.
                    bool isTransparentPattern = GetBool(m, "IsTransparentPattern", false);
                    bool hasAlphaChannel = GetBool(m, "HasAlphaChannel", false);
                    
                    mainTexObj = new Texture(diffuseTextureFn, true);

                    if (blendMode == BlendModePortable.Opaque && hasAlphaChannel && isTransparentPattern)
                    {
                        outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
                    }

                    outMaterial.MainTex_Angle = GetFloat(m, "TextureRotation", 0);
                    // Scale becomes a repeat count, so ScaleX 2 gives 0.5. Offsets are left
                    // untouched.
                    outMaterial.MainTex_ScaleAndOffset.X = 1.0f/GetFloat(m, "ScaleX", 1.0f);
                    outMaterial.MainTex_ScaleAndOffset.Y = 1.0f/GetFloat(m, "ScaleY", 1.0f);
                }

                // Opacity below 0.7 selects a glass-like preset. Otherwise reflection ramps from 0
                // at shininess 60 to 0.6 at 100, so shininess 80 gives 0.3.
                if (transparencyValue < 0.7f)
                {
                    // Glass
                    outMaterial.ReflectAmount = 0.8f;
                    outMaterial.OpacityStyle = 0.5f;
                    outMaterial.ReflectGlossiness = 0.94f;
                }
                else
                {
                    // Other Materials
                    outMaterial.ReflectAmount = 0.6f * MaterialConverter.Linstep(60.0f, 100.0f, GetFloat(m, "Shininess", 0f)); // No longer depends on material "DiffuseReflectionRatio"
                    outMaterial.ReflectGlossiness = 0.9f;
                }

                outMaterial.Init(blendMode);

                Color diffuseColor = Color.White;
                JArray arrayDiffuseColor = ValidProperty(m, "DiffuseColor") ? (JArray)m["DiffuseColor"] : null;
                if (arrayDiffuseColor != null)
                {
                    diffuseColor.R = (float)arrayDiffuseColor[0];
                    diffuseColor.G = (float)arrayDiffuseColor[1];
                    diffuseColor.B = (float)arrayDiffuseColor[2];
                    diffuseColor.A = 1;
                }

                outMaterial.Color = diffuseColor;
                outMaterial.ConceptualColor = diffuseColor;
                outMaterial.Opacity = transparencyValue;
                isTransparent = transparencyValue != 1.0f;

                if (mainTexObj != null)
                {
                    outMaterial.MainTex = mainTexObj;
                    outMaterial.MainTexAmount = 1f;
                }
                else
                {
                    outMaterial.MainTexAmount = 0f;
                }
                outMaterial.Name = "";
            }
            catch (Exception e)
            {
                DebugLog("CreateArchiCADShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }

            outMaterial.MaterialSource = SourceType.SketchUp;
        }

        /// <summary>
        /// Flat layout with no textures. Diffuse and emissive arrays are raised to 1/2.2 with no
        /// premul, shininess controls reflection, and the complement of Transparency gives opacity.
        /// </summary>
        private void CreateNavisWorksShader(Material outMaterial, JObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                // full disclosure: This was never updated to work with IMF version 7+

                Color diffuseColor = GetColor(m, "Diffuse", Color.White);
                // Emission defaults to black when the array is missing.
                Color emissionColor = GetColor(m, "Emissive", Color.Black);
                float shininess = GetFloat(m, "Shininess", 0);
                float alphaValue = 1.0f - GetFloat(m, "Transparency", 0f);

                // Shininess below 60 gives no reflection, and 100 or more gives the 0.6 maximum.
                outMaterial.ReflectAmount = 0.6f * MaterialConverter.Linstep(60.0f, 100.0f, shininess ); // No longer depends on material "DiffuseReflectionRatio"

                // The blend mode is assigned to Mode directly, using the same opacity test as the
                // other routines.
                outMaterial.Mode = MaterialConverter.BlendModeFromTransparent(alphaValue != 1.0f);
                outMaterial.Color = diffuseColor;
                outMaterial.ConceptualColor = diffuseColor;
                outMaterial.EmissionColor = emissionColor;
                outMaterial.Opacity = alphaValue;
                outMaterial.MainTexAmount = 0;
            }
            catch (Exception e)
            {
                DebugLog("CreateNavisWorksShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
        }
            
        /// <summary>
        /// Returns null when the slot is absent. Otherwise every field is filled, with defaults for
        /// missing keys, so Filename can still be empty and GetRhinoTextureValid has to be checked.
        /// </summary>
        private RhinoTextureInfo GetRhinoTexture(JObject m, string whichMap)
        {
            RhinoTextureInfo retval = null;
            if (ValidProperty(m, whichMap))
            {
                m = (JObject)m[whichMap];
                retval = new RhinoTextureInfo();
                retval.Filename = GetString(m, "Filename", "");
                retval.AlphaConstant = GetFloat(m, "AlphaConstant", 1);
                retval.RotationAngle = GetFloat(m, "RotationAngle", 0);
                retval.URepeat = GetFloat(m, "U-Repeat", 1);
                retval.VRepeat = GetFloat(m, "V-Repeat", 1);
                retval.UOffset = GetFloat(m, "U-Offset", 0);
                retval.VOffset = GetFloat(m, "V-Offset", 0);
            }
            return retval;
        }
            
        /// <summary>
        /// A slot counts only when it exists and names a file.
        /// </summary>
        private bool GetRhinoTextureValid(RhinoTextureInfo rhinoTex)
        {
            return rhinoTex != null && !string.IsNullOrEmpty(rhinoTex.Filename);
        }
            
        /// <summary>
        /// Colors are 0–255 arrays scaled by 1/255 and then raised to 1/2.2. A bitmap combined with
        /// a transparency texture becomes one cutout texture with the bitmap as color. A
        /// transparency texture alone becomes a cutout with strength 0. A valid bump slot is
        /// applied at full strength.
        /// </summary>
        private void CreateRhinoShader(Material outMaterial, JObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                // full disclosure: This was never updated to work with IMF version 7+

                Color diffuseColor = GetColor(m, "DiffuseColor", Color.White, 1.0f/255f);
                // Emission defaults to black and is converted the same way as the diffuse color.
                Color emissionColor = GetColor(m, "EmissionColor", Color.Black, 1.0f/255f);
                float reflectivity = GetFloat(m, "Reflectivity", 0);
                float transparency = GetFloat(m, "Transparency", 0);
                float alphaValue = 1.0f - transparency;

                RhinoTextureInfo bitmapTexture = null;
                RhinoTextureInfo bumpTexture = null;
                RhinoTextureInfo transparencyTexture = null;
                JObject texturesObj = (JObject)m["Textures"];
                if (texturesObj != null)
                {
                    bitmapTexture = GetRhinoTexture(texturesObj, "Bitmap");
                    bumpTexture = GetRhinoTexture(texturesObj, "Bump");
                    transparencyTexture = GetRhinoTexture(texturesObj, "Transparency");
                }

                if (GetRhinoTextureValid(bitmapTexture))
                {
                    // A valid transparency slot takes priority as the texture's main image, and
                    // the bitmap becomes its color layer.
                    if (!GetRhinoTextureValid(transparencyTexture))
                    {
                        outMaterial.MainTex = new Texture(bitmapTexture.Filename, true, Texture.TextureType.Normal);
                    }
                    else
                    {
                        outMaterial.MainTex = new Texture(transparencyTexture.Filename, true, Texture.TextureType.Cutout, bitmapTexture.Filename);
                    }

                    // The bitmap's AlphaConstant becomes the texture strength. Repeats and offsets
                    // go straight into scale and offset, with rotation about the UV origin.
                    outMaterial.MainTexAmount = bitmapTexture.AlphaConstant;
                    outMaterial.MainTex_UVRotationCenter = Vec2.Zero;
                    outMaterial.MainTex_Angle = bitmapTexture.RotationAngle;
                    var uOffset = bitmapTexture.UOffset;
                    var vOffset = bitmapTexture.VOffset;
                    outMaterial.MainTex_ScaleAndOffset = new Vec4(bitmapTexture.URepeat, bitmapTexture.VRepeat, uOffset, vOffset);
                }
                else
                {
                    // Without a bitmap, a transparency map is still applied for its cutout shape,
                    // but texture strength is 0.
                    if (GetRhinoTextureValid(transparencyTexture))
                    {
                        outMaterial.MainTex = new Texture(transparencyTexture.Filename, true, Texture.TextureType.Cutout);
                    }

                    outMaterial.MainTexAmount = 0;
                }

                // A bump slot that names a file is applied at fixed strength 1. Otherwise BumpMap
                // and BumpAmount keep whatever Material had.
                if (GetRhinoTextureValid(bumpTexture))
                {
                    outMaterial.BumpMap = new Texture(bumpTexture.Filename, true, Texture.TextureType.Bump);
                    outMaterial.BumpAmount = 1;
                }

                outMaterial.ReflectAmount = reflectivity;
                outMaterial.Mode = MaterialConverter.BlendModeFromTransparent(alphaValue != 1.0f);
                outMaterial.Color = diffuseColor;
                outMaterial.ConceptualColor = diffuseColor;
                outMaterial.EmissionColor = emissionColor;
                outMaterial.Opacity = alphaValue;
            }
            catch (Exception e)
            {
                DebugLog("CreateRhinoShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
        }
            
        /// <summary>
        /// Returns null when the slot is absent. Scale and OriginOffset take their values only from
        /// three-entry arrays.
        /// </summary>
        private ObjTextureInfo GetObjTexture(JObject m, string whichMap)
        {
            ObjTextureInfo retval = null;
            if (ValidProperty(m, whichMap))
            {
                m = (JObject)m[whichMap];
                retval = new ObjTextureInfo();
                retval.Filename = GetString(m, "Filename", "");

                retval.Scale = GetVec3(m, "Scale", Vec3.One);

                retval.OriginOffset = GetVec3(m, "OriginOffset", Vec3.Zero);

                retval.TextureResolution = GetFloat(m, "TextureResolution", 0);
                retval.BumpMultiplier = GetFloat(m, "BumpMultiplier", 0);
            }
            return retval;
        }
            
        /// <summary>
        /// A slot counts only when it exists and names a file.
        /// </summary>
        private bool GetObjTextureValid(ObjTextureInfo ObjTex)
        {
            return ObjTex != null && !string.IsNullOrEmpty(ObjTex.Filename);
        }
            
        /// <summary>
        /// OBJ layout: AlphaScale for opacity, a diffuse color, a specular color used only for
        /// reflection, and Kd_Diffuse, bump_Bump and d_Alpha texture slots under Textures.
        /// </summary>
        private void CreateObjShader(Material outMaterial, JObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                // full disclosure: This was never updated to work with IMF version 7+
                
                float alpha = GetFloat(m, "AlphaScale", 1.0f);
                // Both colors are array-form and raised to 1/2.2 with no premul.
                Color diffuseColor = GetColor(m, "DiffuseColor", Color.White);
                // Reflection is 30% of this color's grayscale clamped to 0..1, so a grayscale of
                // 0.5 gives 0.15. Gray is used when the array is missing.
                Color specularColor = GetColor(m, "SpecularColor", Color.Gray);
                
                ObjTextureInfo diffuseTexture = null;
                ObjTextureInfo bumpTexture = null;
                ObjTextureInfo alphaTexture = null;

                JObject texturesObj = (JObject)m["Textures"];

                if (texturesObj != null)
                {
                    diffuseTexture = GetObjTexture(texturesObj, "Kd_Diffuse");
                    bumpTexture = GetObjTexture(texturesObj, "bump_Bump");
                    alphaTexture = GetObjTexture(texturesObj, "d_Alpha");
                }

                if (GetObjTextureValid(diffuseTexture))
                {
                    // With an alpha map, that map becomes the cutout image and the diffuse file
                    // becomes its color layer.
                    if (!GetObjTextureValid(alphaTexture))
                    {
                        outMaterial.MainTex = new Texture(diffuseTexture.Filename, true, Texture.TextureType.Normal);
                    }
                    else
                    {
                        outMaterial.MainTex = new Texture(alphaTexture.Filename, true, Texture.TextureType.Cutout, diffuseTexture.Filename);
                    }

                    outMaterial.MainTexAmount = 1f;
                    
                    // Only the X and Y of Scale and OriginOffset are used. Scale [2, 3, 1] with
                    // offset [0.5, 0, 0] gives (2, 3, 0.5, 0).
                    outMaterial.MainTex_ScaleAndOffset = new Vec4(diffuseTexture.Scale.X, diffuseTexture.Scale.Y, diffuseTexture.OriginOffset.X, diffuseTexture.OriginOffset.Y);
                }
                else
                {
                    if (GetObjTextureValid(alphaTexture))
                    {
                        outMaterial.MainTex = new Texture(alphaTexture.Filename, true, Texture.TextureType.Cutout);
                    }

                    outMaterial.MainTexAmount = 0;
                }

                // The bump strength is the slot's BumpMultiplier, which defaults to 0 when
                // missing.
                if (GetObjTextureValid(bumpTexture))
                {
                    outMaterial.BumpMap = new Texture(bumpTexture.Filename, true, Texture.TextureType.Bump);
                    outMaterial.BumpAmount = bumpTexture.BumpMultiplier;
                }

                // fine approximation, matches original reflectivity
                outMaterial.ReflectAmount = MaterialConverter.Clamp01(specularColor.Grayscale) * 0.3f;
                // The blend mode depends on AlphaScale alone. An alpha texture doesn't switch to a
                // cutout mode here.
                outMaterial.Mode = MaterialConverter.BlendModeFromTransparent(alpha != 1.0f);
                outMaterial.Color = diffuseColor;
                outMaterial.ConceptualColor = diffuseColor;
                outMaterial.Opacity = alpha;
            }
            catch (Exception e)
            {
                DebugLog("CreateObjShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
        }

        /// <summary>
        /// FBX layout: labelled Diffuse and Emissive colors with no scaling or gamma, Opacity
        /// clamped to 0..1, Shininess / 100 as glossiness, and optional Texture, TransparentColor
        /// Texture and Bump Texture objects that each carry a FileName.
        /// </summary>
        private void CreateFBXShader(Material outMaterial, JObject m, int id, out bool isTransparent)
        {
            isTransparent = false;
            try
            {
                outMaterial.Color = GetColorWithLabels(m, "Diffuse", Color.White);
                outMaterial.EmissionColor = GetColorWithLabels(m, "Emissive", Color.Black);
                outMaterial.Opacity = MaterialConverter.Clamp01(GetFloat(m, "Opacity", 1));
                outMaterial.ReflectAmount = 0;
                // Shininess 50 gives glossiness 0.5, and 100 or more clamps to 1.
                outMaterial.ReflectGlossiness = MaterialConverter.Clamp01(GetFloat(m, "Shininess", 1) / 100.0f);

                string cutoutFileName = "";

                JObject alphaObj = ValidProperty(m, "TransparentColor Texture") ? (JObject)m["TransparentColor Texture"] : null;
                if (alphaObj != null)
                {
                    cutoutFileName = GetString(alphaObj, "FileName", "");
                }

                JObject mainTexObj = ValidProperty(m, "Texture") ? (JObject)m["Texture"] : null;

                // Texture strength starts at 0 and becomes 1 whenever a Texture object is present.
                // When both file names are empty, tex stays null and MainTex is set to null.
                outMaterial.MainTexAmount = 0f;

                if (mainTexObj != null)
                {
                    string mainTexFileName = GetString(mainTexObj, "FileName", "");

                    Texture tex = null;
                    
                    if (mainTexFileName != "" || cutoutFileName != "")
                    {
                        if (cutoutFileName == "")
                        {
                            tex = new Texture(mainTexFileName, true);
                        }
                        else
                        {
                            // With a cutout file, the transparent-color texture supplies alpha and
                            // the main file supplies the color layer.
                            tex = new Texture(cutoutFileName, true, Texture.TextureType.Cutout, mainTexFileName);
                        }
                    }

                    outMaterial.MainTex = tex;
                    outMaterial.MainTexAmount = 1f;
                }
                else if (cutoutFileName != "")
                {
                    // A cutout texture alone sets MainTex but leaves strength at 0.
                    outMaterial.MainTex = new Texture(cutoutFileName, true, Texture.TextureType.Cutout);
                }

                JObject bumpObj = ValidProperty(m, "Bump Texture") ? (JObject)m["Bump Texture"] : null;

                if (bumpObj != null)
                {
                    string bumpFileName = GetString(bumpObj, "FileName", "");

                    if (bumpFileName != "")
                    {
                        // The bump is applied only with a non-empty file name, at fixed strength
                        // 1.
                        outMaterial.BumpMap = new Texture(bumpFileName, true, Texture.TextureType.Bump);
                        outMaterial.BumpAmount = 1.0f;
                    }
                }

                // Opacity below 1 selects Fade. Otherwise a cutout file selects CutoutWithAlpha,
                // and neither gives Opaque. The decision comes after all textures so it can see
                // the cutout file name.
                outMaterial.Mode = outMaterial.Opacity != 1.0 ? 
                    BlendModePortable.Fade :
                    (cutoutFileName == "" ? 
                        BlendModePortable.Opaque : 
                        BlendModePortable.CutoutWithAlpha);
                outMaterial.ConceptualColor = outMaterial.Color;
            }
            catch (Exception e)
            {
                DebugLog("CreateObjShader Exception " + e.Message + "\n\n" + e.StackTrace);
                outMaterial.Name = e.Message;
            }
        }
        
        /// <summary>
        /// Fills one dictionary per Revit schema, mapping schema-specific property names to generic
        /// names, then reverses each so that a generic name finds the schema key. Several keys in
        /// one schema may share a generic target, and the reverse map keeps the one enumerated
        /// first. For a dictionary filled only by additions, that is the declaration order.
        /// </summary>
        private void CreateSchemaMaps()
        {
            RevitSchemaMaps = new Dictionary<string, Dictionary<string, string>>();

            RevitSchemaMapsRev = new Dictionary<string, Dictionary<string, string>>();

            // Water entries matter only for schema inference. Once a WaterSchema type is known,
            // CreateRevitShader returns the fixed preset before any MapName lookup.
            var waterSts = new Dictionary<string, string>{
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
                {"water_refr_depth", "generic_refr_depth"}, {"common_Tint_toggle", "common_Tint_toggle"}, {"common_Tint_color", "common_Tint_color"}
            };

            RevitSchemaMaps.Add("WaterSchema", waterSts);

            // transmittance_map and refr_color both target generic_diffuse, and the reverse map
            // keeps transmittance_map. Glazing's reflectance key feeds the reflectivity that
            // scales glass opacity.
            var refractionSts = new Dictionary<string, string>{
                {"glazing_color_by_object", "color_by_object"},
                {"transmittance_map","generic_diffuse"},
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
                {"glazing_refr_depth", "generic_refr_depth"}, {"common_Tint_toggle", "common_Tint_toggle"},
                {"common_Tint_color", "common_Tint_color"}
            };
            RevitSchemaMaps.Add("GlazingSchema", refractionSts);
            
            // Mirror's diffuse key is mirror_tintcolor. CreateRevitShader forces a mirror's
            // reflect amount to 1 regardless of the reflectivity entry here. Of the two
            // round-corner keys, the map one is kept.
            var reflectorSts = new Dictionary<string, string>{
                {"mirror_color_by_object","color_by_object"},
                {"mirror_tintcolor", "generic_diffuse"},
                {"mirror_diffuse_image_fade", "generic_diffuse_image_fade"},
                {"mirror_reflectivity_at_0deg", "generic_reflectivity_at_0deg"},
                {"mirror_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
                {"mirror_glossiness", "generic_glossiness"},
                {"mirror_is_metal", "generic_is_metal"},
                {"mirror_transparency", "generic_transparency"},
                {"mirror_transparency_image_fade", "generic_transparency_image_fade"},
                {"mirror_refraction_index", "generic_refraction_index"},
                {"mirror_refraction_translucency_weight","generic_refraction_translucency_weight"},
                {"mirror_cutout_opacity","generic_cutout_opacity"},
                {"mirror_backface_cull", "generic_backface_cull"},
                {"mirror_self_illum_luminance", "generic_self_illum_luminance"},
                {"mirror_self_illum_color_temperature", "generic_self_illum_color_temperature"},
                {"mirror_bump_amount", "generic_bump_amount"},
                {"mirror_reflection_glossy_samples", "generic_reflection_glossy_samples"},
                {"mirror_refraction_glossy_samples", "generic_refraction_glossy_samples"},
                {"round_corner_radius_map", "generic_roundcorners_radius"},
                {"round_corner_radius_BOF", "generic_roundcorners_radius"},
                {"mirror_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials"},
                {"mirror_refl_depth", "generic_refl_depth"}, {"common_Tint_toggle", "common_Tint_toggle"},
                {"common_Tint_color", "common_Tint_color"} };

            RevitSchemaMaps.Add("MirrorSchema", reflectorSts);

            // Ceramic routes its pattern map and amount to the generic bump slots, so pattern
            // images become bump maps. ceramic_type and ceramic_application are read by literal
            // name in CreateRevitShader.
            var ceramicSts = new Dictionary<string, string>{
                {"ceramic_color_by_object","color_by_object"},
                {"ceramic_color", "generic_diffuse"},
                {"ceramic_diffuse_image_fade","generic_diffuse_image_fade"},
                {"reflectivity_at_0deg", "generic_reflectivity_at_0deg"},
                {"reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
                {"refl_gloss", "generic_glossiness"},
                {"ceramic_is_metal", "generic_is_metal"},
                {"ceramic_transparency", "generic_transparency"},
                {"ceramic_transparency_image_fade","generic_transparency_image_fade"},
                {"ceramic_refraction_index", "generic_refraction_index"},
                {"ceramic_refraction_translucency_weight", "generic_refraction_translucency_weight"},
                {"ceramic_cutout_opacity", "generic_cutout_opacity"},
                {"ceramic_backface_cull", "generic_backface_cull"},
                {"ceramic_self_illum_luminance", "generic_self_illum_luminance"},
                {"ceramic_self_illum_color_temperature", "generic_self_illum_color_temperature"},
                {"ceramic_pattern_amount","generic_bump_amount"},
                {"ceramic_pattern_map","generic_bump_map"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"ceramic_refraction_glossy_samples", "generic_refraction_glossy_samples"},
                {"ceramic_ao_on","generic_ao_on"},
                {"ceramic_ao_samples","generic_ao_samples"},
                {"ceramic_ao_distance","generic_ao_distance"},
                {"ceramic_ao_details","generic_ao_details"},
                {"round_corner_radius_map", "generic_roundcorners_radius"},
                {"round_corner_radius_BOF", "generic_roundcorners_radius"},
                {"ceramic_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"ceramic_refl_depth", "generic_refl_depth"}, {"common_Tint_toggle", "common_Tint_toggle"},
                {"common_Tint_color", "common_Tint_color"}
            };

            RevitSchemaMaps.Add("CeramicSchema", ceramicSts);

            // Concrete's reflectivity key brdf_0_degree_refl is shared with masonry, stone and
            // plastic. The key is looked up only within the detected schema, so the sharing causes
            // no clash.
            var concreteSts = new Dictionary<string, string>{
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
                {"concrete_bump_map","generic_bump_map"},
                {"concrete_ao_on","generic_ao_on"},
                {"concrete_ao_samples","generic_ao_samples"},
                {"concrete_ao_distance","generic_ao_distance"},
                {"concrete_ao_details","generic_ao_details"},
                {"round_corner_radius_map", "generic_roundcorners_radius"},
                {"round_corner_radius_BOF", "generic_roundcorners_radius"},
                {"concrete_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"concrete_refl_depth", "generic_refl_depth"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"common_Tint_toggle", "common_Tint_toggle"},
                {"common_Tint_color", "common_Tint_color"}
            };

            RevitSchemaMaps.Add("ConcreteSchema", concreteSts);

            // Decal is the only schema that maps generic_self_illum_filter_map. For every other
            // schema MapName returns that generic name unchanged.
            var decalSts = new Dictionary<string, string>{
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
                {"decApp_refraction_glossy_samples", "generic_refraction_glossy_samples"}, {"common_Tint_toggle", "common_Tint_toggle"}, {"common_Tint_color", "common_Tint_color"}
            };
            RevitSchemaMaps.Add("DecalAppearanceSchema", decalSts);

            // Hardwood has no entry for generic_reflectivity_at_0deg, so that lookup uses the
            // generic name directly. The hardwood_finish bonus in CreateRevitShader adds
            // reflection on top.
            var hardwoodSts = new Dictionary<string, string>{
                {"hardwood_color_by_object","color_by_object"},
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
                {"hardwood_imperfections_amount","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"hardwood_refraction_glossy_samples", "generic_refraction_glossy_samples"},
                {"hardwood_ao_on","generic_ao_on"},
                {"hardwood_ao_samples","generic_ao_samples"},
                {"hardwood_ao_distance","generic_ao_distance"},
                {"hardwood_ao_details","generic_ao_details"},
                {"round_corner_radius_map", "generic_roundcorners_radius"},
                {"round_corner_radius_BOF", "generic_roundcorners_radius"},
                {"hardwood_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"hardwood_refl_depth", "generic_refl_depth"},
                {"common_Tint_toggle", "common_Tint_toggle"}, {"common_Tint_color", "common_Tint_color"}
            };
            RevitSchemaMaps.Add("HardwoodSchema", hardwoodSts);
            
            // Masonry routes its pattern height and map to the generic bump slots, as ceramic
            // does.
            var masonryCMUSts = new Dictionary<string, string>{
                {"masonrycmu_color_by_object","color_by_object"},
                {"masonrycmu_color", "generic_diffuse"},
                {"masonrycmu_diffuse_image_fade","generic_diffuse_image_fade"},
                {"brdf_0_degree_refl", "generic_reflectivity_at_0deg"},
                {"masonrycmu_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
                {"refl_gloss", "generic_glossiness"},
                {"masonrycmu_is_metal", "generic_is_metal"},
                {"masonrycmu_transparency", "generic_transparency"},
                {"masonrycmu_transparency_image_fade","generic_transparency_image_fade"},
                {"masonrycmu_refraction_index", "generic_refraction_index"},
                {"masonrycmu_refraction_translucency_weight", "generic_refraction_translucency_weight"},
                {"masonrycmu_cutout_opacity", "generic_cutout_opacity"},
                {"masonrycmu_backface_cull", "generic_backface_cull"},
                {"masonrycmu_self_illum_luminance", "generic_self_illum_luminance"},
                {"masonrycmu_self_illum_color_temperature", "generic_self_illum_color_temperature"},
                {"masonrycmu_pattern_height","generic_bump_amount"},
                {"masonrycmu_pattern_map","generic_bump_map"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"masonrycmu_refraction_glossy_samples", "generic_refraction_glossy_samples"},
                {"masonrycmu_ao_on","generic_ao_on"},
                {"masonrycmu_ao_samples","generic_ao_samples"},
                {"masonrycmu_ao_distance","generic_ao_distance"},
                {"masonrycmu_ao_details","generic_ao_details"},
                {"round_corner_radius_map", "generic_roundcorners_radius"},
                {"round_corner_radius_BOF", "generic_roundcorners_radius"},
                {"masonrycmu_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"masonrycmu_refl_depth", "generic_refl_depth"},
                {"common_Tint_toggle", "common_Tint_toggle"}, {"common_Tint_color", "common_Tint_color"}
            };
            RevitSchemaMaps.Add("MasonryCMUSchema", masonryCMUSts);

            // diffuse_color is declared before diffuse_asset, and reflectivity_at_0deg before its
            // _asset variant, so the reverse map resolves each pair to the first name.
            var metalSts = new Dictionary<string, string>{
                {"metal_color_by_object","color_by_object"},
                {"diffuse_color", "generic_diffuse"},
                {"diffuse_asset","generic_diffuse"},
                {"metal_diffuse_image_fade","generic_diffuse_image_fade"},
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
                {"metal_pattern_height","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"metal_refraction_glossy_samples", "generic_refraction_glossy_samples"},
                {"metal_ao_on","generic_ao_on"},
                {"metal_ao_samples","generic_ao_samples"},
                {"metal_ao_distance","generic_ao_distance"},
                {"metal_ao_details","generic_ao_details"},
                {"round_corner_radius_map", "generic_roundcorners_radius"},
                {"round_corner_radius_BOF", "generic_roundcorners_radius"},
                {"metal_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"metal_refl_depth", "generic_refl_depth"},
                {"common_Tint_toggle", "common_Tint_toggle"}, {"common_Tint_color", "common_Tint_color"}
            };
            RevitSchemaMaps.Add("MetalSchema", metalSts);

            // metallicpaint_base_color is declared before diffuse, so it is the key used for
            // generic_diffuse.
            var metalliPaintSts = new Dictionary<string, string>{
                {"metallicpaint_pearl_color_by_object","color_by_object"},
                {"metallicpaint_base_color", "generic_diffuse"},
                {"diffuse", "generic_diffuse"},
                {"metallicpaint_diffuse_image_fade","generic_diffuse_image_fade"},
                {"reflectivity_at_0deg", "generic_reflectivity_at_0deg"},
                {"reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
                {"glossiness","generic_glossiness"},
                {"metallicpaint_is_metal", "generic_is_metal"},
                {"metallicpaint_transparency", "generic_transparency"},
                {"metallicpaint_transparency_image_fade","generic_transparency_image_fade"},
                {"metallicpaint_pearl_ior", "generic_refraction_index"},
                {"metallicpaint_cutout_opacity", "generic_cutout_opacity"},
                {"metallicpaint_backface_cull", "generic_backface_cull"},
                {"metallicpaint_self_illum_luminance", "generic_self_illum_luminance"},
                {"metallicpaint_self_illum_color_temperature", "generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"metallicpaint_reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"metallicpaint_refraction_glossy_samples", "generic_refraction_glossy_samples"},
                {"metallicpaint_ao_on","generic_ao_on"},
                {"metallicpaint_ao_samples","generic_ao_samples"},
                {"metallicpaint_ao_distance","generic_ao_distance"},
                {"metallicpaint_ao_details","generic_ao_details"},
                {"round_corner_radius_map", "generic_roundcorners_radius"},
                {"round_corner_radius_BOF", "generic_roundcorners_radius"},
                {"metallicpaint_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"metallicpaint_refl_depth", "generic_refl_depth"},
                {"common_Tint_toggle", "common_Tint_toggle"}, {"common_Tint_color", "common_Tint_color"}};

            RevitSchemaMaps.Add("MetallicPaintSchema", metalliPaintSts);

            // Plastic's glossiness key is refr_gloss and its transparency key is the unprefixed
            // transparency.
            var plasticVinylSts = new Dictionary<string, string>{
                {"plasticvinyl_color_by_object", "color_by_object"},
                {"plasticvinyl_color", "generic_diffuse"},
                {"plasticvinyl_diffuse_image_fade", "generic_diffuse_image_fade"},
                {"brdf_0_degree_refl", "generic_reflectivity_at_0deg"},
                {"plasticvinyl_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
                {"refr_gloss", "generic_glossiness"},
                {"plasticvinyl_is_metal", "generic_is_metal"},
                {"transparency", "generic_transparency"},
                {"plasticvinyl_transparency_image_fade","generic_transparency_image_fade"},
                {"plasticvinyl_refraction_index", "generic_refraction_index"},
                {"refr_translucency","generic_refraction_translucency_weight"},
                {"plasticvinyl_cutout_opacity", "generic_cutout_opacity"},
                {"plasticvinyl_backface_cull", "generic_backface_cull"},
                {"plasticvinyl_self_illum_luminance", "generic_self_illum_luminance"},
                {"plasticvinyl_self_illum_color_temperature", "generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map","generic_bump_map"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"refraction_glossy_samples", "generic_refraction_glossy_samples"},
                {"plasticvinyl_ao_on","generic_ao_on"},
                {"plasticvinyl_ao_samples","generic_ao_samples"},
                {"plasticvinyl_ao_distance","generic_ao_distance"},
                {"plasticvinyl_ao_details","generic_ao_details"},
                {"round_corner_radius_map", "generic_roundcorners_radius"},
                {"round_corner_radius_BOF", "generic_roundcorners_radius"},
                {"plasticvinyl_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"plasticvinyl_refl_depth", "generic_refl_depth"},
                {"plasticvinyl_refr_depth", "generic_refr_depth"}, {"common_Tint_toggle", "common_Tint_toggle"},
                {"common_Tint_color", "common_Tint_color"}
            };

            RevitSchemaMaps.Add("PlasticVinylSchema", plasticVinylSts);

            // The prism schemas map a prefixed tint toggle and have no tint color entry, so the
            // tint color lookup falls back to the generic name common_Tint_color.
            var prismLayeredSts = new Dictionary<string, string>{
                {"prism_layered_color_by_object","color_by_object"},
                {"diffuse_map", "generic_diffuse"},
                {"diffuse_color", "generic_diffuse"},
                {"diffuse_image_fade","generic_diffuse_image_fade"},
                {"reflectivity_normal", "generic_reflectivity_at_0deg"},
                {"prism_layered_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
                {"glossiness","generic_glossiness"},
                {"prism_layered_is_metal", "generic_is_metal"},
                {"prism_layered_transparency", "generic_transparency"},
                {"prism_layered_transparency_image_fade","generic_transparency_image_fade"},
                {"prism_layered_refraction_index", "generic_refraction_index"},
                {"prism_layered_refraction_translucency_weight", "generic_refraction_translucency_weight"},
                {"cutout_opacity_map", "generic_cutout_opacity"},
                {"prism_layered_backface_cull", "generic_backface_cull"},
                {"prism_layered_self_illum_luminance", "generic_self_illum_luminance"},
                {"prism_layered_self_illum_color_temperature", "generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"prism_layered_common_Tint_toggle", "common_Tint_toggle"}
            };

            RevitSchemaMaps.Add("PrismLayeredSchema", prismLayeredSts);

            // diffuse_map is declared before diffuse_color, so generic_diffuse resolves to
            // diffuse_map, as it does for the layered schema.
            var prismMetalSts = new Dictionary<string, string>{
                {"prism_metal_color_by_object","color_by_object"},
                {"diffuse_map", "generic_diffuse"},
                {"diffuse_color", "generic_diffuse"},
                {"diffuse_image_fade","generic_diffuse_image_fade"},
                {"reflectivity_normal", "generic_reflectivity_at_0deg"},
                {"prism_metal_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
                {"glossiness","generic_glossiness"},
                {"prism_metal_is_metal", "generic_is_metal"},
                {"prism_metal_transparency", "generic_transparency"},
                {"prism_metal_transparency_image_fade","generic_transparency_image_fade"},
                {"prism_metal_refraction_index", "generic_refraction_index"},
                {"prism_metal_refraction_translucency_weight", "generic_refraction_translucency_weight"},
                {"cutout_opacity_map", "generic_cutout_opacity"},
                {"prism_metal_backface_cull", "generic_backface_cull"},
                {"prism_metal_self_illum_luminance", "generic_self_illum_luminance"},
                {"prism_metal_self_illum_color_temperature", "generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"prism_metal_common_Tint_toggle", "common_Tint_toggle"}
            };
            RevitSchemaMaps.Add("PrismMetalSchema", prismMetalSts);

            // opaque_albedo and opaque_f0 are this schema's diffuse and reflectivity keys.
            var prismOpaqueSts = new Dictionary<string, string>{
                {"prism_opaque_color_by_object","color_by_object"},
                {"opaque_albedo", "generic_diffuse"},
                {"prism_opaque_diffuse_image_fade","generic_diffuse_image_fade"},
                {"opaque_f0", "generic_reflectivity_at_0deg"},
                {"prism_opaque_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
                {"glossiness","generic_glossiness"},
                {"prism_opaque_is_metal", "generic_is_metal"},
                {"prism_opaque_transparency", "generic_transparency"},
                {"prism_opaque_transparency_image_fade","generic_transparency_image_fade"},
                {"prism_opaque_refraction_index", "generic_refraction_index"},
                {"prism_opaque_refraction_translucency_weight", "generic_refraction_translucency_weight"},
                {"cutout_opacity_map", "generic_cutout_opacity"},
                {"prism_opaque_backface_cull", "generic_backface_cull"},
                {"prism_opaque_self_illum_luminance", "generic_self_illum_luminance"},
                {"prism_opaque_self_illum_color_temperature", "generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"prism_opaque_common_Tint_toggle", "common_Tint_toggle"}
            };
            RevitSchemaMaps.Add("PrismOpaqueSchema", prismOpaqueSts);

            // Transparency maps to the generic slot, so a positive value marks the material
            // transparent in CreateRevitShader.
            var prismTransparentSts = new Dictionary<string, string>{
                {"prism_transparent_color_by_object","color_by_object"},
                {"transparent_color", "generic_diffuse"},
                {"prism_transparent_diffuse_image_fade","generic_diffuse_image_fade"},
                {"prism_transparent_reflectivity_at_0deg", "generic_reflectivity_at_0deg"},
                {"prism_transparent_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
                {"glossiness","generic_glossiness"},
                {"prism_transparent_is_metal", "generic_is_metal"},
                {"transparency", "generic_transparency"},
                {"prism_transparent_transparency_image_fade","generic_transparency_image_fade"},
                {"transparent_ior", "generic_refraction_index"},
                {"prism_transparent_refraction_translucency_weight", "generic_refraction_translucency_weight"},
                {"cutout_opacity_map", "generic_cutout_opacity"},
                {"prism_transparent_backface_cull", "generic_backface_cull"},
                {"prism_transparent_self_illum_luminance", "generic_self_illum_luminance"},
                {"prism_transparent_self_illum_color_temperature", "generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"prism_transparent_common_Tint_toggle", "common_Tint_toggle"}
            };
            RevitSchemaMaps.Add("PrismTransparentSchema", prismTransparentSts);

            // Two keys target generic_bump_map, and solidglass_bump_map is kept. Solid glass is
            // also one of the two types that get the glass preset in CreateRevitShader.
            var solidglassSts = new Dictionary<string, string>{
                {"solidglass_color_by_object","color_by_object"},
                {"solidglass_transmittance_custom_color", "generic_diffuse"},
                {"diffuse_color", "generic_diffuse"},
                {"solidglass_diffuse_image_fade","generic_diffuse_image_fade"},
                {"solidglass_reflectance","generic_reflectivity_at_0deg"},
                {"solidglass_glossiness","generic_glossiness"},
                {"solidglass_is_metal", "generic_is_metal"},
                {"solidglass_transparency", "generic_transparency"},
                {"solidglass_transparency_image_fade","generic_transparency_image_fade"},
                {"solidglass_refr_ior", "generic_refraction_index"},
                {"solidglass_refraction_translucency_weight", "generic_refraction_translucency_weight"},
                {"solidglass_cutout_opacity", "generic_cutout_opacity"},
                {"solidglass_backface_cull", "generic_backface_cull"},
                {"solidglass_self_illum_luminance", "generic_self_illum_luminance"},
                {"solidglass_self_illum_color_temperature", "generic_self_illum_color_temperature"},
                {"solidglass_bump_amount", "generic_bump_amount"},
                {"solidglass_bump_map", "generic_bump_map"},
                {"bump_map_asset","generic_bump_map"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"refraction_glossy_samples", "generic_refraction_glossy_samples"},
                {"round_corner_radius_map", "generic_roundcorners_radius"},
                {"round_corner_radius_BOF", "generic_roundcorners_radius"},
                {"solidglass_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"solidglass_refl_depth", "generic_refl_depth"},
                {"solidglass_refr_depth", "generic_refr_depth"}, {"common_Tint_toggle", "common_Tint_toggle"},
                {"common_Tint_color", "common_Tint_color"}
            };
            RevitSchemaMaps.Add("SolidGlassSchema", solidglassSts);

            // Stone mirrors the concrete and masonry layout, with its own prefixed keys for color
            // and transparency.
            var stoneSts = new Dictionary<string, string>{
                {"stone_color_by_object","color_by_object"},
                {"stone_color", "generic_diffuse"},
                {"stone_diffuse_image_fade","generic_diffuse_image_fade"},
                {"brdf_0_degree_refl", "generic_reflectivity_at_0deg"},
                {"stone_reflectivity_at_90deg", "generic_reflectivity_at_90deg"},
                {"refl_gloss", "generic_glossiness"},
                {"stone_is_metal", "generic_is_metal"},
                {"stone_transparency", "generic_transparency"},
                {"stone_transparency_image_fade","generic_transparency_image_fade"},
                {"stone_refraction_index", "generic_refraction_index"},
                {"stone_refraction_translucency_weight", "generic_refraction_translucency_weight"},
                {"stone_cutout_opacity", "generic_cutout_opacity"},
                {"stone_backface_cull", "generic_backface_cull"},
                {"stone_self_illum_luminance", "generic_self_illum_luminance"},
                {"stone_self_illum_color_temperature", "generic_self_illum_color_temperature"},
                {"bump_amount","generic_bump_amount"},
                {"bump_map","generic_bump_map"},
                {"reflection_glossy_samples","generic_reflection_glossy_samples"},
                {"stone_refraction_glossy_samples", "generic_refraction_glossy_samples"},
                {"stone_ao_on","generic_ao_on"},
                {"stone_ao_samples","generic_ao_samples"},
                {"stone_ao_distance","generic_ao_distance"},
                {"stone_ao_details","generic_ao_details"},
                {"round_corner_radius_map", "generic_roundcorners_radius"},
                {"round_corner_radius_BOF", "generic_roundcorners_radius"},
                {"stone_roundcorners_allow_different_materials","generic_roundcorners_allow_different_materials"},
                {"stone_refl_depth", "generic_refl_depth"},
                {"common_Tint_toggle", "common_Tint_toggle"}, {"common_Tint_color", "common_Tint_color"}
            };
            RevitSchemaMaps.Add("StoneSchema", stoneSts);

            // The reflectivity key Refl_0_deg starts with a capital letter. JObject property
            // lookups are case-sensitive, so the capital R has to be kept.
            var wallPaintSts = new Dictionary<string, string>{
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
                {"bump_amount","generic_bump_amount"},
                {"bump_map_asset","generic_bump_map"},
                {"wallpaint_reflection_glossy_samples", "generic_reflection_glossy_samples"},
                {"wallpaint_refraction_glossy_samples", "generic_refraction_glossy_samples"},
                {"wallpaint_ao_on", "generic_ao_on"},
                {"wallpaint_ao_samples", "generic_ao_samples"},
                {"wallpaint_ao_distance", "generic_ao_distance"},
                {"wallpaint_ao_details", "generic_ao_details"},
                {"round_corner_radius_map", "generic_roundcorners_radius"},
                {"round_corner_radius_BOF", "generic_roundcorners_radius"},
                {"wallpaint_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials"},
                {"wallpaint_refl_depth", "generic_refl_depth"}, {"common_Tint_toggle", "common_Tint_toggle"},
                {"common_Tint_color", "common_Tint_color"}
            };
            RevitSchemaMaps.Add("WallPaintSchema", wallPaintSts);

            // build the reverse maps: generic name -> first schema-specific name
            foreach (var schemaMap in RevitSchemaMaps)
            {
                // Each schema gets a fresh reverse map. The ContainsKey check keeps the first key
                // per generic name, so Add never sees a duplicate.
                var reverseMap = new Dictionary<string, string>();
                foreach (var entry in schemaMap.Value)
                {
                    if (!reverseMap.ContainsKey(entry.Value))
                    {
                        reverseMap.Add(entry.Value, entry.Key);
                    }
                }
                RevitSchemaMapsRev[schemaMap.Key] = reverseMap;
            }
        }


        /// <summary>
        /// The last ID passed to the instance conversion. Only the Revit texture parser's log
        /// messages read it, and every user of the shared instance overwrites it.
        /// </summary>
        private int currentlyConvertingId = -1;

        /// <summary>
        /// The constructor does no work. Schema maps are built on the first Revit conversion
        /// instead.
        /// </summary>
        public MaterialConverter(){
        }       
    }
}
