/*
 * Maps a plasticvinyl appearance token onto Unity material values. plasticvinyl_color supplies the
 * base color and its optional texture, and for type 1 only it also supplies a transmission color.
 * Bump, smoothness and tint come from their own keys.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    public class PlasticVinylSchemaParser : MaterialSchemaParserBase
    {
        public override string[] GetTags()
        {
            return new[] { "plasticvinyl_color", "plasticvinyl_pattern", "plasticvinyl_type", "plasticvinyl_ao_on" };
        }

        public override string GetSchemaName()
        {
            return "PlasticVinylSchema";
        }

        protected override bool ParseBump(JToken appearance, out BridgeTexture texture, out float bumpStrength)
        {
            texture = ParseTexture(appearance.GetJToken("plasticvinyl_bump_map"), out bumpStrength);

            // A bump texture already typed as a bump, height or normal map keeps the strength
            // ParseTexture reported. Other types are retyped below.
            if (texture == null || texture.TextureType == BridgeTextureType.BumpMap || texture.TextureType == BridgeTextureType.HeightMap || texture.TextureType == BridgeTextureType.NormalMap)
                return true;

            texture.TextureType = BridgeTextureType.BumpMap;
            // For a retyped texture, the reported strength is replaced by
            // plasticvinyl_bump_amount, or 1 when that key is absent.
            bumpStrength        = appearance.GetValue(1f, "plasticvinyl_bump_amount", "Value");
            return true;
        }

        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            baseColor = ParseColorSchema(appearance.GetJToken("plasticvinyl_color"));
            texture   = ParseTexture(appearance.GetJToken("plasticvinyl_color"));
            amount    = texture != null ? 1 : 0;
            return true;
        }

        protected override bool ParseSmoothness(JToken appearance, out BridgeTexture texture, out float strength, out bool isSmoothness)
        {
            texture      = null;
            isSmoothness = true;

            var finitIndex = appearance.GetValue(0f, "plasticvinyl_application", "Value");
            // Application 0 (also the fallback) gives 1, 1 gives 0.7, 2 gives 0.5, and any other
            // value gives 0.
            strength = finitIndex == 0f ? 1f : finitIndex == 1 ? 0.7f : finitIndex == 2 ? 0.5f : 0f;
            return true;
        }

        protected override bool ParseTintColor(JToken appearance, out Color tintColor)
        {
            var common_Tint_toggle = appearance.GetValue(false, "common_Tint_toggle", "Value");
            tintColor = common_Tint_toggle ? ParseColorSchema(appearance.GetJToken("common_Tint_color")) : Color.white;
            return true;
        }

        protected override bool ParseTransparent(JToken appearance, out Color color, out float index, out float distance, out float thickness, out float transparent)
        {
            color     = Color.white;
            index     = 0f;
            distance  = 0f;
            thickness = 0f;
            transparent = 1f;

            var plasticvinyl_type = appearance.GetValue(0f, "plasticvinyl_type", "Value");
            // Any type not within 0.01 of 1 returns the defaults set above: white, zero index,
            // distance and thickness, and transparent 1.
            if (Math.Abs(plasticvinyl_type - 1f) > 0.01f) return true;

            // For type 1, the same color used for the base becomes the transmission color, with
            // unit index, distance and thickness and 0.5 for transparent.
            color       = ParseColorSchema(appearance.GetJToken("plasticvinyl_color"));
            thickness   = 1f;
            distance    = 1f;
            transparent = 0.5f;
            index       = 1f;

            return true;
        }
    }
}
