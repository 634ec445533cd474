/*
 * Reads a metallic paint appearance token into Unity material values through
 * MaterialSchemaParserBase overrides. The base color and its optional texture both come from
 * metallicpaint_base_color. Smoothness and coat strength are picked from numeric selectors,
 * metallic is fixed at 0.8, and the tint follows common_Tint_toggle.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    public class MetallicPaintSchemaParser : MaterialSchemaParserBase
    {
        public override string[] GetTags()
        {
            return new string[] { "metallicpaint_ao_on", "metallicpaint_finish", "metallicpaint_pearl_color", "metallicpaint_base_color" };
        }

        public override string GetSchemaName()
        {
            return "MetallicPaintSchema";
        }

        protected override bool ParseMetallic(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture  = null;
            strength = 0.8f;
            return true;
        }

        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            baseColor = ParseColorSchema(appearance.GetJToken("metallicpaint_base_color"));
            texture   = ParseTexture(appearance.GetJToken("metallicpaint_base_color"));
            // The texture weight is all or nothing: 1 when a texture was found, otherwise 0.
            amount    = texture != null ? 1 : 0;
            return true;
        }

        protected override bool ParseSmoothness(JToken appearance, out BridgeTexture texture, out float strength, out bool isSmoothness)
        {
            texture      = null;
            isSmoothness = true;

            var finish = appearance.GetValue(0f, "metallicpaint_finish", "Value");
            // Finish 0 (also the fallback) gives 0.8, 1 gives 0.4, and any other value gives 1.
            strength = finish == 0f ? 0.8f : finish == 1f ? 0.4f : 1;
            return true;
        }

        protected override bool ParseCoat(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture = null;

            var coat = appearance.GetValue(0f, "metallicpaint_topcoat", "Value");
            // Topcoat 0 gives 0.95, 1 gives 1, 2 gives 0.1, and any other value also gives 1.
            strength = coat == 0f ? 0.95f : coat == 1f ? 1f : coat == 2f ? 0.1f : 1;

            return true;
        }

        protected override bool ParseTintColor(JToken appearance, out Color tintColor)
        {
            var common_Tint_toggle = appearance.GetValue(false, "common_Tint_toggle", "Value");
            // The tint color is read only when common_Tint_toggle is true. Otherwise it is white,
            // which includes the case where the toggle is absent.
            tintColor = common_Tint_toggle ? ParseColorSchema(appearance.GetJToken("common_Tint_color")) : Color.white;
            return true;
        }
    }
}
