/*
 * Holds a JSON object as a key-to-node map and converts it to and from JSON through
 * Newtonsoft.Json. The map is a SortedDictionary, so WriteJson emits properties in key order
 * rather than in the order they were read or added. ReadJson loads the whole object and assigns
 * each property, by its token type, to a nested object, array or value. Nested nodes recurse
 * through the converter, and ReadJson returns the instance it filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Json
{
    public class JsonObject : JsonNode, IEnumerable<KeyValuePair<string, JsonNode>>
    {
        /// <summary>
        /// Sorted with the default string comparer; assigning an existing key through the indexer
        /// replaces its node.
        /// </summary>
        private readonly SortedDictionary<string, JsonNode> _nodes;

        public JsonObject()
        {
            _nodes = new SortedDictionary<string, JsonNode>();
        }

        public override JsonNode this[string key]
        {
            // Throws KeyNotFoundException for a missing key; use TryGetValue, ContainsKey or
            // TryGet to probe first.
            get { return _nodes[key]; }
            set { _nodes[key] = value; }
        }

        #region data holding interface

        public int Count
        {
            get { return _nodes.Count; }
        }

        /// <summary>
        /// Leaves node null when the key is missing; the found flag is discarded, so a missing key
        /// cannot be told apart from a stored null reference.
        /// </summary>
        public void TryGetValue(string key, out JsonNode node)
        {
            _nodes.TryGetValue(key, out node);
        }

        public SortedDictionary<string, JsonNode>.KeyCollection Keys
        {
            get { return _nodes.Keys; }
        }

        public SortedDictionary<string, JsonNode>.ValueCollection Values
        {
            get { return _nodes.Values; }
        }

        public bool ContainsKey(string key)
        {
            return _nodes.ContainsKey(key);
        }

        /// <summary>
        /// A missing key counts as empty, like an out-of-range array index; present keys use the
        /// static JsonNode check.
        /// </summary>
        public bool IsNullOrEmpty(string key)
        {
            if (ContainsKey(key))
            {
                return IsNullOrEmpty(_nodes[key]);
            }
            return true;
        }

        #endregion

        #region convert

        #region Json

        public override void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var pair in _nodes)
            {
                writer.WritePropertyName(pair.Key);
                serializer.Serialize(writer, pair.Value);
            }
            writer.WriteEndObject();
        }

        public override JsonNode ReadJson(JsonReader reader, JsonSerializer serializer)
        {
            foreach (var pair in JObject.Load(reader))
            {
                // Default covers null, numbers, booleans, strings and other scalar tokens, all
                // stored as JsonValue.
                switch (pair.Value.Type)
                {
                    case JTokenType.Object:
                        this[pair.Key] = serializer.Deserialize<JsonObject>(pair.Value.CreateReader());
                        break;
                    case JTokenType.Array:
                        this[pair.Key] = serializer.Deserialize<JsonArray>(pair.Value.CreateReader());
                        break;
                    default:
                        this[pair.Key] = serializer.Deserialize<JsonValue>(pair.Value.CreateReader());
                        break;
                }
            }
            return this;
        }
        #endregion

        #region Cast

        public static new JsonObject Cast(JsonNode node)
        {
            var jsonObject = node as JsonObject;

            if (!(node is JsonObject))
            {
                throw new TypeNotMatchedException(node.GetType(), typeof(JsonObject));
            }
            return jsonObject;
        }
        #endregion

        #endregion

        #region GetEnumerator
        public IEnumerator<KeyValuePair<string, JsonNode>> GetEnumerator()
        {
            return _nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
