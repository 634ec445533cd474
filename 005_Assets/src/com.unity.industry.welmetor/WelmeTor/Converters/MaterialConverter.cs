#if UNITY_EDITOR || (UNITY_STANDALONE_WIN && !UNITY_EDITOR)
using UnityEngine;
using WelmeTor.Format.Json;
using WelmeTor.Format.Source;
using WelmeTor.Format.Resources;
using System.Collections.Generic;
using System.Linq;
using System;
using Material = WelmeTor.Format.Resources.Material;


namespace WelmeTor.MaterialConverterPortable_UNUSED
{
public class MaterialConverter
{
    public static Action<string> DebugLogCallback;
    public static Action<string> DebugLogWarningCallback;

    int currentlyConvertingId = -1;
    Dictionary<string, Dictionary<string, string>> RevitSchemaMaps;
    Dictionary<string, Dictionary<string, string>> RevitSchemaMapsRev;

    class TextureMapData
    {
        public float scaleU = 1.0f;
        public float scaleV = 1.0f;
        public float offsetU = 0.0f;
        public float offsetV = 0.0f;
        public float angle = 0.0f;
        public float colorGain = 1.0f;
        public string imageName;
    }

    private static float pow(float f, float f2) { return (float)System.Math.Pow(f, f2); }
    private static float sqrt(float f) { return (float)System.Math.Sqrt(f); }
    private static float clamp(float f, float mi, float ma) { return f < mi ? mi : f > ma ? ma : f; }
    private static float clamp01(float f) { return clamp(f, 0, 1); }
    private static void DebugLog(string v) { if (DebugLogCallback != null) DebugLogCallback(v); }
    private static void DebugLogWarning(string v) { if (DebugLogWarningCallback != null) DebugLogWarningCallback(v); }


    public static BlendModePortable BlendModeFromTransparent(bool transparent) {
        return transparent ? BlendModePortable.Fade : BlendModePortable.Opaque;
    }
    string MapName(Dictionary<string, string> map, string name) {
        if (map != null && map.ContainsKey(name))
            return map[name];
        return name;
    }
    Color sRGBToLinear(int r, int g, int b) {
        return new Color(pow((float)r / 255.0f, 2.2f), pow((float)g / 255.0f, 2.2f), pow((float)b / 255.0f, 2.2f), 1.0f);
    }

    private static bool ValidProperty(JsonObject m, string name) {
        return !m.IsNullOrEmpty(name);
    }

