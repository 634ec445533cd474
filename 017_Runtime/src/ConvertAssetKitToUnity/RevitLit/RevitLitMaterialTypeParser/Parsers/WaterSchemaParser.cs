/*
 * Handles the water schema only by forcing the water shader type. Base, smoothness and the other
 * hooks are not overridden here, and GetTags lists four water keys.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    public class WaterSchemaParser : MaterialSchemaParserBase
    {
        public override string[] GetTags()
        {
            return new string[4] { "water_bump_amount", "water_tint_color", "water_refl_depth", "water_type" };
        }

        public override string GetSchemaName()
        {
            return "WaterSchema";
        }

        protected override bool ParseShaderType(JToken appearance, out BridgeShaderType shaderType)
        {
            shaderType = BridgeShaderType.WaterShader;
            return true;
        }
    }
}
