/*
 * Maps a transparent appearance token in which transparent_color feeds both the base color and the
 * transmission color. Smoothness is 1 minus surface_roughness, and GetTags returns an empty array.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    public class PrismTransparentSchemaParser : MaterialSchemaParserBase
    {
        public override string[] GetTags()
        {
            return new string[0];
        }


        public override string GetSchemaName()
        {
            return "PrismTransparentSchema";
        }
        
        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            baseColor = ParseColorSchema(appearance.GetJToken("transparent_color"));
            texture   = null;
            amount    = 0f;
            return true;
        }

        protected override bool ParseSmoothness(JToken appearance, out BridgeTexture texture, out float strength, out bool isSmoothness)
        {
            texture      = null;
            isSmoothness = true;
            // Roughness 0.2 gives a strength of 0.8; when the key is absent the strength is 1.
            strength     = 1f - appearance.GetValue(0f, "surface_roughness", "Value");
            return true;
        }

        protected override bool ParseTransparent(JToken appearance, out Color color, out float index, out float distance, out float thickness, out float transparent)
        {
            thickness   = 1;
            color       = ParseColorSchema(appearance.GetJToken("transparent_color"));
            // The index of refraction falls back to 1.52 and the distance to 0.1, while thickness
            // is fixed at 1 and transparent at 0.
            index       = appearance.GetValue(1.52f, "transparent_ior", "Value");
            distance    = appearance.GetValue(0.1f, "transparent_distance", "Value");
            transparent = 0f;
            return true;
        }

    }
}
