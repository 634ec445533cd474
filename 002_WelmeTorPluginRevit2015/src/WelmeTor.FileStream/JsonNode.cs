/*
 * Defines the common base for a JSON tree of objects, arrays and values, whose JsonConverter
 * attribute makes Newtonsoft.Json hand these types to JsonObjectConverter, which then calls the
 * node's own WriteJson or ReadJson. Besides the kind checks, it offers throwing casts (AsArray,
 * AsObject, AsValue and the typed value shortcuts), non-throwing TryCast and TryGet lookups, and
 * indexers that cast first and then index, so asking an array for a string key throws
 * TypeNotMatchedException.
 */
using System;
using Newtonsoft.Json;

namespace WelmeTor.Json
{
    [JsonConverter(typeof(JsonObjectConverter))]
    public abstract class JsonNode : IJsonNode
    {
        public abstract void WriteJson(JsonWriter writer, JsonSerializer serializer);

        public abstract JsonNode ReadJson(JsonReader reader, JsonSerializer serializer);

        public bool IsObject { get { return this is JsonObject; } }

        public bool IsArray { get { return this is JsonArray; } }
        
        public bool IsValue { get { return this is JsonValue; } }

        #region null
        /// <summary>
        /// Counts as empty: a null reference, an object or array with no entries, a value whose
        /// Type is Null, and any node that is none of the three kinds; an empty string value is not
        /// empty here, since its Type is String.
        /// </summary>
        public static bool IsNullOrEmpty(JsonNode node)
        {
            if (node == null)
            {
                return true;
            }

            if (node.TryCast(out JsonObject jsonObject))
            {
                return jsonObject.Count == 0;
            }

            if (node.TryCast(out JsonArray jsonArray))
            {
                return jsonArray.Count == 0;
            }

            return (node.TryCast(out JsonValue jsonValue) == false || jsonValue.IsNull) ;
        }
        #endregion

        #region Cast

        public JsonArray AsArray { get { return JsonArray.Cast(this); } }

        public JsonObject AsObject { get { return JsonObject.Cast(this); } }

        public JsonValue AsValue { get { return JsonValue.Cast(this); } }

        public float AsFloatValue { get { return AsValue.FloatValue; } }

        public int AsIntValue { get { return AsValue.IntValue; } }

        public bool AsBoolValue { get { return AsValue.BoolValue; } }

        public string AsStringValue { get { return AsValue.StringValue; } }

        #endregion

        #region TryCast

        public bool TryCast(out JsonObject jsonObject)
        {
            return (jsonObject = this as JsonObject) != null;
        }

        public bool TryCast(out JsonArray jsonArray)
        {
            return (jsonArray = this as JsonArray) != null;
        }

        public bool TryCast(out JsonValue jsonValue)
        {
            return (jsonValue = this as JsonValue) != null;
        }

        /// <summary>
        /// Returns false, with node null, when this is not an object or lacks the key; a key
        /// holding a null JsonValue still returns true.
        /// </summary>
        public bool TryGet(string key, out JsonNode node)
        {
            node = null;
            if (!TryCast(out JsonObject jsonObject))
            {
                return false;
            }
            if (!jsonObject.ContainsKey(key))
            {
                return false;
            }
            node = jsonObject[key];
            return true;
        }

        public bool TryGet(int index, out JsonNode node)
        {
            node = null;
            if (!TryCast(out JsonArray jsonArray))
            {
                return false;
            }
            // Bounds are checked here so a bad index gives false rather than the list's
            // ArgumentOutOfRangeException.
            if (index < 0 || index >= jsonArray.Count)
            {
                return false;
            }
            node = jsonArray[index];
            return true;
        }
        #endregion

        public class TypeNotMatchedException : Exception
        {
            public TypeNotMatchedException(String message) : base(message) { }
            public TypeNotMatchedException(Type real, Type expect) : base($"{real} cannot be casted to ${expect}") { }
        }

        #region virtual method

        /// <summary>
        /// Arrays override this to index their list directly; on any other node the cast throws
        /// TypeNotMatchedException.
        /// </summary>
        public virtual JsonNode this[int key]
        {
            get { return AsArray[key]; }
            set { AsArray[key] = value; }
        }

        public virtual JsonNode this[string key]
        {
            get { return AsObject[key]; }
            set { AsObject[key] = value; }
        }

        /// <summary>
        /// 使用 Newtonsoft.Json 进行 Json 序列化。
        /// </summary>
        public string Serialize(Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.Indented)
        {
            // Goes through the JsonNode converter attribute, so the text is built by the nodes'
            // own WriteJson methods.
            return JsonConvert.SerializeObject(this, formatting);
        }
        #endregion

        #region interface

        public JsonNode ToJsonNode()
        {
            return this;
        }
        #endregion
    }
}
