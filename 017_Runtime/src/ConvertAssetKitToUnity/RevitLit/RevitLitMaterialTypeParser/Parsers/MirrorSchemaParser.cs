/*
 * Describes a mirror appearance as a fixed 0.95 metallic, fully smooth surface with no textures,
 * whose base color comes from mirror_tintcolor. Hooks not overridden here stay with the base
 * class.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    public class MirrorSchemaParser : MaterialSchemaParserBase
    {
        public override string GetSchemaName()
        {
            return "MirrorSchema";
        }

        public override string[] GetTags()
        {
            return new[] { "mirror_color_by_object", "mirror_tintcolor", "mirror_refl_depth", "mirror_roundcorners_on" };
        }

        protected override bool ParseMetallic(JToken appearance, out BridgeTexture texture, out float strength)
        {
            texture  = null;
            strength = 0.95f;
            return true;
        }

        protected override bool ParseSmoothness(JToken appearance, out BridgeTexture texture, out float strength, out bool isSmoothness)
        {
            texture      = null;
            isSmoothness = true;
            strength     = 1f;
            return true;
        }

        protected override bool ParseBase(JToken appearance, out Color baseColor, out BridgeTexture texture, out float amount)
        {
            // Only the color is read from the token; the texture slot stays null and its amount
            // stays 0.
            baseColor = ParseColorSchema(appearance.GetJToken("mirror_tintcolor"));
            texture   = null;
            amount    = 0;
            return true;
        }
    }
}
