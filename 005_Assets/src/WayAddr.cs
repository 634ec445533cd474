/*
 * Builds a way from either an XML element wrapper or a config node: its id, an ordered list of
 * node reference strings from "nd" children, and tags from "tag" children, ignoring other
 * children. Three lookup methods then turn the refs, in order, into GeoNode objects, skipping any
 * ref with no match. Reset sets the refs to null, so the refs must be set again before lookups.
 */
using System.Collections.Generic;
using System.Linq;

public class Way : TaggedElement2
{
	private List<string> nodeRefs;

	public List<string> NodeRefs
	{
		get
		{
			return this.nodeRefs;
		}
		set
		{
			this.nodeRefs = value;
		}
	}

	public Way() { }

	public Way(XmlElementWrapper el)
	{
		base.Id = el.GetAttribute("id");
		this.nodeRefs = new List<string>();
		this.Tags = new List<Tag>();
		foreach (XmlElementWrapper current in el)
		{
			if (current.ElementName == "nd")
			{
				this.nodeRefs.Add(current.GetAttribute("ref"));
			}
			else if (current.ElementName == "tag")
			{
				this.Tags.Add(new Tag(current));
			}
		}
	}

	public Way(ConfigDocument.ConfigNode el)
	{
		base.Id = el.FindAttribute("id");
		// The first pass counts "nd" and "tag" children, so both lists get their final capacity
		// before the second pass fills them.
		int refCount = 0;
		int tagCount = 0;
		for (int i = 0; i < el.Children.Count; i++)
		{
			ConfigDocument.ConfigNode child = el.Children[i];
			if (child.TagName == "nd")
			{
				refCount++;
			}
			else if (child.TagName == "tag")
			{
				tagCount++;
			}
		}
		this.nodeRefs = new List<string>(refCount);
		this.Tags = new List<Tag>(tagCount);
		for (int j = 0; j < el.Children.Count; j++)
		{
			ConfigDocument.ConfigNode child2 = el.Children[j];
			if (child2.TagName == "nd")
			{
				this.nodeRefs.Add(child2.FindAttribute("ref"));
			}
			else if (child2.TagName == "tag")
			{
				this.Tags.Add(new Tag(child2));
			}
		}
	}

	public override void Reset()
	{
		base.Reset();
		this.nodeRefs = null;
	}

	public List<GeoNode> ListNodesFromRefs(List<GeoNode> nodes)
	{
		List<GeoNode> list = new List<GeoNode>();
		using (List<string>.Enumerator enumerator = this.NodeRefs.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				string nRef = enumerator.Current;
				// This scans the whole list once per ref, so cost grows with refs times nodes.
				// When ids repeat, the first matching node wins.
				GeoNode node = nodes.FirstOrDefault((GeoNode n) => n.Id == nRef);
				if (node != null)
				{
					list.Add(node);
				}
			}
		}
		return list;
	}

	public List<GeoNode> ListNodesByDict(Dictionary<string, GeoNode> nodesById)
	{
		List<GeoNode> list = new List<GeoNode>(this.NodeRefs.Count);
		foreach (string current in this.NodeRefs)
		{
			// Missing ids are skipped, so the result can be shorter than NodeRefs. A repeated ref
			// adds the same node twice.
			if (nodesById.ContainsKey(current))
			{
				list.Add(nodesById[current]);
			}
		}
		return list;
	}

	public void FillNodesFromDict(Dictionary<string, GeoNode> nodesById, List<GeoNode> result)
	{
		// The caller's list is cleared and refilled so it can be reused across calls without a new
		// allocation.
		result.Clear();
		for (int i = 0; i < this.nodeRefs.Count; i++)
		{
			string key = this.nodeRefs[i];
			GeoNode node;
			if (nodesById.TryGetValue(key, out node))
			{
				result.Add(node);
			}
		}
	}
}
