/*
 * Parses materials whose raw JSON declares a SketchUp source into a BridgeMaterial. It returns
 * null for any other source or on any error, which lets a caller chain it with other parsers.
 */
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
    public class SketchupSchemaParser
    {
        public BridgeMaterial Parse(BridgeMaterialJson materialJson)
        {
            try
            {
                // The source type comparison ignores case, so "SketchUp" and "SKETCHUP" both
                // match. Any other value returns null.
                string sourceType = JsonUtility.GetJToken(
                    materialJson.rawJson,
                    new object[] { "Source", "Type" }).ToString().ToLower();
                if (sourceType != "sketchup")
                {
                    return null;
                }

                BridgeMaterial bm = new BridgeMaterial(
                    materialJson.id,
                    $"{materialJson.name}_{materialJson.id}");

                // Components are stored on a 0–255 scale and divided by 255. For example, red 255
                // gives 1.0 and 128 gives about 0.502. A missing component falls back to 1, which
                // becomes about 0.0039.
                float r = JsonUtility.GetValue(materialJson.rawJson,
                    1f,
                    new object[] { "Data", "Color", "red" }) / 255f;
                float g = JsonUtility.GetValue(materialJson.rawJson,
                    1f,
                    new object[] { "Data", "Color", "green" }) / 255f;
                float b = JsonUtility.GetValue(materialJson.rawJson,
                    1f,
                    new object[] { "Data", "Color", "blue" }) / 255f;
                float a = JsonUtility.GetValue(materialJson.rawJson,
                    1f,
                    new object[] { "Data", "Color", "alpha" }) / 255f;
                bm.AlbedoColor = new Color(r, g, b, a);

                string mainTexFileName = JsonUtility.GetValue(materialJson.rawJson,
                    (string)null,
                    new object[] { "Data", "Texture" });
                // Only null skips the texture. An empty string still creates an albedo map with an
                // empty path.
                if (mainTexFileName == null)
                {
                    return bm;
                }

                bm.AlbedoMap = new BridgeTexture()
                {
                    FilePath = mainTexFileName,
                    ScaleAndOffset = new Vector4(1, 1, 0, 0),
                };
                return bm;
            }
            catch
            {
                return null;
            }
        }
    }
}
