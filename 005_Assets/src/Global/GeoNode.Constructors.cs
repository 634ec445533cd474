/*
 * Builds a geographic point from either an XML element wrapper or a config node, reading id,
 * latitude, longitude and one tag per child, and converts implicitly to a Vector2 with longitude
 * as x and latitude as y.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class GeoNode : TaggedElement2
{

	public readonly float Latitude;

	public readonly float Longitude;
	public static implicit operator Vector2(GeoNode node)
	{
		return new Vector2(node.Longitude, node.Latitude);
	}
	public GeoNode(XmlElementWrapper element)
	{
		this.Id = element.GetAttribute("id");
		this.Latitude = element.GetAttribute<float>("lat");
		this.Longitude = element.GetAttribute<float>("lon");
		this.Tags = new List<Tag>(element.ChildCount);
		foreach (XmlElementWrapper child in element)
		{
			this.Tags.Add(new Tag(child));
		}
	}
	public GeoNode(ConfigDocument.ConfigNode node)
	{
		this.Id = node.FindAttribute("id");
		this.Latitude = (float)TaggedElement2.ParseDouble(node.FindAttribute("lat"));
		this.Longitude = (float)TaggedElement2.ParseDouble(node.FindAttribute("lon"));
		this.Tags = new List<Tag>();
		// A config node without children leaves an empty but non-null tag list.
		if (node.Children != null)
		{
			foreach (ConfigDocument.ConfigNode child in node.Children)
			{
				this.Tags.Add(new Tag(child));
			}
		}
	}
}
