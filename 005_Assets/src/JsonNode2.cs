using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Base class for JSON objects.
/// </summary>
public abstract class JsonNode2 : IEnumerable<JsonNode2>
{
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Returns an enumerator that iterates through a child objects.
    /// </summary>
    /// <returns>An enumerator that can be used to iterate through child objects.</returns>
    public virtual IEnumerator<JsonNode2> GetEnumerator()
    {
        // Nodes that don't override this return null, so a foreach over them throws
        // NullReferenceException.
        return null;
    }

    /// <summary>
    /// Current object converted to JSON string.
    /// </summary>
    /// <returns>JSON string</returns>
    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        AppendTo(stringBuilder);
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Converts the value to a particular type.
    /// </summary>
    /// <typeparam name="T">Type</typeparam>
    /// <returns>Value</returns>
    public virtual T GetValue<T>()
    {
        // The cast is an unbox for value types. It throws InvalidCastException if GetValue returns
        // a different type than T.
        return (T)GetValue(typeof(T));
    }

    /// <summary>
    /// Converts the value to a particular type.
    /// </summary>
    /// <typeparam name="T">Type</typeparam>
    /// <returns>Value</returns>
    public T As<T>()
    {
        return GetValue<T>();
    }

    /// <summary>
    /// Gets a value by name (for objects only).
    /// </summary>
    /// <typeparam name="T">Type</typeparam>
    /// <param name="childName">Key</param>
    /// <returns>Value</returns>
    public T As<T>(string childName)
    {
        return GetValueOrDefault<T>(childName);
    }

    /// <summary>
    /// Converts the object to a new object of a particular type.
    /// </summary>
    /// <param name="type">Type</param>
    /// <returns>Object</returns>
    public abstract object ConvertTo(Type type);

    /// <summary>
    /// Gets a value by name (for objects only).
    /// </summary>
    /// <typeparam name="T">Type</typeparam>
    /// <param name="childName">Key</param>
    /// <returns>Value</returns>
    public T GetValueOrDefault<T>(string childName)
    {
        JsonNode2 jsonValuePart = this[childName];
        // A missing key gives default(T). The key goes through the string indexer, so paths and
        // "//" searches work here too.
        if (jsonValuePart == null) return default(T);
        return jsonValuePart.GetValue<T>();
    }

    /// <summary>
    /// Returns the object as the specified type.
    /// </summary>
    /// <typeparam name="T">Type</typeparam>
    /// <returns>Object</returns>
    public T ConvertTo<T>()
    {
        return (T)ConvertTo(typeof(T));
    }

    /// <summary>
    /// Gets a child object by index.
    /// </summary>
    /// <param name="index">Index</param>
    /// <returns>Object</returns>
    public abstract JsonNode2 this[int index] { get; }

    /// <summary>
    /// Gets a JSON object by key (for objects only).
    /// </summary>
    /// <param name="key">Key</param>
    /// <returns>Object</returns>
    public abstract JsonNode2 this[string key] { get; }

    /// <summary>
    /// Finds all nodes matching the key in this object and its children.
    /// </summary>
    /// <param name="key">Key</param>
    /// <returns>Object</returns>
    public abstract JsonNode2 SelectNodes(string key);

    /// <summary>
    /// Convert to string
    /// </summary>
    /// <param name="builder">StringBuilder to add JSON</param>
    public abstract void AppendTo(StringBuilder builder);

    /// <summary>
    /// Returns a value of a particular type.
    /// </summary>
    /// <param name="type">Type</param>
    /// <returns>Value</returns>
    public abstract object GetValue(Type type);

    /// <summary>
    /// Add object. This function allowed only for JsonObject.
    /// </summary>
    /// <param name="obj">Object</param>
    /// <returns>Current JSON object</returns>
    public virtual JsonNode2 AppendObject(object obj)
    {
        // Only JsonObject overrides this. Every other node type throws.
        throw new Exception("AppendObject is only allowed for OnlineMapsJSONObject.");
    }
}

/// <summary>
/// Object JSON
/// </summary>
public class JsonObject : JsonNode2
{
    private Dictionary<string, JsonNode2> entries;

    /// <summary>
    /// Resolves a key in three forms. A null or empty key gives null. "//name" searches this object
    /// and all descendants through SelectNodes. Any other key is a slash-separated path read by
    /// FindByPath.
    /// </summary>
    private JsonNode2 ResolveKey(string key)
    {
        if (string.IsNullOrEmpty(key)) return null;
        // The length check means a bare "//" is not treated as a search. It falls through to
        // FindByPath, where the empty head before the slash gives null.
        if (key.Length > 2 && key[0] == '/' && key[1] == '/')
        {
            string subPath = key.Substring(2);
            // A remainder that itself starts with "//" (for example "////a") returns null and is
            // never searched.
            if (string.IsNullOrEmpty(subPath) || subPath.StartsWith("//")) return null;
            return SelectNodes(subPath);
        }
        return FindByPath(key);
    }

