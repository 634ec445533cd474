// Stand-in for the Online Maps core's JSON reader (absent from the repository): parses JSON text into the
// repository's JsonNode2 tree and deserializes it.
public static partial class JsonReader
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property, AllowMultiple = true)]
    public class JsonAliasAttribute : System.Attribute
    {
        public string key;
        public string[] keys;
        public JsonAliasAttribute(params string[] keys) { this.keys = keys; key = keys.Length > 0 ? keys[0] : null; }
    }
}
