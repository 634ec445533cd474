// Stand-in for the Online Maps core's JSON reader (absent from the repository): parses JSON text into the
// repository's JsonNode2 tree (JsonObject, NodeSet, DataValue), wraps objects into that tree, and deserializes.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;

public static partial class JsonReader
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class JsonAliasAttribute : Attribute
    {
        public readonly string[] Aliases;
        public bool UseAliasesOnly;

        public JsonAliasAttribute(params string[] aliases)
        {
            Aliases = aliases;
        }
    }

    public static T Deserialize<T>(string json)
    {
        JsonNode2 node = ParseNodeC(json);
        return node == null ? default(T) : node.ConvertTo<T>();
    }

    public static JsonNode2 ParseNodeB(string json) { return ParseNodeC(json); }

    /// <summary>Parses JSON text; null if it is not JSON.</summary>
    public static JsonNode2 ParseNodeC(string json)
    {
        if (string.IsNullOrEmpty(json)) return null;
        int i = 0;
        try
        {
            JsonNode2 node = ParseValue(json, ref i);
            SkipSpace(json, ref i);
            return i == json.Length ? node : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }

    public static JsonNode2 WrapValue(object obj) { return WrapNode(obj); }

    /// <summary>An object as a JSON tree: its public fields and properties, lists as arrays.</summary>
    public static JsonNode2 WrapNode(object obj)
    {
        if (obj == null) return new DataValue(null, DataValue.ValueKind.NULL);
        if (obj is JsonNode2) return (JsonNode2)obj;
        if (obj is string || obj is char || obj is Enum) return new DataValue(obj.ToString(), DataValue.ValueKind.STRING);
        if (obj is bool) return new DataValue(obj, DataValue.ValueKind.BOOLEAN);
        if (obj is int || obj is long || obj is short || obj is byte || obj is uint || obj is ushort) return new DataValue(Convert.ToInt64(obj), DataValue.ValueKind.LONG);
        if (obj is float || obj is double || obj is decimal) return new DataValue(Convert.ToDouble(obj), DataValue.ValueKind.DOUBLE);
        if (obj is IDictionary)
        {
            JsonObject d = new JsonObject();
            foreach (DictionaryEntry e in (IDictionary)obj) d.Set(e.Key.ToString(), WrapNode(e.Value));
            return d;
        }
        if (obj is IEnumerable)
        {
            NodeSet a = new NodeSet();
            foreach (object o in (IEnumerable)obj) a.AddChild(WrapNode(o));
            return a;
        }
        JsonObject result = new JsonObject();
        foreach (FieldInfo f in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) result.Set(f.Name, WrapNode(f.GetValue(obj)));
        foreach (PropertyInfo p in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (p.CanRead && p.GetIndexParameters().Length == 0) result.Set(p.Name, WrapNode(p.GetValue(obj, null)));
        }
        return result;
    }

    private static void SkipSpace(string s, ref int i)
    {
        while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
    }

    private static JsonNode2 ParseValue(string s, ref int i)
    {
        SkipSpace(s, ref i);
        if (i >= s.Length) throw new FormatException("Unexpected end of JSON");
        char c = s[i];
        if (c == '{')
        {
            JsonObject obj = new JsonObject();
            i++;
            SkipSpace(s, ref i);
            if (i < s.Length && s[i] == '}') { i++; return obj; }
            while (true)
            {
                SkipSpace(s, ref i);
                if (i >= s.Length || s[i] != '"') throw new FormatException("Expected a key at " + i);
                string key = ParseString(s, ref i);
                SkipSpace(s, ref i);
                if (i >= s.Length || s[i] != ':') throw new FormatException("Expected ':' at " + i);
                i++;
                obj.Set(key, ParseValue(s, ref i));
                SkipSpace(s, ref i);
                if (i < s.Length && s[i] == ',') { i++; continue; }
                if (i < s.Length && s[i] == '}') { i++; return obj; }
                throw new FormatException("Expected ',' or '}' at " + i);
            }
        }
        if (c == '[')
        {
            NodeSet arr = new NodeSet();
            i++;
            SkipSpace(s, ref i);
            if (i < s.Length && s[i] == ']') { i++; return arr; }
            while (true)
            {
                arr.AddChild(ParseValue(s, ref i));
                SkipSpace(s, ref i);
                if (i < s.Length && s[i] == ',') { i++; continue; }
                if (i < s.Length && s[i] == ']') { i++; return arr; }
                throw new FormatException("Expected ',' or ']' at " + i);
            }
        }
        if (c == '"') return new DataValue(ParseString(s, ref i), DataValue.ValueKind.STRING);
        if (string.CompareOrdinal(s, i, "true", 0, 4) == 0) { i += 4; return new DataValue(true, DataValue.ValueKind.BOOLEAN); }
        if (string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return new DataValue(false, DataValue.ValueKind.BOOLEAN); }
        if (string.CompareOrdinal(s, i, "null", 0, 4) == 0) { i += 4; return new DataValue(null, DataValue.ValueKind.NULL); }
        int start = i;
        while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
        string number = s.Substring(start, i - start);
        long l;
        if (long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return new DataValue(l, DataValue.ValueKind.LONG);
        double d;
        if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return new DataValue(d, DataValue.ValueKind.DOUBLE);
        throw new FormatException("Unexpected character at " + start);
    }

    private static string ParseString(string s, ref int i)
    {
        StringBuilder b = new StringBuilder();
        i++;
        while (i < s.Length)
        {
            char c = s[i++];
            if (c == '"') return b.ToString();
            if (c != '\\') { b.Append(c); continue; }
            if (i >= s.Length) break;
            char e = s[i++];
            switch (e)
            {
                case 'n': b.Append('\n'); break;
                case 't': b.Append('\t'); break;
                case 'r': b.Append('\r'); break;
                case 'b': b.Append('\b'); break;
                case 'f': b.Append('\f'); break;
                case 'u': b.Append((char)Convert.ToInt32(s.Substring(i, 4), 16)); i += 4; break;
                default: b.Append(e); break;
            }
        }
        throw new FormatException("Unterminated string");
    }
}
