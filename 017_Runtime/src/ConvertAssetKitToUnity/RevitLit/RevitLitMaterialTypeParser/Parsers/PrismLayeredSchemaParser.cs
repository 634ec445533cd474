/*
 * Maps a layered appearance token: the base color and optional texture come from layered_diffuse,
 * and smoothness comes from layered_roughness.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    public class PrismLayeredSchemaParser : MaterialSchemaParserBase
    {
        public override string GetSchemaName()
        {
            return "PrismLayeredSchema";
        }

        public override string[] GetTags()
        {
            return new[] { "layered_f0", "layered_anisotropy", "layered_diffuse", "layered_fraction" };
        }

        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            baseColor = ParseColorSchema(appearance.GetJToken("layered_diffuse"));
            texture   = ParseTexture(appearance.GetJToken("layered_diffuse"));
            amount    = texture != null ? 1f : 0f;
            return true;
        }

        protected override bool ParseSmoothness(JToken appearance, out BridgeTexture texture, out float strength, out bool isSmoothness)
        {
            texture  = ParseTexture(appearance.GetJToken("layered_roughness"));
            // With a roughness texture the strength is 1. Otherwise it is 1 minus the roughness
            // value, so roughness 0.25 gives 0.75 and a missing value gives 1.
            strength = texture != null ? 1f : 1f - appearance.GetValue(0f, "layered_roughness", "Value");

            isSmoothness = false;
            return true;
        }
    }
}
