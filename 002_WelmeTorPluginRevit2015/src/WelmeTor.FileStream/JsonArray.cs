/*
 * Holds an ordered list of child nodes for a JSON array and converts it to and from JSON text
 * through Newtonsoft.Json. Writing passes each child to the serializer, which routes back to that
 * child's own WriteJson through the converter on JsonNode. Reading loads the whole array and
 * deserializes each element as an array, object or value by its token type. Indexing, Count and
 * Add work directly on the list, and the vector properties read the first two to four elements as
 * floats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelmeTor.FileStream;

namespace WelmeTor.Json
{
    public class JsonArray : JsonNode, IEnumerable<JsonNode>
    {
        /// <summary>
        /// Children in document order; reading appends here, so ReadJson expects a freshly
        /// constructed, empty array.
        /// </summary>
        private readonly List<JsonNode> _nodes;

        /// <summary>
        /// Needs at least two elements, each a JsonValue; e.g. [1, 2.5] gives components 1 and 2.5,
        /// a shorter list throws ArgumentOutOfRangeException and a non-value element throws
        /// TypeNotMatchedException.
        /// </summary>
        public Vector2 AsVector2 { get { return new Vector2(_nodes[0].AsValue.FloatValue, _nodes[1].AsValue.FloatValue); } }
        public Vector3 AsVector3 { get { return new Vector3(_nodes[0].AsValue.FloatValue, _nodes[1].AsValue.FloatValue, _nodes[2].AsValue.FloatValue); } }
        public Vector4 AsVector4 { get { return new Vector4(_nodes[0].AsValue.FloatValue, _nodes[1].AsValue.FloatValue, _nodes[2].AsValue.FloatValue, _nodes[3].AsValue.FloatValue); } }

        public JsonArray()
        {
            _nodes = new List<JsonNode>();
        }

        #region Cast
        public static JsonArray Cast(JsonNode node)
        {
            var jsonArray = node as JsonArray;

            if (!(node is JsonArray))
            {
                throw new TypeNotMatchedException(node.GetType(), typeof(JsonArray));
            }
            return jsonArray;
        }
        #endregion

        #region data holding interface

        public override JsonNode this[int index]
        {
            get { return _nodes[index]; }
            set { _nodes[index] = value; }
        }

        /// <summary>
        /// Out-of-range indexes count as empty instead of throwing; otherwise the element goes
        /// through the static JsonNode check, so in [null, []] both index 0 and index 1 report
        /// true.
        /// </summary>
        public bool IsNullOrEmpty(int index)
        {
            if (index < 0 || index >= Count)
            {
                return true;
            }
            return IsNullOrEmpty(_nodes[index]);
        }

        public int Count
        {
            get { return _nodes.Count; }
        }

        public void Add(JsonNode node)
        {
            _nodes.Add(node);
        }

        #endregion
        
        #region Json

        public override void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            foreach (var node in _nodes)
            {
                serializer.Serialize(writer, node);
            }
            writer.WriteEndArray();
        }

        public override JsonNode ReadJson(JsonReader reader, JsonSerializer serializer)
        {
            // Each element gets its own reader over that token, so nested arrays and objects
            // recurse through the converter.
            foreach (var token in JArray.Load(reader))
            {
                if (token.Type == JTokenType.Array)
                {
                    Add(serializer.Deserialize<JsonArray>(token.CreateReader()));
                    continue;
                }
                if (token.Type == JTokenType.Object)
                {
                    Add(serializer.Deserialize<JsonObject>(token.CreateReader()));
                    continue;
                }
                Add(serializer.Deserialize<JsonValue>(token.CreateReader()));
            }
            return this;
        }
        #endregion

        #region GetEnumerator
        public IEnumerator<JsonNode> GetEnumerator()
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
