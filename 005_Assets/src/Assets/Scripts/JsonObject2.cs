/*
 * Represents a JSON object whose named children live in a dictionary. Content is built with Set,
 * AddArray, AddObject, MergeFrom and Append2, and written out by WriteTo. Lookup goes from the
 * string indexer to ResolvePath, which hands a "//"-prefixed path to a subtree-wide Select and any
 * other path to FindToken. ToObject creates an instance and PopulateObject fills its fields and
 * writable properties from matching keys or alias names. The Children property returns the live
 * dictionary, so changes made through it alter this node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

public class JsonObject2 : JsonNode
{
    /// <summary>
    /// Dictionary。 
    /// </summary>
    private Dictionary<string, JsonNode> properties;

	/// <summary>
	/// 转换为Enumerator。
	/// Converts to Enumerator.
	/// </summary>
	public override IEnumerator<JsonNode> GetEnumerator()
	{
		// Yields only the child nodes, without their keys, in the dictionary's enumeration order.
		return properties.Values.GetEnumerator();
	}

	/// <summary>
	/// 第一layer遍历。
	/// Traversing the first layer.
	/// </summary>
	/// <param name="builder">Builder.</param>
	public override void WriteTo(StringBuilder builder)
	{
		builder.Append('{');
		
		// Despite its name, this flag becomes true once at least one pair has been written; it
		// marks that a trailing comma must be stripped.
		bool empty = false;
		
		foreach (KeyValuePair<string, JsonNode> pair in properties)
		{
			builder.Append('\"').Append(pair.Key).Append('\"').Append(':');
			
			pair.Value.WriteTo(builder);
			builder.Append(',');
			
			empty = true;
		}
		
		// For children a=1 and b=2 the builder holds {"a":1,"b":2, at this point; the final comma
		// is removed before closing to give {"a":1,"b":2}.
		if (empty) builder.Remove(builder.Length - 1, 1);
		builder.Append('}');
	}
	
	public void Set(string key, object value)
	{
		// Each Set overload replaces any existing value under the key. Primitives are wrapped
		// directly, Unity objects are stored as their instance ID, and anything else is converted
		// by JsonCodec.ToVariantNullable.
		if (value is string || value is bool || value is int || value is long || value is short || value is float || value is double)
		{
			properties[key] = new JsonValue(value);
		}
		else if (value is UnityEngine.Object)
		{
			properties[key] = new JsonValue((value as UnityEngine.Object).GetInstanceID());
		}
		else
		{
			properties[key] = JsonCodec.ToVariantNullable(value, BindingFlags.Public | BindingFlags.Instance);
		}
	}

	public void Set(string key, JsonNode value)
	{
		// The node is stored by reference, so later edits to it show up in this object.
		properties[key] = value;
	}

	public void Set(string key, object value, JsonValue.ValueKind kind)
	{
		properties[key] = new JsonValue(value, kind);
	}

	/// <param name="type">Type.</param>
	/// <param name="members">Members.</param>
	/// <param name="flags">Flags.</param>
	public object ToObject(Type type, IEnumerable<MemberInfo> members, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
	{
		// Activator.CreateInstance requires a parameterless constructor on the target type.
		object result = Activator.CreateInstance(type);
		PopulateObject(result, members, flags);
		return result;
	}

	/// <summary>
	/// Set Member。 
	///遍历members，get对应的Member到MemberObject。
	/// Set Member.
	/// Traverse members, get the corresponding member to MemberObject.
	/// </summary>
	public void PopulateObject(object obj, IEnumerable<MemberInfo> members, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
	{
		// Fields and writable properties are matched first by their own name unless an exclusive
		// alias attribute is present. Otherwise, or on a miss, the aliases are tried in order and
		// the first key found wins. Members with no match keep their current value.
		foreach (MemberInfo member in members)
		{
			MemberTypes memberType = member.MemberType;
			if (memberType != MemberTypes.Field && memberType != MemberTypes.Property) continue;
			if (memberType == MemberTypes.Property && !(member as PropertyInfo).CanWrite) continue;
			
			JsonNode token;
			
			object[] attrObject = member.GetCustomAttributes(typeof(JsonCodec.JsonAliasAttribute), true);
			// Only the first JsonAliasAttribute found on a member is used.
			JsonCodec.JsonAliasAttribute attribute = attrObject.Length != 0 ? attrObject[0] as JsonCodec.JsonAliasAttribute : null;
			if (attribute == null || !attribute.exclusive)
			{
				if (properties.TryGetValue(member.Name, out token))
				{
					Type type = memberType == MemberTypes.Field ? (member as FieldInfo).FieldType : (member as PropertyInfo).PropertyType;
					if (memberType == MemberTypes.Field) (member as FieldInfo).SetValue(obj, token.ToObject(type, flags));
					else (member as PropertyInfo).SetValue(obj, token.ToObject(type, flags), null);
					continue;
				}
			}
			
			if (attribute != null)
			{
				for (int i = 0; i < attribute.aliases.Length; i++)
				{
					if (properties.TryGetValue(attribute.aliases[i], out token))
					{
						Type type = memberType == MemberTypes.Field ? (member as FieldInfo).FieldType : (member as PropertyInfo).PropertyType;
						if (memberType == MemberTypes.Field) (member as FieldInfo).SetValue(obj, token.ToObject(type, flags));
						else (member as PropertyInfo).SetValue(obj, token.ToObject(type, flags), null);
						break;
					}
				}
			}
		}
	}

	/// <param name="obj">Object value.</param>
	/// <param name="flags">Flags.</param>
	public void PopulateObject(object obj, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
	{
        IEnumerable<MemberInfo> members = TypeInspector.GetMemberInfos(obj.GetType(), flags);
        // The flags select which members are fetched, but the members are then converted with
        // public-instance flags.
        PopulateObject(obj, members, BindingFlags.Public | BindingFlags.Instance);
	}

	/// <summary>
	///Shunt the corresponding Mamber.
	/// </summary>
	/// <param name="Path"></param>
	private JsonNode FindToken(string Path)
	{
		JsonNode temp;

		// The path is split at its first '/'. For "a/b/c" the key "a" is looked up here and "b/c"
		// goes to that child's string indexer, which repeats the split on its own children.
		int Separater = -1;
		for (int i = 0; i < Path.Length; i++)
		{
			if (Path[i] == '/')
			{
				Separater = i;
				break;
			}
		}
		if (Separater != -1)
		{
			string StartKey = Path.Substring(0, Separater);
			// A leading '/' gives an empty first key, which resolves to nothing.
			if (string.IsNullOrEmpty(StartKey)) return null;
			if (properties.TryGetValue(StartKey, out temp))
			{
				string EndKey = Path.Substring(Separater + 1);
				return temp[EndKey];
			}
			return null;
		}
		else
		{
			if (properties.TryGetValue(Path, out temp)) return temp;
			return null;
		}
	}

	private JsonNode ResolvePath(string path)
	{
		if (string.IsNullOrEmpty(path)) return null;
		//+Global path.
		if (path.Length > 2 && path[0] == '/' && path[1] == '/')
		{
			string newPath = path.Substring(2);
			if (string.IsNullOrEmpty(newPath) || newPath.StartsWith("//")) return null;
			return Select(newPath);
		}

		//-Local path. 
		return FindToken(path);
	}
	
	/// <summary>
	/// 在当前路径下全部查找指定路径的element。
	/// Finds all the elements of the specified path under the current path.
	/// </summary>
	/// <param name="json">Json.</param>
	public override JsonNode Select(string json)
	{
		// A direct match here plus the results of Select on every child are gathered into one
		// NodeGroup; the result is null when nothing is found anywhere.
		JsonNode temp = FindToken(json);
		
		NodeGroup array = null;
		if (temp != null)
		{
			array = new NodeGroup();
			array.AddChildItem(temp);
		}
		
		foreach (KeyValuePair<string, JsonNode> pair in properties)
		{
			temp = pair.Value.Select(json);
			
			NodeGroup tempArr = temp as NodeGroup;
			// Only results that are NodeGroups are merged in; any other non-null result from a
			// child is dropped.
			if (tempArr != null)
			{
				if (array == null) array = new NodeGroup();
				array.ExtendChildren(tempArr);
			}
		}
		
		return array;
	}

	public override object ConvertTo(Type type)
	{
		// For a value-kind target the object's contents are ignored and a default instance of that
		// type is returned.
		if (TypeInspector.IsValueKind(type))
		{
			return Activator.CreateInstance(type);
		}
		
		return ToObject(type, BindingFlags.Public | BindingFlags.Instance);
	}

	//构造函数。
	public JsonObject2()
	{
		properties = new Dictionary<string, JsonNode>();
	}

	public override JsonNode this[string key]
    {
		get { return this.ResolvePath(key); }
	}

	/// <summary>
	/// Add a node。
	/// </summary>
	public override JsonNode Append2(object objectValue)
	{
		// The value is converted to a node and merged without overwriting existing keys; a
		// conversion result that is not an object node makes MergeFrom throw.
		MergeFrom(JsonCodec.ToVariantNullable(objectValue, BindingFlags.Public | BindingFlags.Instance), false);
		return this;
	}

	/// <summary>
	/// 下标访问properties。
	/// Subscript access to properties.
	/// </summary>
	public override JsonNode this[int index]
	{
		get
		{
			// The dictionary is walked in enumeration order until the position is reached, so the
			// cost grows with the index; an index past the end yields null.
			if (index < 0) return null;
			
			int i = 0;
			foreach (KeyValuePair<string, JsonNode> pair in properties)
			{
				if (i == index) return pair.Value;
				i += 1;
			}
			
			return null;
		}
	}

	public Dictionary<string, JsonNode> Children
	{
		get { return properties; }
	}

	/// <summary>
	/// 清除Object。
	/// Clear Object.
    /// </summary>
	public JsonNode Remove(string key)
	{
		JsonNode token;
		// Returns the removed node, or null when the key was absent.
		if (properties.TryGetValue(key, out token))
		{
			properties.Remove(key);
			return token;
		}
		return null;
	}

	public static JsonObject2 Parse(string json)
	{
        // The root is cast with "as", so JSON whose root is not an object yields null.
        return JsonCodec.ParseVariantRoot(json) as JsonObject2;
	}

	/// <summary>
	/// Merges the members of other into this.
    /// </summary>
	public void MergeFrom(JsonNode other, bool overwriteExisting = false)
	{
        JsonObject2 pro = other as JsonObject2;
        if (!(other is JsonObject2))
        {
            throw new Exception("Only RealWorldTerrainJsonObject is allowed to be combined.");
        }
        // The other object's child nodes are stored by reference, not copied. Keys already present
        // are kept unless overwriteExisting is true.
        foreach (KeyValuePair<string, JsonNode> pair in pro.Children)
		{
			if (overwriteExisting || !properties.ContainsKey(pair.Key))
			    properties[pair.Key] = pair.Value;
		}
	}

	public override object ToObject(Type type, BindingFlags flags = BindingFlags.Public | BindingFlags.Instance)
	{
		IEnumerable<MemberInfo> members = TypeInspector.GetMemberInfos(type, flags);
		return ToObject(type, members, flags);
	}

	public NodeGroup AddArray(string key)
	{
		// The new child is stored under the key, replacing any old value, and is returned so the
		// caller can fill it in place.
		NodeGroup array = new NodeGroup();
		Set(key, array);
		return array;
	}

	public JsonObject2 AddObject(string key)
	{
		JsonObject2 child = new JsonObject2();
		Set(key, child);
		return child;
	}

	public bool ContainsKey(string key)
	{
		return properties.ContainsKey(key);
	}
}
