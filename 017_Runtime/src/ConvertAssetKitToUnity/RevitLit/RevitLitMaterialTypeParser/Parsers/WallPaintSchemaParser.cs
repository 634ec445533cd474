/*
 * Maps a wall paint appearance token to a flat color from wallpaint_color with no base texture.
 * Smoothness is chosen from wallpaint_finish, and the tint follows common_Tint_toggle.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    public class WallPaintSchemaParser : MaterialSchemaParserBase
    {
        public override string[] GetTags()
        {
            return new[] { "wallpaint_ao_on", "wallpaint_color", "wallpaint_finish", "wallpaint_application" };
        }

        public override string GetSchemaName()
        {
            return "WallPaintSchema";
        }

        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            baseColor = ParseColorSchema(appearance.GetJToken("wallpaint_color"));
            texture   = null;
            amount    = 0f;
            return true;
        }


        protected override bool ParseSmoothness(JToken appearance, out BridgeTexture texture, out float strength, out bool isSmoothness)
        {
            isSmoothness = true;
            texture      = null;

            var wallpaint_finish = appearance.GetValue(0f, "wallpaint_finish", "Value");
            // Only finish 0 (also the fallback), which gives 0.1, and finish 5, which gives 0.7,
            // produce nonzero smoothness. Finishes 1 to 4 and any other value give 0.
            strength = wallpaint_finish == 0f ? 0.1f : wallpaint_finish == 1f ? 0f : wallpaint_finish == 2f ? 0f :
                       wallpaint_finish == 3f ? 0f : wallpaint_finish == 4f ? 0f : wallpaint_finish == 5f ? 0.7f : 0f;
            return true;
        }

        protected override bool ParseTintColor(JToken appearance, out Color tintColor)
        {
            var common_Tint_toggle = appearance.GetValue(false, "common_Tint_toggle", "Value");
            // The tint is white unless common_Tint_toggle is present and true.
            tintColor = common_Tint_toggle ? ParseColorSchema(appearance.GetJToken("common_Tint_color")) : Color.white;
            return true;
        }
    }
}
