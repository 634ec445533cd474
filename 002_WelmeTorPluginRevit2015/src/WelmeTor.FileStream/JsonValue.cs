/*
 * Stores one JSON scalar as a Type tag plus float, bool and string views. Every SetValue overload
 * fills all of these together, so any view can be read whatever kind was set. The constructors
 * only call SetValue, WriteJson writes the view matching Type, and ReadJson maps a token to a new
 * JsonValue by its token type.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Json
{
    public class JsonValue : JsonNode
    {
        public JsonValue()
        {
            SetValue((string)null);
        }

        public JsonValue(float value)
        {
            SetValue(value);
        }

        public JsonValue(bool value)
        {
            SetValue(value);
        }

        public JsonValue(string value)
        {
            SetValue(value);
        }

        public enum Types
        {
            Null = 0, Number = 1, Bool = 2, String = 3
        }

        /// <summary>
        /// Defaults to Null because the parameterless constructor calls SetValue with a null
        /// string.
        /// </summary>
        public Types Type { get; private set; }

        public bool IsNull { get { return Type == Types.Null; } }

        public float FloatValue { get; private set; }
        /// <summary>
        /// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
        /// </summary>
        public int IntValue { get { return (int)FloatValue; } }

        public bool BoolValue { get; private set; }

        public string StringValue { get; private set; }

        public JsonValue SetValue(float value)
        {
            Type = Types.Number;
            FloatValue = value;
            // Any nonzero number is true, e.g. 0.5 gives true and 0 gives false; StringValue comes
            // from float.ToString under the current culture.
            BoolValue = Math.Abs(FloatValue) > 0f;
            StringValue = FloatValue.ToString();
            return this;
        }

        public JsonValue SetValue(bool value)
        {
            Type = Types.Bool;
            // Booleans map to 1 or 0 and to bool.ToString, so true reads back as FloatValue 1 and
            // StringValue "True".
            FloatValue = value ? 1 : 0;
            BoolValue = value;
            StringValue = value.ToString();
            return this;
        }

        public JsonValue SetValue(string value)
        {
            if (value == null)
            {
                Type = Types.Null;
                FloatValue = 0f;
                BoolValue = false;
                StringValue = null;
            } else
            {
                Type = Types.String;
                // A failed parse leaves floatVal 0, so "abc" yields FloatValue 0 while BoolValue
                // is true because the text is non-empty; "" yields BoolValue false.
                float.TryParse(value, out var floatVal);
                FloatValue = floatVal;
                BoolValue = !String.IsNullOrEmpty(value);
                StringValue = value;
            }
            return this;
        }

        #region Json

        public override void WriteJson(JsonWriter writer, JsonSerializer serializer)
        {
            switch (Type)
            {
                case Types.Null:
                    writer.WriteNull();
                    break;
                case Types.Number:
                    writer.WriteValue(FloatValue);
                    break;
                case Types.Bool:
                    writer.WriteValue(BoolValue);
                    break;
                case Types.String:
                    writer.WriteValue(StringValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override JsonNode ReadJson(JsonReader reader, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);

            switch (token.Type)
            {
                case JTokenType.Null:
                    // A new node is returned rather than this, so the instance the converter
                    // created is not the one handed back.
                    return new JsonValue((String)null);
                case JTokenType.Float:
                    return new JsonValue(token.Value<float>());
                case JTokenType.Integer:
                    // Integer tokens are read as int and widened to float by the float
                    // constructor, so 3 becomes a Number holding 3.
                    return new JsonValue(token.Value<int>());
                case JTokenType.Boolean:
                    return new JsonValue(token.Value<bool>());
                default:
                    return new JsonValue(token.Value<string>());
            }
        }
        #endregion

        #region Cast

        public static new JsonValue Cast(JsonNode node)
        {
            var jsonValue = node as JsonValue;

            if (!(node is JsonValue))
            {
                throw new TypeNotMatchedException(node.GetType(), typeof(JsonValue));
            }
            return jsonValue;
        }
        #endregion

    }
}