    /// <summary>
    /// Gets the child value by order index
    /// </summary>
    public override JsonNode2 this[int index]
    {
        // Walks the entries on every call, so one lookup costs O(n). Positions follow the
        // dictionary's enumeration order. Negative or out-of-range indexes give null.
        get
        {
            if (index < 0) return null;
            int position = 0;
            foreach (KeyValuePair<string, JsonNode2> hash in entries)
            {
                if (position == index) return hash.Value;
                position++;
            }
            return null;
        }
    }

    /// <summary>
    /// Gets the children value
    /// </summary>
    public Dictionary<string, JsonNode2> GetEntries()
    {
        // Returns the live dictionary, not a copy. Edits made through it change this object.
        return entries;
    }

    /// <summary>
    /// Creates new object.
    /// </summary>
    public JsonObject()
    {
        entries = new Dictionary<string, JsonNode2>();
    }

    /// <summary>
    /// Convert to string
    /// </summary>
    /// <param name="builder">StringBuilder to add JSON</param>
    public override void AppendTo(StringBuilder builder)
    {
        builder.Append("{");

        bool done = false;
        foreach (KeyValuePair<string, JsonNode2> pair in entries)
        {
            builder.Append("\"").Append(pair.Key).Append("\"").Append(":");
            pair.Value.AppendTo(builder);
            builder.Append(",");
            done = true;
        }

        // Drops the trailing comma only if an entry was written, so an empty object prints as
        // "{}".
        if (done) builder.Remove(builder.Length - 1, 1);
        builder.Append("}");
    }

    /// <summary>
    /// Converting JSON object to a object.
    /// </summary>
    /// <param name="obj">Object</param>
    /// <param name="bindingFlags">Binding flags</param>
    public void PopulateObject(object obj, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public)
    {
        IEnumerable<MemberInfo> members = EnumHelper.GetMembers(obj.GetType(), bindingFlags);
        PopulateFromMembers(obj, members);
    }

    /// <summary>
    /// Add object.
    /// </summary>
    /// <param name="obj">Object</param>
    /// <returns>Current JSON object</returns>
    public override JsonNode2 AppendObject(object obj)
    {
        // Existing keys win here. MergeObject is the overwriting variant. The wrapped result must
        // be a JsonObject, or MergeNode throws.
        MergeNode(JsonReader.WrapNode(obj));
        return this;
    }

    /// <summary>
    /// Adding a JSON object by key.
    /// </summary>
    /// <param name="key">Key</param>
    /// <param name="value">JSON object</param>
    public void SetEntry(string key, JsonNode2 value)
    {
        // Indexer assignment replaces an existing key instead of throwing.
        entries[key] = value;
    }

    /// <summary>
    /// Set value by key.
    /// </summary>
    /// <param name="key">Key</param>
    /// <param name="value">JSON object</param>
    public void Set(string key, JsonNode2 value)
    {
        entries[key] = value;
    }

    /// <summary>
    /// Child values by key.
    /// </summary>
    public Dictionary<string, JsonNode2> Entries
    {
        get { return entries; }
    }

    /// <summary>
    /// Enumerator
    /// </summary>
    /// <returns>Enumerator</returns>
    public override IEnumerator<JsonNode2> GetEnumerator()
    {
        // The dictionary's value enumerator implements IEnumerator<JsonNode2>, so this cast
        // succeeds. Changing entries during enumeration makes the enumerator throw
        // InvalidOperationException.
        return (IEnumerator<JsonNode2>) entries.Values.GetEnumerator();
    }

    /// <summary>
    /// Converting JSON object to a new object of type <paramref name="type"/>.
    /// </summary>
    /// <param name="type">Type</param>
    /// <returns>Object</returns>
    public override object ConvertTo(Type type)
    {
        IEnumerable<MemberInfo> members = EnumHelper.GetMembers(type, BindingFlags.Public | BindingFlags.Instance);
        return ConvertTo(type, members);
    }