    private static string GetRevitString(JsonObject m, string name, string fallback) {
        string retVal = fallback;
        try {
            if (ValidProperty(m, name) && m[name].IsObject && ValidProperty(m[name].AsObject, "Value"))
                retVal = m[name]["Value"].AsValue.StringValue;
        }
        catch (Exception e) {
            DebugLog("Warning: GetRevitString() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
        }

        return retVal;
    }
    private static float GetRevitFloat(JsonObject m, string name, float fallback) {
        float retVal = fallback;
        try {
            if (ValidProperty(m, name) && m[name].IsObject && ValidProperty(m[name].AsObject, "Value"))
                retVal = m[name]["Value"].AsValue.FloatValue;
        }
        catch (Exception e) {
            DebugLog("Warning: GetRevitFloat() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
        }

        return retVal;
    }
    private static float GetFloat(JsonObject m, string name, float fallback) {
        float retVal = fallback;
        try {
            if (ValidProperty(m, name))
                retVal = m[name].AsValue.FloatValue;
        }
        catch (Exception e) {
            DebugLog("Warning: GetFloat() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
        }
        return retVal;
    }
    private static bool GetBool(JsonObject m, string name, bool fallback) {
        bool retVal = fallback;
        try {
            if (ValidProperty(m, name))
                retVal = m[name].AsValue.BoolValue;
        }
        catch (Exception e) {
            DebugLog("Warning: GetBool() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
        }
        return retVal;
    }
    private static string GetString(JsonObject m, string name, string fallback) {
        string retVal = fallback;
        try {
            if (ValidProperty(m, name))
                retVal = m[name].AsValue.StringValue;
        }
        catch (Exception e) {
            DebugLog("Warning: GetString() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
        }
        return retVal;
    }
    private static Color GetColorWithLabels(JsonObject m, string name, Color fallback, float premul = 1.0f) {
        Color retVal = fallback;
        try {
            JsonObject arr = ValidProperty(m, name) ? m[name].AsObject : null;
            if (arr != null) {
                retVal.r = GetFloat(arr, "red", 1) * premul;
                retVal.g = GetFloat(arr, "green", 1) * premul;
                retVal.b = GetFloat(arr, "blue", 1) * premul;
                retVal.a = GetFloat(arr, "alpha", 1) * premul;
            }
        }
        catch (Exception e) {
            DebugLog("Warning: GetColorWithLabels() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
        }
        return retVal;
    }
    private static Color GetColor(JsonObject m, string name, Color fallback, float premul = 1.0f, float gamma = 2.2f) {
        Color retVal = fallback;
        try {
            if (ValidProperty(m, name) && m[name].IsArray) {
                JsonArray arr = m[name].AsArray;
                if (arr.Count == 3) {
                    var v = arr.AsVector3;
                    retVal = new Color(pow(v.X * premul, 1.0f / gamma), pow(v.Y * premul, 1.0f / gamma), pow(v.Z * premul, 1.0f / gamma), 1);
                }
                else {
                    var v = arr.AsVector4;
                    retVal = new Color(pow(v.X * premul, 1.0f / gamma), pow(v.Y * premul, 1.0f / gamma), pow(v.Z * premul, 1.0f / gamma), v.W * premul);
                }
            }
        }
        catch (Exception e) {
            DebugLog("Warning: GetColor() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
        }
        return retVal;
    }
    private static Vector3 GetVector3(JsonObject m, string name, Vector3 fallback) {
        Vector3 retVal = fallback;
        try {
            if (ValidProperty(m, name) && m[name].IsArray) {
                JsonArray arr = m[name].AsArray;
                if (arr.Count == 3) {
                    var v = arr.AsVector3;
                    retVal = new Vector3(v.X, v.Y, v.Z);
                }
            }
        }
        catch (Exception e) {
            DebugLog("Warning: Getvec() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
        }
        return retVal;
    }
    private static Color GetRevitColor(JsonObject m, string name) {
        return GetRevitColor(m, name, Color.white);
    }
    private static Color GetRevitColor(JsonObject m, string name, Color fallback) {
        Color retVal = fallback;
        try {
            if (ValidProperty(m, name) && ValidProperty(m[name].AsObject, "Value") && m[name]["Value"].IsArray) {
                if (m[name]["Value"].AsArray.Count == 3) {
                    var v = m[name]["Value"].AsArray.AsVector3;
                    retVal = new Color(pow(v.X, 1.0f / 2.2f), pow(v.Y, 1.0f / 2.2f), pow(v.Z, 1.0f / 2.2f), 1);
                }
                else {
                    var v = m[name]["Value"].AsArray.AsVector4;
                    retVal = new Color(pow(v.X, 1.0f / 2.2f), pow(v.Y, 1.0f / 2.2f), pow(v.Z, 1.0f / 2.2f), v.W);
                }
            }
        }
        catch (Exception e) {
            DebugLog("Warning: GetRevitColor() Exception " + name + "\n\n" + e.Message + "\n\n" + e.StackTrace);
        }
        return retVal;
    }

    static float rsmul(float x, float curve) {
        return curve * x / (2f * curve * x - curve - x + 1);
    }
    void CreateWaterShader(WelmeTorMaterialData outMaterial) {
        outMaterial.Color = new Color(0.5f, 0.8f, 1, 1);
        outMaterial.ConceptualColor = outMaterial.Color;
        outMaterial.Opacity = 0.7f;
        outMaterial.ReflectAmount = 0.88f;
        outMaterial.ReflectGlossiness = 0.92f;
        outMaterial.Tint = new Color(0.93f, 1, 1, 1);
        outMaterial.BumpMap = new WelmeTorTextureData("waves-bump-fallback", false, WelmeTorTextureData.TextureType.Bump);
        outMaterial.BumpAmount = 1;
        outMaterial.MainTexAmount = 0;
        outMaterial.IsAnimatedWater = true;

    }
    JsonObject RevitAccessPath(JsonObject m, List<string> li) {
        JsonObject curr = m;
        foreach (string n in li) {
            if (n == "*" && curr.Count == 1)
                curr = curr.ElementAt(0).Value.AsObject;
            else if (curr.ContainsKey(n))
                curr = curr[n].AsObject;
            else
                return null;
        }
        return curr;
    }

    TextureMapData RevitLookForTextureMap(JsonObject m, string name) {
        JsonObject o = RevitAccessPath(m, new List<string>() { name, "ConnectedValues", "*", "Value" });

        if (o != null)
        {
            string bitmap = "";
            try {
                bitmap = o["unifiedbitmap_Bitmap"]["Value"].AsValue.StringValue;
            }
            catch(Exception) {
                DebugLog("Missing unifiedbitmap_Bitmap key for " + name + " " + currentlyConvertingId);
            }
            if (bitmap == "")
                return null;
            var retVal = new TextureMapData();

            var prefix = "";
            if (ValidProperty(o, "texture_RealWorldScaleX"))
                prefix = "texture_";
            else if (ValidProperty(o, "unifiedbitmap_RealWorldScaleX"))
                prefix = "unifiedbitmap_";
            else
                DebugLog("Warning, unexpected material prefix: " + name + " (skipping scaling and rotation parameters)");
            
            if (prefix != "") {
                retVal.scaleU = o[prefix + "RealWorldScaleX"]["Value"].AsValue.FloatValue;
                retVal.scaleV = o[prefix + "RealWorldScaleY"]["Value"].AsValue.FloatValue;
                retVal.offsetU = o[prefix + "RealWorldOffsetX"]["Value"].AsValue.FloatValue;
                retVal.offsetV = o[prefix + "RealWorldOffsetY"]["Value"].AsValue.FloatValue;
                retVal.angle = o[prefix + "WAngle"]["Value"].AsValue.FloatValue;
            }

            retVal.scaleU = 1.0f / retVal.scaleU;
            retVal.scaleV = 1.0f / retVal.scaleV;
            retVal.offsetU = retVal.scaleU * retVal.offsetU;
            retVal.offsetV = retVal.scaleV * retVal.offsetV;
            retVal.colorGain = o["unifiedbitmap_RGBAmount"]["Value"].AsValue.FloatValue;
            retVal.imageName = bitmap;
            return retVal;
        }
        return null;
    }

    void CreateRevitShader(WelmeTorMaterialData outMaterial, JsonObject data, int id, out bool isTransparent) {
        if (RevitSchemaMapsRev == null)
            CreateSchemaMaps();
        Dictionary<string, string> currschemaMapRev = null;
        string revitType = "";
        JsonObject m = data["Appearance"].AsObject;
        if (m != null) {
            revitType = GetRevitString(m, "BaseSchema", "NO_SCHEMA_AVALABLE");
            if (revitType == "NO_SCHEMA_AVALABLE")
            {
                foreach (var sch in RevitSchemaMapsRev)
                {
                    if (ValidProperty(m, sch.Value["generic_diffuse"]))
                    {
                        revitType = sch.Key;
                        break;
                    }
                }
                if (revitType == "NO_SCHEMA_AVALABLE" && ValidProperty(m, "glazing_reflectance"))
                    revitType = "GlazingSchema";
                if (revitType == "NO_SCHEMA_AVALABLE" && ValidProperty(m, "metal_color"))
                    revitType = "MetalSchema";
                if (revitType == "NO_SCHEMA_AVALABLE" && ValidProperty(m, "generic_diffuse"))
                    revitType = "GenericSchema";

                if (revitType == "NO_SCHEMA_AVALABLE")
                    DebugLog("NO_SCHEMA_AVALABLE " + revitType + " " + id + " failed to infer material type " + string.Join("\n", m.Select(x => x.Key).ToArray()));
                else
                    DebugLog("Fallback found: revitType inferred to be " + revitType + "\n" + string.Join("\n", m.Select(x => x.Key).ToArray()));
            }
            currschemaMapRev = RevitSchemaMapsRev.ContainsKey(revitType) ? RevitSchemaMapsRev[revitType] : null;
        }
        if (m == null || (currschemaMapRev == null && revitType != "GenericSchema")) {

            m = data["Generic"].AsObject;
            if (m == null) {
                outMaterial.Init(BlendModePortable.Opaque);
                outMaterial.Color = new Color(1, 0, 0, 1);
                outMaterial.ConceptualColor = outMaterial.Color;
                outMaterial.EmissionColor = Color.black;
                outMaterial.MaterialSource = Types.Revit;
                isTransparent = false;

                DebugLog("Generic fallback failed " + id);
                return;
            }

            DebugLog("Using Generic fallback " + id);
            float fallbackOpacity = 1 - GetFloat(m, "Transparency", 0);
            outMaterial.Init(BlendModeFromTransparent(fallbackOpacity != 1f));
            outMaterial.Color = GetColor(m, "Color", new Color(1, 1, 0, 1), 1/255.0f, 1f);
            outMaterial.ConceptualColor = outMaterial.Color;
            outMaterial.Opacity = fallbackOpacity;
            isTransparent = fallbackOpacity != 1f;
            outMaterial.ReflectAmount = 0;
            outMaterial.MaterialSource = Types.Revit;
            return;
        }

        if (revitType == "WaterSchema") {
            CreateWaterShader(outMaterial);
            isTransparent = true;
            return;
        }

        float transparency = 0;
        var transMap = RevitLookForTextureMap(m, MapName(currschemaMapRev, "generic_transparency"));
        bool hasTransMap = false;
        if (transMap != null)
            hasTransMap = true;
        else
            transparency = GetRevitFloat(m, MapName(currschemaMapRev, "generic_transparency"), 0);
        bool isTrueGlass = (revitType == "GlazingSchema" || revitType == "SolidGlassSchema");
        if (transMap == null)
            transMap = RevitLookForTextureMap(m, MapName(currschemaMapRev, "metal_perforations_shader"));
        bool isRealAlpha = isTrueGlass || transparency > 0;
        var blendMode = transMap != null && !isRealAlpha ? BlendModePortable.CutoutWithAlpha : BlendModeFromTransparent(isRealAlpha);
        outMaterial.Init(blendMode);

        var diffuseMap = RevitLookForTextureMap(m, MapName(currschemaMapRev, "generic_diffuse"));
        WelmeTorTextureData mainTex = null;
        if (diffuseMap != null || transMap != null) {
            var map = diffuseMap != null ? diffuseMap : transMap;
            outMaterial.MainTex_ScaleAndOffset = new Vector4(map.scaleU, map.scaleV, map.offsetU, map.offsetV);
            outMaterial.MainTex_Angle = map.angle;
        }
        if (diffuseMap != null)
        {
            mainTex = new WelmeTorTextureData(diffuseMap.imageName, true, WelmeTorTextureData.TextureType.Normal);
            outMaterial.MainTex = mainTex;
            outMaterial.MainTexAmount = mainTex == null ? 0 : GetRevitFloat(m, MapName(currschemaMapRev, "generic_diffuse_image_fade"), 1);
            outMaterial.MainTexGain = diffuseMap.colorGain;
        }
        else {
            outMaterial.MainTexAmount = 0;
        }

        Color color = GetRevitColor(m, MapName(currschemaMapRev, "generic_diffuse"), Color.white);
        float reflectivity = GetRevitFloat(m, MapName(currschemaMapRev, "generic_reflectivity_at_0deg"), 0);

        float glossiness = GetRevitFloat(m, MapName(currschemaMapRev, "generic_glossiness"), 0.95f);

        float reflectAmount = reflectivity;
        float specularAmount = -1;
        float specularSize = -1;
        outMaterial.ReflectMetal = GetRevitFloat(m, MapName(currschemaMapRev, "generic_is_metal"), 0);
        outMaterial.SpecularMetal = GetRevitFloat(m, MapName(currschemaMapRev, "generic_is_metal"), 0);
        if (revitType == "MirrorSchema")
            reflectAmount = 1;
        float opacity = 1 - transparency;
        if (isTrueGlass)
            opacity *= reflectivity * 0.8f;
        float opacityFloor = 0.1f;
        opacity = opacity == 0 ? 0 : opacity * (1 - opacityFloor) + opacityFloor;
        outMaterial.Opacity = opacity;
        isTransparent = isRealAlpha;
        bool bumpFromMetal = false;
        var bumpMap = RevitLookForTextureMap(m, MapName(currschemaMapRev, "generic_bump_map"));
        if (bumpMap == null) {
            bumpFromMetal = true;
            bumpMap = RevitLookForTextureMap(m, "metal_pattern_shader");
        }

        if (bumpMap != null) {
            var bump = new WelmeTorTextureData(bumpMap.imageName, true, WelmeTorTextureData.TextureType.Bump);
            outMaterial.BumpMap = bump;
            if (bumpFromMetal)
                outMaterial.BumpAmount = GetRevitFloat(m, "metal_pattern_height", 0);
            else
                outMaterial.BumpAmount = GetRevitFloat(m, MapName(currschemaMapRev, "generic_bump_amount"), 0);
            
        }
        else
            outMaterial.BumpAmount = 0;

        float emissionLux = GetRevitFloat(m, MapName(currschemaMapRev, "generic_self_illum_luminance"), 0);
        emissionLux = Mathf.Sqrt(emissionLux) * 0.015f;
        emissionLux *= 8;
        outMaterial.EmissionColor = emissionLux * GetRevitColor(m, MapName(currschemaMapRev, "generic_self_illum_filter_map"), Color.black);

        var tint = Color.white;

        if (GetRevitFloat(m, MapName(currschemaMapRev, "common_Tint_toggle"), 0) != 0)
            tint = GetRevitColor(m, MapName(currschemaMapRev, "common_Tint_color"));
        float ceramicType = GetRevitFloat(m, "ceramic_type", -1);
        if (ceramicType != -1)
        {
            float ceramicApplication = GetRevitFloat(m, "ceramic_application", 0);

            if (ceramicApplication == 0) {
                glossiness = 0.97f;
                reflectAmount = 0.3f;
            }
            else if (ceramicApplication == 1) {
                glossiness = 0.6f;
                reflectAmount = 0.15f;
            }
            else if (ceramicApplication == 2) {
                glossiness = 0.2f;
                reflectAmount = 0;
            }
        }

        float metalType = GetRevitFloat(m, "metal_type", -1);
        if (metalType != -1)
        {
            float metalFinish = GetRevitFloat(m, "metal_finish", 3);
            if (metalType == 0) { //Aluminum
                color *= sRGBToLinear(220, 220, 220);
                reflectAmount = 0.75f;
            }
            else if (metalType == 1) { //Anodized
                color *= GetRevitColor(m, "metal_color", Color.white);
                reflectAmount = 0.9f;
                metalFinish = 3;
            }
            else if (metalType == 2) { //Chrome Plated
                color *= sRGBToLinear(230, 230, 230);
                reflectAmount = 0.97f;
            }
            else if (metalType == 3) { //Copper
                color *= sRGBToLinear(245, 184, 142);
                reflectAmount = 0.96f;
            }
            else if (metalType == 4) { //Gold
                color *= sRGBToLinear(240, 218, 127);
                reflectAmount = 0.96f;
            }
            else if (metalType == 5) { //Nickel
                color *= sRGBToLinear(198, 179, 145);
                reflectAmount = 0.75f;
            }
            else if (metalType == 6) { //Silver
                color *= sRGBToLinear(220, 220, 220);
                reflectAmount = 0.9f;
            }
            else if (metalType == 7) { //Stainless Steel
                color *= sRGBToLinear(220, 220, 220);
                reflectAmount = 0.9f;
                metalFinish = 3;
            }

            float newGlossiness = 1;
            if (metalFinish == 0) {
                newGlossiness = 0.97f;
            }
            else if (metalFinish == 1) {
                newGlossiness = 0.85f;
            }
            else if (metalFinish == 2) {
                newGlossiness = 0.6f;
            }
            else if (metalFinish == 3) {
                newGlossiness = 0.3f;
            }
            else
                DebugLog("Unexpected metal_finish " + metalFinish);

            glossiness = newGlossiness;
            outMaterial.ReflectMetal = 1;;
            outMaterial.SpecularMetal = 1;
        }
        if (isTrueGlass) {
            reflectAmount = 0.98f;
            outMaterial.OpacityStyle = 0.4f;
            if (revitType == "SolidGlassSchema")
                outMaterial.ReflectByAngle = 0.84f;
            glossiness = 0.92f;
        }
        if(transMap != null) {
            outMaterial.Cull = 0;
            outMaterial.MainTex = new WelmeTorTextureData(transMap.imageName, true,
                hasTransMap ? WelmeTorTextureData.TextureType.CutoutNormal : WelmeTorTextureData.TextureType.Cutout,
                diffuseMap == null ? "" : diffuseMap.imageName
                );
            outMaterial.MainTexAmount = GetRevitFloat(m, MapName(currschemaMapRev, "generic_diffuse_image_fade"), 1);
        }
        float hardwoodFinish = GetRevitFloat(m, "hardwood_finish", -1);
        if (hardwoodFinish != -1)
        {
            reflectAmount = clamp01(reflectAmount + 0.2f * clamp01((3 - hardwoodFinish) / 3));
        }


        outMaterial.Color = color;
        outMaterial.Tint = tint;

        outMaterial.ReflectAmount = reflectAmount;
        outMaterial.ReflectGlossiness = glossiness;
        if (specularAmount == -1) {
            specularAmount = 3 * reflectAmount * (1 + clamp01(glossiness - 0.6f) / 0.4f);
        }
        if (specularSize == -1) {
            specularSize = 0.35f * (1 - glossiness) + 0.1f;
        }
        outMaterial.SpecularAmount = specularAmount;
        outMaterial.SpecularSize = specularSize;

        outMaterial.MaterialSource = Types.Revit;

        var unifiedMaterial = data["Generic"].AsObject;
        if (unifiedMaterial != null)
            outMaterial.ConceptualColor = GetColor(unifiedMaterial, "Color", new Color(1, 1, 0, 1), 1/255.0f, 1f);
        else
            outMaterial.ConceptualColor = outMaterial.Color;
        outMaterial.Name = "(" + revitType + ")";
    }

    void CreateGenericShader(WelmeTorMaterialData outMaterial, JsonObject m, out bool isTransparent) {
        isTransparent = false;
        try {
            
            float opacity = (ValidProperty(m,"mat.opacity")) ? m["mat.opacity"].AsArray[0].AsFloatValue : 1;
            BlendModePortable blendMode = BlendModeFromTransparent(opacity != 1f);
            string imageFile = GetString(m, "tex.file", "");
            WelmeTorTextureData tex = null;
            if (imageFile != "") {
                bool isPng = (imageFile.Substring(imageFile.Length - 3).ToLower() == "png") ? true : false;
                tex = new WelmeTorTextureData(imageFile, true, WelmeTorTextureData.TextureType.Normal);
                if ((blendMode == BlendModePortable.Opaque) &&
                    isPng)
                    outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
            }
            outMaterial.Init(blendMode);
            Color color = Color.white;
            var materials = ValidProperty(m, "clr.diffuse") ? m["clr.diffuse"].AsArray : null;
            if (materials != null) {
                color.r = materials[0].AsFloatValue;
                color.g = materials[1].AsFloatValue;
                color.b = materials[2].AsFloatValue;
                color.a = 1;
            }

            outMaterial.Color = color;
            outMaterial.ConceptualColor = color;
            outMaterial.Opacity = opacity;
            isTransparent = opacity != 1f;
            if (tex != null) {
                outMaterial.MainTex = tex;
                outMaterial.MainTexAmount = 1;
            }
            else {
                outMaterial.MainTexAmount = 0;
            }
            
        }
        catch (Exception e) {
            DebugLog("Exception " + e.Message + "\n\n" + e.StackTrace);
            outMaterial.Name = e.Message;
        }
        outMaterial.MaterialSource = Types.Other;
    }
    void CreateSketchUpShader(WelmeTorMaterialData outMaterial, JsonObject m, out bool isTransparent) {
        isTransparent = false;
        try {
            float opacity = GetFloat(m, "Opacity", 1f);
            BlendModePortable blendMode = BlendModeFromTransparent(opacity != 1f);
            string imageFile = GetString(m, "Texture", "");
            WelmeTorTextureData tex = null;
            if (imageFile != "") {
                bool isPng = (imageFile.Substring(imageFile.Length - 3).ToLower() == "png") ? true : false;
                tex = new WelmeTorTextureData(imageFile, true, WelmeTorTextureData.TextureType.Normal);
                if ((blendMode == BlendModePortable.Opaque) &&
                    isPng)
                    outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
            }
            outMaterial.Init(blendMode);
            Color color = GetColorWithLabels(m, "Color", Color.white, 1/255.0f);
            outMaterial.Color = color;
            outMaterial.ConceptualColor = color;
            outMaterial.Opacity = opacity;
            isTransparent = opacity != 1f;
            if (tex != null) {
                outMaterial.MainTex = tex;
                outMaterial.MainTexAmount = 1;
            }
            else {
                outMaterial.MainTexAmount = 0;
            }
            
            
            outMaterial.Name = "";
        }
        catch (Exception e) {
            DebugLog("Exception " + e.Message + "\n\n" + e.StackTrace);
            outMaterial.Name = e.Message;
        }
        outMaterial.MaterialSource = Types.SketchUp;
    }
    void CreateArchiCADShader(WelmeTorMaterialData outMaterial, JsonObject m, int id, out bool isTransparent) {
        isTransparent = false;
        try {
            float opacity = 1 - GetFloat(m, "Transparency", 0f);
            BlendModePortable blendMode = BlendModeFromTransparent(opacity != 1f);
            string textureName = GetString(m, "TextureName", "");
            WelmeTorTextureData tex = null;
            if (textureName != "") {
                bool isPng = GetBool(m, "IsTransparentPattern", false);
                bool hasAlpha = GetBool(m, "HasAlphaChannel", false);
                tex = new WelmeTorTextureData(textureName, true, WelmeTorTextureData.TextureType.Normal);
                if ((blendMode == BlendModePortable.Opaque) &&
                    hasAlpha && isPng)
                    outMaterial.SwitchToCutoutWithAlphaIfTransparentTexture = true;
                outMaterial.MainTex_Angle = GetFloat(m, "TextureRotation", 0);
                outMaterial.MainTex_ScaleAndOffset.x = 1 / GetFloat(m, "ScaleX", 1);
                outMaterial.MainTex_ScaleAndOffset.y = 1 / GetFloat(m, "ScaleY", 1);
            }
            if (opacity < 0.7f) {
                outMaterial.ReflectAmount = 0.8f;
                outMaterial.OpacityStyle = 0.5f;
                outMaterial.ReflectGlossiness = 0.94f;
            } else {
                outMaterial.ReflectAmount = 0.6f * RenderTools.Linstep(60f, 100f, GetFloat(m, "Shininess", 0f));
                outMaterial.ReflectGlossiness = 0.9f;
            }
            outMaterial.Init(blendMode);
            Color color = Color.white;

            var materials = ValidProperty(m, "DiffuseColor") ? m["DiffuseColor"].AsArray : null;
            if (materials != null) {
                color.r = materials[0].AsFloatValue;
                color.g = materials[1].AsFloatValue;
                color.b = materials[2].AsFloatValue;
                color.a = 1;
            }

            outMaterial.Color = color;
            outMaterial.ConceptualColor = color;
            outMaterial.Opacity = opacity;
            isTransparent = opacity != 1f;
            
            if (tex != null) {
                outMaterial.MainTex = tex;
                outMaterial.MainTexAmount = 1;
            }
            else {
                outMaterial.MainTexAmount = 0;
            }
            outMaterial.Name = "";
        }
        catch (Exception e) {
            DebugLog("CreateArchiCADShader Exception " + e.Message + "\n\n" + e.StackTrace);
            outMaterial.Name = e.Message;
        }
        outMaterial.MaterialSource = Types.SketchUp;
    }

    void CreateNavisWorksShader(WelmeTorMaterialData outMaterial, JsonObject m, int id, out bool isTransparent) {
        isTransparent = false;
        try {
            Color diffuseColor = GetColor(m, "Diffuse", Color.white);
            Color emissiveColor = GetColor(m, "Emissive", Color.black);
            float shininess = GetFloat(m, "Shininess", 0);
            float opacity = 1 - GetFloat(m, "Transparency", 0);
            outMaterial.ReflectAmount = 0.6f * RenderTools.Linstep(60f, 100f, shininess);
            outMaterial.Mode = BlendModeFromTransparent(opacity != 1f);
            isTransparent = opacity != 1f;
            outMaterial.Color = diffuseColor;
            outMaterial.ConceptualColor = diffuseColor;
            outMaterial.EmissionColor = emissiveColor;
            outMaterial.Opacity = opacity;
            outMaterial.MainTexAmount = 0;
        }
        catch (Exception e) {
            DebugLog("CreateNavisWorksShader Exception " + e.Message + "\n\n" + e.StackTrace);
            outMaterial.Name = e.Message;
        }
    }

    RhinoTextureInfo GetRhinoTexture(JsonObject m, string whichMap) {
        RhinoTextureInfo rhinoTex = null;
        if (ValidProperty(m, whichMap)) {
            m = m[whichMap].AsObject;
            rhinoTex = new RhinoTextureInfo();
            {
                rhinoTex.Filename = GetString(m, "Filename", "");
                rhinoTex.AlphaConstant = GetFloat(m, "AlphaConstant", 1f);
                rhinoTex.RotationAngle = GetFloat(m, "RotationAngle", 0f);
                rhinoTex.URepeat = GetFloat(m, "U-Repeat", 1f);
                rhinoTex.VRepeat = GetFloat(m, "V-Repeat", 1f);
                rhinoTex.UOffset = GetFloat(m, "U-Offset", 0f);
                rhinoTex.VOffset = GetFloat(m, "V-Offset", 0f);
            }
        }
        return rhinoTex;
    }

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


    bool GetRhinoTextureValid(RhinoTextureInfo rhinoTex) {
        return rhinoTex != null && !string.IsNullOrEmpty(rhinoTex.Filename);
    }
    void CreateRhinoShader(WelmeTorMaterialData outMaterial, JsonObject m, int id, out bool isTransparent) {
        isTransparent = false;
        try {
            Color diffuseColor = GetColor(m, "DiffuseColor", Color.white, 1/255.0f);
            Color emissiveColor = GetColor(m, "EmissionColor", Color.black, 1/255.0f);
            float reflectivity = GetFloat(m, "Reflectivity", 0f);
            float transparency = GetFloat(m, "Transparency", 0f);
            float opacity = 1 - transparency;

            RhinoTextureInfo diffuseTex = null;
            RhinoTextureInfo bumpTex = null;
            RhinoTextureInfo transparentTex = null;
            var unityTextures = m["Textures"].AsObject;
            if(unityTextures != null) {
                diffuseTex = GetRhinoTexture(unityTextures, "Bitmap");
                bumpTex = GetRhinoTexture(unityTextures, "Bump");
                transparentTex = GetRhinoTexture(unityTextures, "Transparency");
            }
            if(GetRhinoTextureValid(diffuseTex)) {
                if (!GetRhinoTextureValid(transparentTex))
                    outMaterial.MainTex = new WelmeTorTextureData(diffuseTex.Filename, true, WelmeTorTextureData.TextureType.Normal);
                else
                    outMaterial.MainTex = new WelmeTorTextureData(transparentTex.Filename, true, WelmeTorTextureData.TextureType.Cutout, diffuseTex.Filename);
                outMaterial.MainTexAmount = diffuseTex.AlphaConstant;
                outMaterial.MainTex_UVRotationCenter = Vector2.zero;
                outMaterial.MainTex_Angle = diffuseTex.RotationAngle;

                var u = diffuseTex.UOffset;
                var v = diffuseTex.VOffset;

               outMaterial.MainTex_ScaleAndOffset = new Vector4(diffuseTex.URepeat, diffuseTex.VRepeat, u, v);
            } else {
                if (GetRhinoTextureValid(transparentTex))
                    outMaterial.MainTex = new WelmeTorTextureData(transparentTex.Filename, true, WelmeTorTextureData.TextureType.Cutout);
                outMaterial.MainTexAmount = 0;
            }
            if (GetRhinoTextureValid(bumpTex)) {
                outMaterial.BumpMap = new WelmeTorTextureData(bumpTex.Filename, true, WelmeTorTextureData.TextureType.Bump);
                outMaterial.BumpAmount = 1;
            }
            outMaterial.ReflectAmount = reflectivity;
            outMaterial.Mode = BlendModeFromTransparent(opacity != 1f);
            isTransparent = opacity != 1f;
            outMaterial.Color = diffuseColor;
            outMaterial.ConceptualColor = diffuseColor;
            outMaterial.EmissionColor = emissiveColor;
            outMaterial.Opacity = opacity;
        }
        catch (Exception e) {
            DebugLog("CreateRhinoShader Exception " + e.Message + "\n\n" + e.StackTrace);
            outMaterial.Name = e.Message;
        }
    }
    ObjTextureInfo GetObjTexture(JsonObject m, string whichMap) {
        ObjTextureInfo ObjTex = null;
        if (ValidProperty(m, whichMap)) {
            m = m[whichMap].AsObject;
            ObjTex = new ObjTextureInfo();
            ObjTex.Filename = GetString(m, "Filename", "");
            ObjTex.Scale = GetVector3(m, "Scale", Vector3.one);
            ObjTex.OriginOffset = GetVector3(m, "OriginOffset", Vector3.zero);
            ObjTex.TextureResolution = GetFloat(m, "TextureResolution", 0f);
            ObjTex.BumpMultiplier = GetFloat(m, "BumpMultiplier", 0f);
        }
        return ObjTex;
    }

    private class ObjTextureInfo
    {
        public string Filename;
        public float BumpMultiplier;
        public float TextureResolution;
        public Vector3 OriginOffset;
        public Vector3 Scale;
    }
    bool GetObjTextureValid(ObjTextureInfo ObjTex) {
        return ObjTex != null && !string.IsNullOrEmpty(ObjTex.Filename);
    }
    void CreateObjShader(WelmeTorMaterialData outMaterial, JsonObject m, int id, out bool isTransparent) {
        isTransparent = false;
        try {
            float opacity = GetFloat(m, "AlphaScale", 1f);
            Color diffuseColor = GetColor(m, "DiffuseColor", Color.white);
            Color specularColor = GetColor(m, "SpecularColor", Color.gray);

            ObjTextureInfo diffuseTex = null;
            ObjTextureInfo bumpTex = null;
            ObjTextureInfo transparentTex = null;
            var unityTextures = m["Textures"].AsObject;
            if (unityTextures != null) {
                diffuseTex = GetObjTexture(unityTextures, "Kd_Diffuse");
                bumpTex = GetObjTexture(unityTextures, "bump_Bump");
                transparentTex = GetObjTexture(unityTextures, "d_Alpha");
            }
            if (GetObjTextureValid(diffuseTex)) {
                if (!GetObjTextureValid(transparentTex))
                    outMaterial.MainTex = new WelmeTorTextureData(diffuseTex.Filename, true, WelmeTorTextureData.TextureType.Normal);
                else
                    outMaterial.MainTex = new WelmeTorTextureData(transparentTex.Filename, true, WelmeTorTextureData.TextureType.Cutout, diffuseTex.Filename);
                outMaterial.MainTexAmount = 1;
                outMaterial.MainTex_ScaleAndOffset = new Vector4(diffuseTex.Scale.x, diffuseTex.Scale.y, diffuseTex.OriginOffset.x, diffuseTex.OriginOffset.y);
            }
            else {
                if (GetObjTextureValid(transparentTex))
                    outMaterial.MainTex = new WelmeTorTextureData(transparentTex.Filename, true, WelmeTorTextureData.TextureType.Cutout);
                outMaterial.MainTexAmount = 0;
            }
            if (GetObjTextureValid(bumpTex)) {
                outMaterial.BumpMap = new WelmeTorTextureData(bumpTex.Filename, true, WelmeTorTextureData.TextureType.Bump);
                outMaterial.BumpAmount = bumpTex.BumpMultiplier;
            }
            outMaterial.ReflectAmount = clamp01(specularColor.grayscale) * 0.3f;
            outMaterial.Mode = BlendModeFromTransparent(opacity != 1f);
            isTransparent = opacity != 1f;
            outMaterial.Color = diffuseColor;
            outMaterial.ConceptualColor = diffuseColor;
            outMaterial.Opacity = opacity;
        }
        catch (Exception e) {
            DebugLog("CreateObjShader Exception " + e.Message + "\n\n" + e.StackTrace);
            outMaterial.Name = e.Message;
        }
    }
    void CreateFBXShader(WelmeTorMaterialData outMaterial, JsonObject m, int id, out bool isTransparent) {
        isTransparent = false;
        try {
            outMaterial.Color = GetColorWithLabels(m, "Diffuse", Color.white);
            outMaterial.EmissionColor = GetColorWithLabels(m, "Emissive", Color.black);
            outMaterial.Opacity = clamp01(GetFloat(m, "Opacity", 1));
            outMaterial.ReflectAmount = 0;
            outMaterial.ReflectGlossiness = clamp01(GetFloat(m, "Shininess", 1)/100.0f);
            string transparentMapFile = "";
            var transColorTexture = ValidProperty(m, "TransparentColor Texture") ? m["TransparentColor Texture"].AsObject : null;
            if (transColorTexture != null) {
                transparentMapFile = GetString(transColorTexture, "FileName", "");
            }
            var diffuseTexture = ValidProperty(m, "Texture") ? m["Texture"].AsObject : null;
            outMaterial.MainTexAmount = 0;
            if (diffuseTexture != null) {
                string imageFile = GetString(diffuseTexture, "FileName", "");
                WelmeTorTextureData tex = null;
                if (imageFile != "" || transparentMapFile != "") {
                    if (transparentMapFile == "")
                        tex = new WelmeTorTextureData(imageFile, true, WelmeTorTextureData.TextureType.Normal);
                    else
                        tex = new WelmeTorTextureData(transparentMapFile, true, WelmeTorTextureData.TextureType.Cutout, imageFile);
                }
                outMaterial.MainTex = tex;
                outMaterial.MainTexAmount = 1;
            } else if (transparentMapFile != "") {
                outMaterial.MainTex = new WelmeTorTextureData(transparentMapFile, true, WelmeTorTextureData.TextureType.Cutout);
            }
            var bumpTexture = ValidProperty(m, "Bump Texture") ? m["Bump Texture"].AsObject : null;
            if (bumpTexture != null) {
                string imageFile = GetString(bumpTexture, "FileName", "");
                if (imageFile != "") {
                    outMaterial.BumpMap = new WelmeTorTextureData(imageFile, true, WelmeTorTextureData.TextureType.Bump);
                    outMaterial.BumpAmount = 1;
                }
            }
            outMaterial.Mode = (outMaterial.Opacity != 1) ?
                BlendModePortable.Fade :
                (transparentMapFile == "") ? BlendModePortable.Opaque : BlendModePortable.CutoutWithAlpha;
            isTransparent = outMaterial.Opacity != 1;
            outMaterial.ConceptualColor = outMaterial.Color;
        }
        catch (Exception e) {
            DebugLog("CreateObjShader Exception " + e.Message + "\n\n" + e.StackTrace);
            outMaterial.Name = e.Message;
        }
    }






    /// <summary>
    /// Converts the JsonObject containing material info from the associated *.vrcmaterialsjsn format to WelmeTor defines class for materials.
    /// </summary>
    public void ConvertMaterialToWelmeTorMaterialData(int id, WelmeTorMaterialData outMaterial, Material m, out bool isTransparent) {
        currentlyConvertingId = id;
        isTransparent = false;
        if (m == null) {
            outMaterial.Init(BlendModePortable.Opaque);
            outMaterial.Color = new Color(0.05f, 0.05f, 0.05f, 1);
            outMaterial.ConceptualColor = outMaterial.Color;
            outMaterial.MaterialSource = Types.Other;
            outMaterial.Name = "null (fallback) " + id;
            DebugLogWarning("WARNING: Material " + id + " not found in ConvertMaterialToWelmeTorMaterialData()");
            return;
        }

        if (m.Source.Type == Types.FBX) {
            CreateFBXShader(outMaterial, m.Data, id, out isTransparent);
            outMaterial.Name = id + " " + m.Name + " " + outMaterial.Name;
            return;
        }
        if (m.Source.Type == Types.Wavefront) {
            CreateObjShader(outMaterial, m.Data, id, out isTransparent);
            outMaterial.Name = id + " " + m.Name + " " + outMaterial.Name;
            return;
        }
        if (m.Source.Type == Types.Rhino) {
            CreateRhinoShader(outMaterial, m.Data, id, out isTransparent);
            outMaterial.Name = id + " " + m.Name + " " + outMaterial.Name;
            return;
        }
        if (m.Source.Type == Types.NavisWorks) {
            CreateNavisWorksShader(outMaterial, m.Data, id, out isTransparent);
            outMaterial.Name = id + " " + m.Name + " " + outMaterial.Name;
            return;
        }
        if (m.Source.Type == Types.Archi) {
            CreateArchiCADShader(outMaterial, m.Data, id, out isTransparent);
            outMaterial.Name = id + " " + m.Name + " " + outMaterial.Name;
            return;
        }
        if (m.Source.Type == Types.Revit) {
            CreateRevitShader(outMaterial, m.Data, id, out isTransparent);
            outMaterial.Name = id + " " + m.Name + " " + outMaterial.Name;
            return;
        }
        if (m.Source.Type == Types.SketchUp) {
            CreateSketchUpShader(outMaterial, m.Data, out isTransparent);
            outMaterial.Name = id + " " + m.Name + " " + outMaterial.Name;
            return;
        }
        if (m.Source.Type ==Types.Other) 
            DebugLog("Other material");
        CreateGenericShader(outMaterial, m.Data, out isTransparent);
        outMaterial.Name = id + " " + m.Name + " " + outMaterial.Name;
        return;
    }

    void CreateSchemaMaps() {
        RevitSchemaMaps = new Dictionary<string, Dictionary<string, string>>();
        RevitSchemaMapsRev = new Dictionary<string, Dictionary<string, string>>();

        RevitSchemaMaps.Add("WaterSchema", new Dictionary<string, string>() {
            { "water_color_by_object", "color_by_object" },
            { "diffuse_color", "generic_diffuse" },
            { "water_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "water_reflectivity_at_0deg", "generic_reflectivity_at_0deg" },
            { "water_reflectivity_at_90deg", "generic_reflectivity_at_90deg" },
            { "water_glossiness", "generic_glossiness" },
            { "water_is_metal", "generic_is_metal" },
            { "transparency", "generic_transparency" },
            { "water_transparency_image_fade", "generic_transparency_image_fade" },
            { "water_refraction_index", "generic_refraction_index" },
            { "water_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "water_cutout_opacity", "generic_cutout_opacity" },
            { "water_backface_cull", "generic_backface_cull" },
            { "water_self_illum_luminance", "generic_self_illum_luminance" },
            { "water_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "bump_map_asset", "generic_bump_map" },
            { "bump_amount", "generic_bump_amount" },
            { "reflection_glossy_samples", "generic_reflection_glossy_samples" },
            { "refraction_glossy_samples", "generic_refraction_glossy_samples" },
            { "water_refl_depth", "generic_refl_depth" },
            { "water_refr_depth", "generic_refr_depth" },
            { "common_Tint_toggle", "common_Tint_toggle" },
            { "common_Tint_color", "common_Tint_color" },
        });

        RevitSchemaMaps.Add("GlazingSchema", new Dictionary<string, string>() {
            { "glazing_color_by_object", "color_by_object" },
            { "transmittance_map", "generic_diffuse" },
            { "refr_color", "generic_diffuse" },
            { "glazing_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "glazing_reflectance", "generic_reflectivity_at_0deg" },
            { "glazing_reflectivity_at_90deg", "generic_reflectivity_at_90deg" },
            { "glazing_glossiness", "generic_glossiness" },
            { "glazing_is_metal", "generic_is_metal" },
            { "glazing_transparency", "generic_transparency" },
            { "glazing_transparency_image_fade", "generic_transparency_image_fade" },
            { "glazing_refraction_index", "generic_refraction_index" },
            { "glazing_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "glazing_cutout_opacity", "generic_cutout_opacity" },
            { "glazing_backface_cull", "generic_backface_cull" },
            { "glazing_self_illum_luminance", "generic_self_illum_luminance" },
            { "glazing_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "glazing_reflection_glossy_samples", "generic_reflection_glossy_samples" },
            { "glazing_refraction_glossy_samples", "generic_refraction_glossy_samples" },
            { "glazing_refl_depth", "generic_refl_depth" },
            { "glazing_refr_depth", "generic_refr_depth" },
            { "common_Tint_toggle", "common_Tint_toggle" },
            { "common_Tint_color", "common_Tint_color" },
        });

        RevitSchemaMaps.Add("MirrorSchema", new Dictionary<string, string>() {
            { "mirror_color_by_object", "color_by_object" },
            { "mirror_tintcolor", "generic_diffuse" },
            { "mirror_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "mirror_reflectivity_at_0deg", "generic_reflectivity_at_0deg" },
            { "mirror_reflectivity_at_90deg", "generic_reflectivity_at_90deg" },
            { "mirror_glossiness", "generic_glossiness" },
            { "mirror_is_metal", "generic_is_metal" },
            { "mirror_transparency", "generic_transparency" },
            { "mirror_transparency_image_fade", "generic_transparency_image_fade" },
            { "mirror_refraction_index", "generic_refraction_index" },
            { "mirror_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "mirror_cutout_opacity", "generic_cutout_opacity" },
            { "mirror_backface_cull", "generic_backface_cull" },
            { "mirror_self_illum_luminance", "generic_self_illum_luminance" },
            { "mirror_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "mirror_bump_amount", "generic_bump_amount" },
            { "mirror_reflection_glossy_samples", "generic_reflection_glossy_samples" },
            { "mirror_refraction_glossy_samples", "generic_refraction_glossy_samples" },
            { "round_corner_radius_map", "generic_roundcorners_radius" },
            { "round_corner_radius_BOF", "generic_roundcorners_radius" },
            { "mirror_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials" },
            { "mirror_refl_depth", "generic_refl_depth" },
            { "common_Tint_toggle", "common_Tint_toggle" },
            { "common_Tint_color", "common_Tint_color" },
        });

        RevitSchemaMaps.Add("CeramicSchema", new Dictionary<string, string>() {
            { "ceramic_color_by_object", "color_by_object" },
            { "ceramic_color", "generic_diffuse" },
            { "ceramic_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "reflectivity_at_0deg", "generic_reflectivity_at_0deg" },
            { "reflectivity_at_90deg", "generic_reflectivity_at_90deg" },
            { "refl_gloss", "generic_glossiness" },
            { "ceramic_is_metal", "generic_is_metal" },
            { "ceramic_transparency", "generic_transparency" },
            { "ceramic_transparency_image_fade", "generic_transparency_image_fade" },
            { "ceramic_refraction_index", "generic_refraction_index" },
            { "ceramic_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "ceramic_cutout_opacity", "generic_cutout_opacity" },
            { "ceramic_backface_cull", "generic_backface_cull" },
            { "ceramic_self_illum_luminance", "generic_self_illum_luminance" },
            { "ceramic_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "ceramic_pattern_amount", "generic_bump_amount" },
            { "ceramic_pattern_map", "generic_bump_map" },
            { "reflection_glossy_samples", "generic_reflection_glossy_samples" },
            { "ceramic_refraction_glossy_samples", "generic_refraction_glossy_samples" },
            { "ceramic_ao_on", "generic_ao_on" },
            { "ceramic_ao_samples", "generic_ao_samples" },
            { "ceramic_ao_distance", "generic_ao_distance" },
            { "ceramic_ao_details", "generic_ao_details" },
            { "round_corner_radius_map", "generic_roundcorners_radius" },
            { "round_corner_radius_BOF", "generic_roundcorners_radius" },
            { "ceramic_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials" },
            { "ceramic_refl_depth", "generic_refl_depth" },
            { "common_Tint_toggle", "common_Tint_toggle" },
            { "common_Tint_color", "common_Tint_color" },
        });

        RevitSchemaMaps.Add("ConcreteSchema", new Dictionary<string, string>() {
            { "concrete_color_by_object", "color_by_object" },
            { "concrete_color", "generic_diffuse" },
            { "concrete_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "brdf_0_degree_refl", "generic_reflectivity_at_0deg" },
            { "brdf_90_degree_refl", "generic_reflectivity_at_90deg" },
            { "glossiness_asset", "generic_glossiness" },
            { "concrete_is_metal", "generic_is_metal" },
            { "concrete_transparency", "generic_transparency" },
            { "concrete_transparency_image_fade", "generic_transparency_image_fade" },
            { "concrete_refraction_index", "generic_refraction_index" },
            { "concrete_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "concrete_cutout_opacity", "generic_cutout_opacity" },
            { "concrete_backface_cull", "generic_backface_cull" },
            { "concrete_self_illum_luminance", "generic_self_illum_luminance" },
            { "concrete_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "concrete_bump_amount", "generic_bump_amount" },
            { "concrete_bump_map", "generic_bump_map" },
            { "concrete_ao_on", "generic_ao_on" },
            { "concrete_ao_samples", "generic_ao_samples" },
            { "concrete_ao_distance", "generic_ao_distance" },
            { "concrete_ao_details", "generic_ao_details" },
            { "round_corner_radius_map", "generic_roundcorners_radius" },
            { "round_corner_radius_BOF", "generic_roundcorners_radius" },
            { "concrete_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials" },
            { "concrete_refl_depth", "generic_refl_depth" },
            { "reflection_glossy_samples", "generic_reflection_glossy_samples" },
            { "common_Tint_toggle", "common_Tint_toggle" },
            { "common_Tint_color", "common_Tint_color" },
        });

        RevitSchemaMaps.Add("DecalAppearanceSchema", new Dictionary<string, string>() {
            { "decApp_color_by_object", "color_by_object" },
            { "decApp_diffuse", "generic_diffuse" },
            { "decApp_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "decApp_reflectivity_at_0deg", "generic_reflectivity_at_0deg" },
            { "decApp_reflectivity_at_90deg", "generic_reflectivity_at_90deg" },
            { "decApp_glossiness", "generic_glossiness" },
            { "decApp_is_metal", "generic_is_metal" },
            { "decApp_transparency", "generic_transparency" },
            { "decApp_transparency_image_fade", "generic_transparency_image_fade" },
            { "decApp_refraction_index", "generic_refraction_index" },
            { "decApp_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "decApp_cutout_opacity", "generic_cutout_opacity" },
            { "decApp_backface_cull", "generic_backface_cull" },
            { "decApp_self_illum_luminance", "generic_self_illum_luminance" },
            { "decApp_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "decApp_self_illum_filter_map", "generic_self_illum_filter_map" },
            { "decApp_bump_ammount", "generic_bump_amount" },
            { "decApp_bump_map", "generic_bump_map" },
            { "decApp_reflection_glossy_samples", "generic_reflection_glossy_samples" },
            { "decApp_refraction_glossy_samples", "generic_refraction_glossy_samples" },
            { "common_Tint_toggle", "common_Tint_toggle" },
            { "common_Tint_color", "common_Tint_color" },
        });

        RevitSchemaMaps.Add("HardwoodSchema", new Dictionary<string, string>() {
            { "hardwood_color_by_object", "color_by_object" },
            { "hardwood_color", "generic_diffuse" },
            { "hardwood_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "glossiness", "generic_glossiness" },
            { "hardwood_is_metal", "generic_is_metal" },
            { "hardwood_transparency", "generic_transparency" },
            { "hardwood_transparency_image_fade", "generic_transparency_image_fade" },
            { "hardwood_refraction_index", "generic_refraction_index" },
            { "hardwood_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "hardwood_cutout_opacity", "generic_cutout_opacity" },
            { "hardwood_backface_cull", "generic_backface_cull" },
            { "hardwood_self_illum_luminance", "generic_self_illum_luminance" },
            { "hardwood_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "hardwood_imperfections_amount", "generic_bump_amount" },
            { "bump_map_asset", "generic_bump_map" },
            { "reflection_glossy_samples", "generic_reflection_glossy_samples" },
            { "hardwood_refraction_glossy_samples", "generic_refraction_glossy_samples" },
            { "hardwood_ao_on", "generic_ao_on" },
            { "hardwood_ao_samples", "generic_ao_samples" },
            { "hardwood_ao_distance", "generic_ao_distance" },
            { "hardwood_ao_details", "generic_ao_details" },
            { "round_corner_radius_map", "generic_roundcorners_radius" },
            { "round_corner_radius_BOF", "generic_roundcorners_radius" },
            { "hardwood_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials" },
            { "hardwood_refl_depth", "generic_refl_depth" },
            { "common_Tint_toggle", "common_Tint_toggle" },
            { "common_Tint_color", "common_Tint_color" },
        });

        RevitSchemaMaps.Add("MasonryCMUSchema", new Dictionary<string, string>() {
            { "masonrycmu_color_by_object", "color_by_object" },
            { "masonrycmu_color", "generic_diffuse" },
            { "masonrycmu_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "brdf_0_degree_refl", "generic_reflectivity_at_0deg" },
            { "masonrycmu_reflectivity_at_90deg", "generic_reflectivity_at_90deg" },
            { "refl_gloss", "generic_glossiness" },
            { "masonrycmu_is_metal", "generic_is_metal" },
            { "masonrycmu_transparency", "generic_transparency" },
            { "masonrycmu_transparency_image_fade", "generic_transparency_image_fade" },
            { "masonrycmu_refraction_index", "generic_refraction_index" },
            { "masonrycmu_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "masonrycmu_cutout_opacity", "generic_cutout_opacity" },
            { "masonrycmu_backface_cull", "generic_backface_cull" },
            { "masonrycmu_self_illum_luminance", "generic_self_illum_luminance" },
            { "masonrycmu_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "masonrycmu_pattern_height", "generic_bump_amount" },
            { "masonrycmu_pattern_map", "generic_bump_map" },
            { "reflection_glossy_samples", "generic_reflection_glossy_samples" },
            { "masonrycmu_refraction_glossy_samples", "generic_refraction_glossy_samples" },
            { "masonrycmu_ao_on", "generic_ao_on" },
            { "masonrycmu_ao_samples", "generic_ao_samples" },
            { "masonrycmu_ao_distance", "generic_ao_distance" },
            { "masonrycmu_ao_details", "generic_ao_details" },
            { "round_corner_radius_map", "generic_roundcorners_radius" },
            { "round_corner_radius_BOF", "generic_roundcorners_radius" },
            { "masonrycmu_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials" },
            { "masonrycmu_refl_depth", "generic_refl_depth" },
            { "common_Tint_toggle", "common_Tint_toggle" },
            { "common_Tint_color", "common_Tint_color" },
        });

        RevitSchemaMaps.Add("MetalSchema", new Dictionary<string, string>() {
            { "metal_color_by_object", "color_by_object" },
            { "diffuse_color", "generic_diffuse" },
            { "diffuse_asset", "generic_diffuse" },
            { "metal_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "reflectivity_at_0deg", "generic_reflectivity_at_0deg" },
            { "reflectivity_at_0deg_asset", "generic_reflectivity_at_0deg" },
            { "metal_reflectivity_at_90deg", "generic_reflectivity_at_90deg" },
            { "refl_gloss", "generic_glossiness" },
            { "is_metal", "generic_is_metal" },
            { "metal_transparency", "generic_transparency" },
            { "metal_transparency_image_fade", "generic_transparency_image_fade" },
            { "metal_refraction_index", "generic_refraction_index" },
            { "metal_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "cutout_opacity_asset", "generic_cutout_opacity" },
            { "metal_backface_cull", "generic_backface_cull" },
            { "metal_self_illum_luminance", "generic_self_illum_luminance" },
            { "metal_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "metal_pattern_height", "generic_bump_amount" },
            { "bump_map_asset", "generic_bump_map" },
            { "reflection_glossy_samples", "generic_reflection_glossy_samples" },
            { "metal_refraction_glossy_samples", "generic_refraction_glossy_samples" },
            { "metal_ao_on", "generic_ao_on" },
            { "metal_ao_samples", "generic_ao_samples" },
            { "metal_ao_distance", "generic_ao_distance" },
            { "metal_ao_details", "generic_ao_details" },
            { "round_corner_radius_map", "generic_roundcorners_radius" },
            { "round_corner_radius_BOF", "generic_roundcorners_radius" },
            { "metal_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials" },
            { "metal_refl_depth", "generic_refl_depth" },
            { "common_Tint_toggle", "common_Tint_toggle" },
            { "common_Tint_color", "common_Tint_color" },
        });

        RevitSchemaMaps.Add("MetallicPaintSchema", new Dictionary<string, string>() {
            { "metallicpaint_pearl_color_by_object", "color_by_object" },
            { "metallicpaint_base_color", "generic_diffuse" },
            { "diffuse", "generic_diffuse" },
            { "metallicpaint_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "reflectivity_at_0deg", "generic_reflectivity_at_0deg" },
            { "reflectivity_at_90deg", "generic_reflectivity_at_90deg" },
            { "glossiness", "generic_glossiness" },
            { "metallicpaint_is_metal", "generic_is_metal" },
            { "metallicpaint_transparency", "generic_transparency" },
            { "metallicpaint_transparency_image_fade", "generic_transparency_image_fade" },
            { "metallicpaint_pearl_ior", "generic_refraction_index" },
            { "metallicpaint_cutout_opacity", "generic_cutout_opacity" },
            { "metallicpaint_backface_cull", "generic_backface_cull" },
            { "metallicpaint_self_illum_luminance", "generic_self_illum_luminance" },
            { "metallicpaint_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "bump_amount", "generic_bump_amount" },
            { "bump_map_asset", "generic_bump_map" },
            { "metallicpaint_reflection_glossy_samples", "generic_reflection_glossy_samples" },
            { "metallicpaint_refraction_glossy_samples", "generic_refraction_glossy_samples" },
            { "metallicpaint_ao_on", "generic_ao_on" },
            { "metallicpaint_ao_samples", "generic_ao_samples" },
            { "metallicpaint_ao_distance", "generic_ao_distance" },
            { "metallicpaint_ao_details", "generic_ao_details" },
            { "round_corner_radius_map", "generic_roundcorners_radius" },
            { "round_corner_radius_BOF", "generic_roundcorners_radius" },
            { "metallicpaint_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials" },
            { "metallicpaint_refl_depth", "generic_refl_depth" },
            { "common_Tint_toggle", "common_Tint_toggle" },
            { "common_Tint_color", "common_Tint_color" },
        });

        RevitSchemaMaps.Add("PlasticVinylSchema", new Dictionary<string, string>() {
            { "plasticvinyl_color_by_object", "color_by_object" },
            { "plasticvinyl_color", "generic_diffuse" },
            { "plasticvinyl_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "brdf_0_degree_refl", "generic_reflectivity_at_0deg" },
            { "plasticvinyl_reflectivity_at_90deg", "generic_reflectivity_at_90deg" },
            { "refr_gloss", "generic_glossiness" },
            { "plasticvinyl_is_metal", "generic_is_metal" },
            { "transparency", "generic_transparency" },
            { "plasticvinyl_transparency_image_fade", "generic_transparency_image_fade" },
            { "plasticvinyl_refraction_index", "generic_refraction_index" },
            { "refr_translucency", "generic_refraction_translucency_weight" },
            { "plasticvinyl_cutout_opacity", "generic_cutout_opacity" },
            { "plasticvinyl_backface_cull", "generic_backface_cull" },
            { "plasticvinyl_self_illum_luminance", "generic_self_illum_luminance" },
            { "plasticvinyl_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "bump_amount", "generic_bump_amount" },
            { "bump_map", "generic_bump_map" },
            { "reflection_glossy_samples", "generic_reflection_glossy_samples" },
            { "refraction_glossy_samples", "generic_refraction_glossy_samples" },
            { "plasticvinyl_ao_on", "generic_ao_on" },
            { "plasticvinyl_ao_samples", "generic_ao_samples" },
            { "plasticvinyl_ao_distance", "generic_ao_distance" },
            { "plasticvinyl_ao_details", "generic_ao_details" },
            { "round_corner_radius_map", "generic_roundcorners_radius" },
            { "round_corner_radius_BOF", "generic_roundcorners_radius" },
            { "plasticvinyl_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials" },
            { "plasticvinyl_refl_depth", "generic_refl_depth" },
            { "plasticvinyl_refr_depth", "generic_refr_depth" },
            { "common_Tint_toggle", "common_Tint_toggle" },
            { "common_Tint_color", "common_Tint_color" },
        });

        RevitSchemaMaps.Add("PrismLayeredSchema", new Dictionary<string, string>() {
            { "prism_layered_color_by_object", "color_by_object" },
            { "diffuse_map", "generic_diffuse" },
            { "diffuse_color", "generic_diffuse" },
            { "diffuse_image_fade", "generic_diffuse_image_fade" },
            { "reflectivity_normal", "generic_reflectivity_at_0deg" },
            { "prism_layered_reflectivity_at_90deg", "generic_reflectivity_at_90deg" },
            { "glossiness", "generic_glossiness" },
            { "prism_layered_is_metal", "generic_is_metal" },
            { "prism_layered_transparency", "generic_transparency" },
            { "prism_layered_transparency_image_fade", "generic_transparency_image_fade" },
            { "prism_layered_refraction_index", "generic_refraction_index" },
            { "prism_layered_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "cutout_opacity_map", "generic_cutout_opacity" },
            { "prism_layered_backface_cull", "generic_backface_cull" },
            { "prism_layered_self_illum_luminance", "generic_self_illum_luminance" },
            { "prism_layered_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "bump_amount", "generic_bump_amount" },
            { "bump_map_asset", "generic_bump_map" },
            { "prism_layered_common_Tint_toggle", "common_Tint_toggle" },
        });

        RevitSchemaMaps.Add("PrismMetalSchema", new Dictionary<string, string>() {
            { "prism_metal_color_by_object", "color_by_object" },
            { "diffuse_map", "generic_diffuse" },
            { "diffuse_color", "generic_diffuse" },
            { "diffuse_image_fade", "generic_diffuse_image_fade" },
            { "reflectivity_normal", "generic_reflectivity_at_0deg" },
            { "prism_metal_reflectivity_at_90deg", "generic_reflectivity_at_90deg" },
            { "glossiness", "generic_glossiness" },
            { "prism_metal_is_metal", "generic_is_metal" },
            { "prism_metal_transparency", "generic_transparency" },
            { "prism_metal_transparency_image_fade", "generic_transparency_image_fade" },
            { "prism_metal_refraction_index", "generic_refraction_index" },
            { "prism_metal_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "cutout_opacity_map", "generic_cutout_opacity" },
            { "prism_metal_backface_cull", "generic_backface_cull" },
            { "prism_metal_self_illum_luminance", "generic_self_illum_luminance" },
            { "prism_metal_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "bump_amount", "generic_bump_amount" },
            { "bump_map_asset", "generic_bump_map" },
            { "prism_metal_common_Tint_toggle", "common_Tint_toggle" },
        });

        RevitSchemaMaps.Add("PrismOpaqueSchema", new Dictionary<string, string>() {
            { "prism_opaque_color_by_object", "color_by_object" },
            { "opaque_albedo", "generic_diffuse" },
            { "prism_opaque_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "opaque_f0", "generic_reflectivity_at_0deg" },
            { "prism_opaque_reflectivity_at_90deg", "generic_reflectivity_at_90deg" },
            { "glossiness", "generic_glossiness" },
            { "prism_opaque_is_metal", "generic_is_metal" },
            { "prism_opaque_transparency", "generic_transparency" },
            { "prism_opaque_transparency_image_fade", "generic_transparency_image_fade" },
            { "prism_opaque_refraction_index", "generic_refraction_index" },
            { "prism_opaque_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "cutout_opacity_map", "generic_cutout_opacity" },
            { "prism_opaque_backface_cull", "generic_backface_cull" },
            { "prism_opaque_self_illum_luminance", "generic_self_illum_luminance" },
            { "prism_opaque_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "bump_amount", "generic_bump_amount" },
            { "bump_map_asset", "generic_bump_map" },
            { "prism_opaque_common_Tint_toggle", "common_Tint_toggle" },
        });

        RevitSchemaMaps.Add("PrismTransparentSchema", new Dictionary<string, string>() {
            { "prism_transparent_color_by_object", "color_by_object" },
            { "transparent_color", "generic_diffuse" },
            { "prism_transparent_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "prism_transparent_reflectivity_at_0deg", "generic_reflectivity_at_0deg" },
            { "prism_transparent_reflectivity_at_90deg", "generic_reflectivity_at_90deg" },
            { "glossiness", "generic_glossiness" },
            { "prism_transparent_is_metal", "generic_is_metal" },
            { "transparency", "generic_transparency" },
            { "prism_transparent_transparency_image_fade", "generic_transparency_image_fade" },
            { "transparent_ior", "generic_refraction_index" },
            { "prism_transparent_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "cutout_opacity_map", "generic_cutout_opacity" },
            { "prism_transparent_backface_cull", "generic_backface_cull" },
            { "prism_transparent_self_illum_luminance", "generic_self_illum_luminance" },
            { "prism_transparent_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "bump_amount", "generic_bump_amount" },
            { "bump_map_asset", "generic_bump_map" },
            { "prism_transparent_common_Tint_toggle", "common_Tint_toggle" },
        });

        RevitSchemaMaps.Add("SolidGlassSchema", new Dictionary<string, string>() {
            { "solidglass_color_by_object", "color_by_object" },
            { "solidglass_transmittance_custom_color", "generic_diffuse" },
            { "diffuse_color", "generic_diffuse" },
            { "solidglass_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "solidglass_reflectance", "generic_reflectivity_at_0deg" },
            { "solidglass_glossiness", "generic_glossiness" },
            { "solidglass_is_metal", "generic_is_metal" },
            { "solidglass_transparency", "generic_transparency" },
            { "solidglass_transparency_image_fade", "generic_transparency_image_fade" },
            { "solidglass_refr_ior", "generic_refraction_index" },
            { "solidglass_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "solidglass_cutout_opacity", "generic_cutout_opacity" },
            { "solidglass_backface_cull", "generic_backface_cull" },
            { "solidglass_self_illum_luminance", "generic_self_illum_luminance" },
            { "solidglass_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "solidglass_bump_amount", "generic_bump_amount" },
            { "solidglass_bump_map", "generic_bump_map" },
            { "bump_map_asset", "generic_bump_map" },
            { "reflection_glossy_samples", "generic_reflection_glossy_samples" },
            { "refraction_glossy_samples", "generic_refraction_glossy_samples" },
            { "round_corner_radius_map", "generic_roundcorners_radius" },
            { "round_corner_radius_BOF", "generic_roundcorners_radius" },
            { "solidglass_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials" },
            { "solidglass_refl_depth", "generic_refl_depth" },
            { "solidglass_refr_depth", "generic_refr_depth" },
            { "common_Tint_toggle", "common_Tint_toggle" },
            { "common_Tint_color", "common_Tint_color" },
        });

        RevitSchemaMaps.Add("StoneSchema", new Dictionary<string, string>() {
            { "stone_color_by_object", "color_by_object" },
            { "stone_color", "generic_diffuse" },
            { "stone_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "brdf_0_degree_refl", "generic_reflectivity_at_0deg" },
            { "stone_reflectivity_at_90deg", "generic_reflectivity_at_90deg" },
            { "refl_gloss", "generic_glossiness" },
            { "stone_is_metal", "generic_is_metal" },
            { "stone_transparency", "generic_transparency" },
            { "stone_transparency_image_fade", "generic_transparency_image_fade" },
            { "stone_refraction_index", "generic_refraction_index" },
            { "stone_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "stone_cutout_opacity", "generic_cutout_opacity" },
            { "stone_backface_cull", "generic_backface_cull" },
            { "stone_self_illum_luminance", "generic_self_illum_luminance" },
            { "stone_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "bump_amount", "generic_bump_amount" },
            { "bump_map", "generic_bump_map" },
            { "reflection_glossy_samples", "generic_reflection_glossy_samples" },
            { "stone_refraction_glossy_samples", "generic_refraction_glossy_samples" },
            { "stone_ao_on", "generic_ao_on" },
            { "stone_ao_samples", "generic_ao_samples" },
            { "stone_ao_distance", "generic_ao_distance" },
            { "stone_ao_details", "generic_ao_details" },
            { "round_corner_radius_map", "generic_roundcorners_radius" },
            { "round_corner_radius_BOF", "generic_roundcorners_radius" },
            { "stone_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials" },
            { "stone_refl_depth", "generic_refl_depth" },
            { "common_Tint_toggle", "common_Tint_toggle" },
            { "common_Tint_color", "common_Tint_color" },
        });

        RevitSchemaMaps.Add("WallPaintSchema", new Dictionary<string, string>() {
            { "wallpaint_color_by_object", "color_by_object" },
            { "wallpaint_color", "generic_diffuse" },
            { "wallpaint_diffuse_image_fade", "generic_diffuse_image_fade" },
            { "Refl_0_deg", "generic_reflectivity_at_0deg" },
            { "Refl_90_deg", "generic_reflectivity_at_90deg" },
            { "refl_gloss", "generic_glossiness" },
            { "wallpaint_is_metal", "generic_is_metal" },
            { "wallpaint_transparency", "generic_transparency" },
            { "wallpaint_transparency_image_fade", "generic_transparency_image_fade" },
            { "wallpaint_refraction_index", "generic_refraction_index" },
            { "wallpaint_refraction_translucency_weight", "generic_refraction_translucency_weight" },
            { "wallpaint_cutout_opacity", "generic_cutout_opacity" },
            { "wallpaint_backface_cull", "generic_backface_cull" },
            { "wallpaint_self_illum_luminance", "generic_self_illum_luminance" },
            { "wallpaint_self_illum_color_temperature", "generic_self_illum_color_temperature" },
            { "bump_amount", "generic_bump_amount" },
            { "bump_map_asset", "generic_bump_map" },
            { "wallpaint_reflection_glossy_samples", "generic_reflection_glossy_samples" },
            { "wallpaint_refraction_glossy_samples", "generic_refraction_glossy_samples" },
            { "wallpaint_ao_on", "generic_ao_on" },
            { "wallpaint_ao_samples", "generic_ao_samples" },
            { "wallpaint_ao_distance", "generic_ao_distance" },
            { "wallpaint_ao_details", "generic_ao_details" },
            { "round_corner_radius_map", "generic_roundcorners_radius" },
            { "round_corner_radius_BOF", "generic_roundcorners_radius" },
            { "wallpaint_roundcorners_allow_different_materials", "generic_roundcorners_allow_different_materials" },
            { "wallpaint_refl_depth", "generic_refl_depth" },
            { "common_Tint_toggle", "common_Tint_toggle" },
            { "common_Tint_color", "common_Tint_color" },
        });

        foreach (var schema in RevitSchemaMaps) {
            var reverseMap = new Dictionary<string, string>();
            foreach (var pair in schema.Value) {
                if (!reverseMap.ContainsKey(pair.Value))
                    reverseMap.Add(pair.Value, pair.Key);
            }
            RevitSchemaMapsRev[schema.Key] = reverseMap;
        }
    }
}

}
#endif
