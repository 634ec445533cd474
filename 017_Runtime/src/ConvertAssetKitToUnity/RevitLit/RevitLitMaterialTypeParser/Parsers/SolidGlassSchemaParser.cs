/*
 * Maps a solid glass appearance token to a black, unmetallic base with a 0.95 coat and a black
 * tint. All of the color lives in the transparency values. A transmittance selector picks a preset
 * or custom transmission color, and glossiness is mapped into a 0.5 to 1 smoothness range.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    public class SolidGlassSchemaParser : MaterialSchemaParserBase
    {
        public override string GetSchemaName()
        {
            return "SolidGlassSchema";
        }

        public override string[] GetTags()
        {
            return new string[] { "solidglass_glossiness", "solidglass_bump_map", "solidglass_color_by_object", "solidglass_transmittance_custom_color" };
        }

        protected override bool ParseCoat(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture  = null;
            strength = 0.95f;
            return true;
        }

        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            baseColor = Color.black;
            texture   = null;
            amount    = 0;
            return true;
        }

        protected override bool ParseTransparent(JToken appearance, out Color color, out float index, out float distance, out float thickness, out float transparent)
        {

            var solidglass_transmittance = appearance.GetValue(0f, "solidglass_transmittance", "Value");

            // Transmittance 0 to 5 select preset colors and 6 reads
            // solidglass_transmittance_custom_color. Any other value gives white, since each test
            // is an exact float match.
            color = solidglass_transmittance == 0f ? new Color(0.858f, 0.893f, 0.879f) : solidglass_transmittance == 1f ? new Color(0.676f, 0.797f, 0.737f) :
                        solidglass_transmittance == 2f ? new Color(0.451f, 0.449f, 0.472f) : solidglass_transmittance == 3f ? new Color(0.367f, 0.514f, 0.651f) :
                        solidglass_transmittance == 4f ? new Color(0.654f, 0.788f, 0.772f) : solidglass_transmittance == 5f ? new Color(0.583f, 0.516f, 0.467f) :
                        solidglass_transmittance == 6f ? ParseColorSchema(appearance.GetJToken("solidglass_transmittance_custom_color")) : Color.white;

            // The refraction index falls back to 1.52; distance, thickness and transparent are
            // fixed values.
            index       = appearance.GetValue(1.52f, "solidglass_refr_ior", "Value");
            distance    = 1;
            thickness   = 1;
            transparent = 0.35f;
            return true;
        }

        protected override bool ParseSmoothness(JToken appearance, out BridgeTexture texture, out float strength, out bool isSmoothness)
        {
            texture      = null;
            isSmoothness = true;
            // Mathf.Lerp clamps its t to 0..1, so smoothness stays between 0.5 and 1. Glossiness 0
            // (also the fallback) gives 1, glossiness 0.4 gives 0.5 + 0.5 × 0.6 = 0.8, and
            // glossiness 1 or more gives 0.5.
            strength     = Mathf.Lerp(0.5f, 1f, 1f - appearance.GetValue(0f, "solidglass_glossiness", "Value"));
            return true;
        }

        protected override bool ParseTintColor(JToken appearance, out Color tintColor)
        {
            tintColor = Color.black;
            return true;
        }

    }
}