    /// <summary>
    /// Converting JSON object to a object.
    /// </summary>
    /// <param name="obj">Object</param>
    /// <param name="members">Members</param>
    public void PopulateFromMembers(object obj, IEnumerable<MemberInfo> members)
    {
        foreach (MemberInfo member in members)
        {
            MemberTypes memberType = member.MemberType;
            // Only fields and writable properties are filled. Read-only properties and all other
            // member kinds are skipped.
            if (memberType != MemberTypes.Field && memberType != MemberTypes.Property) continue;
            if (memberType == MemberTypes.Property && !((PropertyInfo) member).CanWrite) continue;

            object[] attributes = member.GetCustomAttributes(typeof(JsonReader.JsonAliasAttribute), true);
            // Only the first JsonAliasAttribute found on the member is used.
            JsonReader.JsonAliasAttribute jsonFieldAttribute = attributes.Length > 0 ? attributes[0] as JsonReader.JsonAliasAttribute : null;
            JsonNode2 part;
            // The member's own name is tried first unless the alias attribute sets UseAliasesOnly.
            // A name match skips the aliases entirely.
            if (jsonFieldAttribute == null || !jsonFieldAttribute.UseAliasesOnly)
            {
                if (entries.TryGetValue(member.Name, out part))
                {
                    Type type = memberType == MemberTypes.Field ? ((FieldInfo) member).FieldType : ((PropertyInfo) member).PropertyType;
                    if (memberType == MemberTypes.Field) ((FieldInfo) member).SetValue(obj, part.ConvertTo(type));
                    else ((PropertyInfo) member).SetValue(obj, part.ConvertTo(type), null);
                    continue;
                }
            }

            if (jsonFieldAttribute == null) continue;
            // Aliases are tried in declared order and the first key present wins. A member with no
            // matching key keeps its current value.
            for (int i = 0; i < jsonFieldAttribute.Aliases.Length; i++)
                if (entries.TryGetValue(jsonFieldAttribute.Aliases[i], out part))
                {
                    Type type = memberType == MemberTypes.Field ? ((FieldInfo) member).FieldType : ((PropertyInfo) member).PropertyType;
                    if (memberType == MemberTypes.Field) ((FieldInfo) member).SetValue(obj, part.ConvertTo(type));
                    else ((PropertyInfo) member).SetValue(obj, part.ConvertTo(type), null);
                    break;
                }
        }
    }

    /// <summary>
    /// Create new JsonObject from JSON.
    /// </summary>
    /// <param name="json">JSON string to parse</param>
    /// <returns>Object</returns>
    public static JsonObject Parse(string json)
    {
        // Returns null when the parsed root is not a JSON object.
        return JsonReader.ParseNodeC(json) as JsonObject;
    }

    /// <summary>
    /// Add object, overwriting existing values.
    /// </summary>
    /// <param name="obj">Object</param>
    /// <returns>Current JSON object</returns>
    public virtual JsonNode2 MergeObject(object obj)
    {
        MergeNode(JsonReader.WrapValue(obj), true);
        return this;
    }

    /// <summary>
    /// Finds all nodes matching the key in this object and its children.
    /// </summary>
    /// <param name="key">Key</param>
    /// <returns>Object</returns>
    public override JsonNode2 SelectNodes(string key)
    {
        // A direct match at this level comes first, followed by matches from each child in entry
        // order. The result is null rather than an empty set when nothing matches anywhere.
        JsonNode2 ret = FindByPath(key);
        NodeSet combinedResult = null;

        if (ret != null)
        {
            combinedResult = new NodeSet();
            combinedResult.AddChild(ret);
        }

        foreach (KeyValuePair<string, JsonNode2> pair in entries)
        {
            ret = pair.Value;

            // Only child results that are a NodeSet are merged. Any other return value from a
            // child is dropped.
            NodeSet subResult = ret.SelectNodes(key) as NodeSet;
            if (subResult != null)
            {
                if (combinedResult == null) combinedResult = new NodeSet();
                combinedResult.AppendNodeSet(subResult);
            }
        }

        return combinedResult;
    }

    /// <summary>
    /// Adding a value by key.
    /// </summary>
    /// <param name="key">Key</param>
    /// <param name="value">Object</param>
    public void Set(string key, object value)
    {
        // Only these primitive types become a DataValue directly. Other numeric types, such as
        // decimal or byte, go through JsonReader.WrapNode.
        if (value is string || value is bool || value is int || value is long || value is short ||
            value is float || value is double)
        {
            entries[key] = new DataValue(value);
        }
        else if (value is UnityEngine.Object)
        {
            // A Unity object is stored as its instance ID, not as its contents.
            entries[key] = new DataValue((value as UnityEngine.Object).GetInstanceID());
        }
        else entries[key] = JsonReader.WrapNode(value);
    }

