/*
 * Holds an ordered list of JSON nodes that acts as an array node. It can be indexed by position,
 * queried with slash-separated paths, merged with other sets, converted to a CLR array or generic
 * collection, and written out as bracketed text. Path lookups go through ResolvePath, which sends
 * a leading "//" to SelectNodes to search every level and sends anything else to ResolveSegment to
 * look up from this set. Wildcard and search results are built as new NodeSet instances whose
 * lists are filled by AddChild and AppendNodeSet.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
public partial class NodeSet : JsonNode2
{
	//------------------------------------------------------------------------------
	// List
	//------------------------------------------------------------------------------
	private List<JsonNode2> nodes = null;
	/// <summary>
	/// Mirrors nodes.Count; it stays in step because the list is changed only by AddChild and
	/// AppendNodeSet, which both update it.
	/// </summary>
	private int count = 0;

	public void AddChild(JsonNode2 node)
	{
		nodes.Add(node);

		count++;
	}

	public override JsonNode2 this[int index]
	{
		get
		{
			// Out-of-range positions give null instead of throwing, so chained path lookups can
			// pass through missing entries.
			if (index < 0 || index >= count)
			{
				return null;
			}

			return nodes[index];
		}
	}

	public override JsonNode2 this[string key]
	{
		get
		{
			return ResolvePath(key);
		}
	}

	//------------------------------------------------------------------------------
	// Accessor
	//------------------------------------------------------------------------------
	private JsonNode2 ResolvePath(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return null;
		}

		if (key.StartsWith("//"))
		{
			string pathText = key.Substring(2);

			// A bare "//" or a key such as "////x" gives null rather than starting a search.
			if (string.IsNullOrEmpty(pathText) || pathText.StartsWith("//")) return null;

			return SelectNodes(pathText);
		}
		else
		{
			return ResolveSegment(key);
		}
	}

	#region Accessor
	private JsonNode2 ResolveSegment(string key)
	{
		// Only the first slash splits the key: "0/a/b" gives head "0" and tail "a/b", and the
		// child's string indexer resolves the tail further.
		if (key.Contains("/"))
		{
			int sep = key.IndexOf("/");

			string head = key.Substring(0, sep);
			string tail = key.Substring(sep + 1);

			if (head == "*")
			{
				NodeSet ret = new NodeSet();

				for (int i = 0; i < count; i++)
				{
					JsonNode2 node = nodes[i][tail];
					if (node != null) ret.AddChild(node);
				}
				return ret;
			}
			else if (int.TryParse(head, out int no))
			{
				if (no < 0 || no >= count) return null;

				return nodes[no][tail];
			}
		}
		{
			// Also reached when the head before a slash is neither "*" nor a number; such keys
			// still contain a slash, so both tests here fail and null is returned.
			if (key == "*")
			{
				return this;
			}
			else if (int.TryParse(key, out int no))
			{
				return this[no];
			}
		}

		return null;
	}
	#endregion Accessor

	//------------------------------------------------------------------------------
	// Parse
	//------------------------------------------------------------------------------
	public static NodeSet ParseNodeSet(string text)
	{
		return JsonReader.ParseNodeB(text) as NodeSet;
	}

	//------------------------------------------------------------------------------
	// Operator
	//------------------------------------------------------------------------------
	public override JsonNode2 SelectNodes(string path)
	{
		// Matches at this level come first, followed by matches from each child's own search, so
		// results are in depth-first order; null means nothing matched anywhere.
		JsonNode2 head = ResolveSegment(path);
		NodeSet newNode = null;
		if (head != null) 
		{
			newNode = new NodeSet();
			newNode.AddChild(head);
		}

		for (int i = 0; i < count; i++)
		{
			JsonNode2 node = nodes[i];
			// Only NodeSet results are merged; any other kind of result from a child is not added.
			if (node.SelectNodes(path) is NodeSet lc)
			{
				if (newNode == null) newNode = new NodeSet();
				newNode.AppendNodeSet(lc);
			}
		}

		return newNode;
	}

	/** Merge */
	public void AppendNode(JsonNode2 other)
	{
		// Anything that is not a NodeSet becomes null and is ignored by AppendNodeSet.
		AppendNodeSet(other as NodeSet);
	}

	public override object ConvertTo(Type type)
	{
		if (count == 0) return null;

		if (type.IsArray)
		{
			Type elType = type.GetElementType();
			Array arr = Array.CreateInstance(elType, count);

			// Only the first node's kind is checked; when it is a JsonObject, every node is cast
			// to JsonObject and the member list is looked up once and reused for all elements.
			if (nodes[0] is JsonObject)
			{
				IEnumerable<MemberInfo> members = EnumHelper.GetMembers(elType, BindingFlags.Public | BindingFlags.Instance);

				for (int i = 0; i < count; i++)
				{
					object o = (nodes[i] as JsonObject).ConvertTo(elType, members);

					arr.SetValue(o, i);
				}
			}
			else
			{
				for (int i = 0; i < count; i++)
				{
					object o = nodes[i].ConvertTo(elType);

					arr.SetValue(o, i);
				}
			}

			return arr;
		}
		else if (EnumHelper.IsGenericType(type))
		{
			// The first generic argument is taken as the element type, as for List<T>.
			Type elType = EnumHelper.GetGenericArguments(type)[0];
			object coll = Activator.CreateInstance(type);

			if (nodes[0] is JsonObject)
			{
				IEnumerable<MemberInfo> members = EnumHelper.GetMembers(elType, BindingFlags.Public | BindingFlags.Instance);

				for (int i = 0; i < count; i++)
				{
					object o = (nodes[i] as JsonObject).ConvertTo(elType, members);

					// Failures from Add are swallowed, so an element that cannot be added is
					// skipped and the rest still go in.
					try
					{
						MethodInfo addMethod = EnumHelper.GetMethod(type, "Add");
						if (addMethod != null)
						{
							addMethod.Invoke(coll, new object[] { o });
						}
					}
					catch { }
				}
			}
			else
			{
				for (int i = 0; i < count; i++)
				{
					object o = nodes[i].ConvertTo(elType);

					try
					{
						MethodInfo addMethod = EnumHelper.GetMethod(type, "Add");
						if (addMethod != null)
						{
							addMethod.Invoke(coll, new object[] { o });
						}
					}
					catch { }
				}
			}

			return coll;
		}

		// Types that are neither arrays nor generic give null.
		return null;
	}

	public NodeSet()
	{
		nodes = new List<JsonNode2>();
	}

	#region Add
	public void AppendNodeSet(NodeSet other)
	{
		if (other == null) return;

		nodes.AddRange(other.nodes);
		count += other.count;
	}
	#endregion Add

	//------------------------------------------------------------------------------
	// GetEnumerator
	//------------------------------------------------------------------------------
	#region Accessor
	public override IEnumerator<JsonNode2> GetEnumerator()
	{
		return nodes.GetEnumerator();
	}
	#endregion Accessor

	public int Count
	{
		get
		{
			return count;
		}
	}

	public override object GetValue(Type type)
	{
		if (EnumHelper.IsValueType(type))
		{
			// Value types get their default, such as 0 for int; reference types get null.
			return Activator.CreateInstance(type);
		}
		return null;
	}

	//------------------------------------------------------------------------------
	// LogText
	//------------------------------------------------------------------------------
	#region Text
	public override void AppendTo(StringBuilder builder)
	{
		// An empty set writes "[]".
		builder.Append("[");

		for (int i = 0; i < count; i++)
		{
			if (i != 0) builder.Append(",");

			nodes[i].AppendTo(builder);
		}

		builder.Append("]");
	}
	#endregion Text
}
