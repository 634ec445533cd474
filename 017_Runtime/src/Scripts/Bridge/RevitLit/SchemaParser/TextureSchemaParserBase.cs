/*
 * Finds where a texture schema's fields sit in an appearance token: first under a property named
 * after the schema, and otherwise by scanning two levels down for a "Value" object that holds any
 * of the subclass's tags.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WelmeTor.UnityApp.Bridge.RevitLit 
{
    public abstract class TextureSchemaParserBase : SchemaParserBase
    {
        public abstract BridgeTexture ParseSchema(JToken token, string internalTextureName, out float strength);

        public override JToken GetParsingRootToken(JToken token)
        {
            if (JsonUtility.GetJToken(token, GetSchemaName()) != null)
            {
                return JsonUtility.GetJToken(JsonUtility.GetJToken(token, GetSchemaName()), "Value");
            }
            foreach (var item in token.Children())
            {
                foreach (var child in item.Children())
                {
                    var value = JsonUtility.GetJToken(child, "Value");

                    // The first grandchild whose Value holds a tag wins, and later matches are not
                    // checked.
                    if (GetTags().Where(tag => JsonUtility.GetJToken(value, tag) != null).Any()) return value;
                }
            }

            return null;
        }
    }
}