    /// <summary>
    /// Adding a JSON object by key.
    /// </summary>
    /// <param name="other">JSON object</param>
    /// <param name="overwrite">Overwriting of an existing value by key.</param>
    public void MergeNode(JsonNode2 other, bool overwrite = false)
    {
        // Throws unless the argument is a JsonObject. Merged values are stored as the same node
        // instances, so later changes to them show up in both objects.
        JsonObject otherObject = other as JsonObject;
        if (!(other is JsonObject))
            throw new Exception("Only OnlineMapsJSONObject is allowed to be combined.");
        foreach (KeyValuePair<string, JsonNode2> pair in otherObject.Entries)
        {
            // Without overwrite, keys already present keep their values.
            if (overwrite || !entries.ContainsKey(pair.Key)) entries[pair.Key] = pair.Value;
        }
    }

    /// <summary>
    /// Enumerator
    /// </summary>
    /// <returns>Enumerator</returns>
    public virtual IEnumerator<JsonNode2> GetValues()
    {
        return (IEnumerator<JsonNode2>) entries.Values.GetEnumerator();
    }

    /// <summary>
    /// Converting JSON object to a new object of type <paramref name="type"/>.
    /// </summary>
    /// <param name="type">Type</param>
    /// <param name="members">Members</param>
    /// <returns>Object</returns>
    public object CreateFromMembers(Type type, IEnumerable<MemberInfo> members)
    {
        // Activator.CreateInstance needs a parameterless constructor and throws otherwise. Members
        // without a matching key keep the values the constructor set.
        object newObject = Activator.CreateInstance(type);

        PopulateFromMembers(newObject, members);

        return newObject;
    }

    /// <summary>
    /// Adding a value by key.
    /// </summary>
    /// <param name="key">Key</param>
    /// <param name="value">Object</param>
    /// <param name="valueKind">Value kind</param>
    public void Set(string key, object value, DataValue.ValueKind valueKind)
    {
        entries[key] = new DataValue(value, valueKind);
    }

    /// <summary>
    /// Finds all nodes matching the key in this object and its children.
    /// </summary>
    /// <param name="key">Key</param>
    /// <returns>Object</returns>
    public virtual JsonNode2 SelectNodesByPath(string key)
    {
        // Same traversal as SelectNodes, but it collects through AddChildDirect and
        // MergeNodesDirect. Children are still searched with SelectNodes.
        JsonNode2 ret = FindByPath(key);
        NodeSet combinedResult = null;

        if (ret != null)
        {
            combinedResult = new NodeSet();
            combinedResult.AddChildDirect(ret);
        }

        foreach (KeyValuePair<string, JsonNode2> pair in entries)
        {
            ret = pair.Value;

            NodeSet subResult = ret.SelectNodes(key) as NodeSet;
            if (subResult != null)
            {
                if (combinedResult == null) combinedResult = new NodeSet();
                combinedResult.MergeNodesDirect(subResult);
            }
        }

        return combinedResult;
    }

    /// <summary>
    /// Returns a value of a particular type.
    /// </summary>
    /// <param name="type">Type</param>
    /// <returns>Value</returns>
    public override object GetValue(Type type)
    {
        // When EnumHelper.IsValueType accepts the type, a fresh default instance is returned and
        // the entries are ignored. For example, GetValue<int> on an object yields 0.
        if (EnumHelper.IsValueType(type)) return Activator.CreateInstance(type);
        return ConvertTo(type);
    }

    /// <summary>
    /// Splits only at the first '/'. The head is looked up here and the rest goes to that child's
    /// string indexer, so the child resolves the remaining steps. For example "a/b/c" looks up "a"
    /// here and passes "b/c" to it. A leading slash (empty head) or a missing head returns null.
    /// </summary>
    private JsonNode2 FindByPath(string key)
    {
        JsonNode2 result;

        int index = -1;
        for (int i = 0; i < key.Length; i++)
        {
            if (key[i] == '/')
            {
                index = i;
                break;
            }
        }

        if (index != -1)
        {
            string headKey = key.Substring(0, index);
            if (!string.IsNullOrEmpty(headKey) && entries.TryGetValue(headKey, out result))
            {
                string subPath = key.Substring(index + 1);
                return result[subPath];
            }

            return null;
        }

        if (entries.TryGetValue(key, out result)) return result;

        return null;
    }


    /// <summary>
    /// Converting JSON object to a new object of type <paramref name="type"/>.
    /// </summary>
    /// <param name="type">Type</param>
    /// <param name="members">Members</param>
    /// <returns>Object</returns>
    public object ConvertTo(Type type, IEnumerable<MemberInfo> members)
    {
        // Same construction rule as CreateFromMembers. The target type needs a parameterless
        // constructor.
        object newObject = Activator.CreateInstance(type);

        PopulateFromMembers(newObject, members);

        return newObject;
    }

    /// <summary>
    /// Gets a JSON object by key (for objects only).
    /// </summary>
    /// <param name="key">Key</param>
    /// <returns>Object</returns>
    public override JsonNode2 this[string key] => ResolveKey(key);
}
