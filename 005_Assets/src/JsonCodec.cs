// The JSON reader of the second JSON tree (JsonNode, JsonObject2, NodeGroup, JsonValue): declared nowhere in 005. It
// parses with JsonReader and turns the JsonNode2 tree into this one; it also wraps objects.
using System;
using System.Collections.Generic;
using System.Reflection;

public static class JsonCodec
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class JsonAliasAttribute : Attribute
    {
        public readonly string[] aliases;
        /// <summary>Read the member only under its aliases.</summary>
        public bool exclusive;

        /// <summary>
        /// Called with no arguments, params yields an empty array rather than null.
        /// </summary>
        public JsonAliasAttribute(params string[] aliases)
        {
            this.aliases = aliases;
        }
    }

    public static JsonNode ParseVariantRoot(string json)
    {
        return Convert(JsonReader.ParseNodeC(json));
    }

    public static JsonNode ToVariantNullable(object value, BindingFlags flags)
    {
        return Convert(JsonReader.WrapNode(value));
    }

    /// <summary>
    /// Recursive: null stays null, and objects and arrays are converted member by member. Anything
    /// else is cast to DataValue and throws InvalidCastException if it is not one.
    /// </summary>
    private static JsonNode Convert(JsonNode2 node)
    {
        if (node == null) return null;
        JsonObject obj = node as JsonObject;
        if (obj != null)
        {
            JsonObject2 result = new JsonObject2();
            foreach (KeyValuePair<string, JsonNode2> entry in obj.GetEntries()) result.Set(entry.Key, Convert(entry.Value));
            return result;
        }
        NodeSet array = node as NodeSet;
        if (array != null)
        {
            NodeGroup result = new NodeGroup();
            foreach (JsonNode2 item in array) result.AddChildItem(Convert(item));
            return result;
        }
        DataValue value = (DataValue)node;
        // The kind is mapped by its integer value, so both enums must list DOUBLE, LONG, STRING,
        // BOOLEAN and NULL in the same order.
        return new JsonValue(value.Value, (JsonValue.ValueKind)(int)value.Kind);
    }
}
