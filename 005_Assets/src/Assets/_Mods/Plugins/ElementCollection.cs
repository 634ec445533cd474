/*
 * Wraps an XmlNodeList for counting, indexing and enumerating as XmlElementWrapper values, and a
 * null list behaves as empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

public partial class ElementCollection : IEnumerable
{
	private readonly XmlNodeList nodes;

	public XmlNodeList Nodes => nodes;

	/// <summary>
	/// A bad index or a null list gives a parameterless wrapper, not an exception, and a node that
	/// is not an element is passed in as null.
	/// </summary>
	public XmlElementWrapper this[int index] => (nodes != null && index >= 0 && index < nodes.Count) ? new XmlElementWrapper(nodes[index] as XmlElement) : new XmlElementWrapper();

	public int Count
	{
		get
		{
			if (nodes == null)
			{
				return 0;
			}
			return nodes.Count;
		}
	}

	public ElementCollection()
	{
	}

	public ElementCollection(XmlNodeList nodeList)
	{
		nodes = nodeList;
	}

	public IEnumerator GetEnumerator()
	{
		for (int i = 0; i < Count; i++)
		{
			yield return this[i];
		}
	}
}
