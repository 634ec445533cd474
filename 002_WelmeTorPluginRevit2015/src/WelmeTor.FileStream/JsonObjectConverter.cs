/*
 * Bridges Newtonsoft.Json and the node tree: writing delegates to the node's own WriteJson, and
 * reading creates an instance of the requested node type and lets it fill itself.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Json
{
    class JsonObjectConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            (value as JsonNode)?.WriteJson(writer, serializer);
        }

        private static object Read<T>(JsonReader reader, JsonSerializer serializer, Type objectType) where T : JsonNode
        {
            // Requires a public parameterless constructor on objectType, which all three node
            // classes have.
            var node = (T)Activator.CreateInstance(objectType);
            return node.ReadJson(reader, serializer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Checks array, then object, then value; any other requested type, such as the
            // abstract JsonNode itself, yields null.
            if (typeof(JsonArray).IsAssignableFrom(objectType))
            {
                return Read<JsonArray>(reader, serializer, objectType);
            }
            if (typeof(JsonObject).IsAssignableFrom(objectType))
            {
                return Read<JsonObject>(reader, serializer, objectType);
            }
            if (typeof(JsonValue).IsAssignableFrom(objectType))
            {
                return Read<JsonValue>(reader, serializer, objectType);
            }
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(JsonNode).IsAssignableFrom(objectType);
        }
    }
}
