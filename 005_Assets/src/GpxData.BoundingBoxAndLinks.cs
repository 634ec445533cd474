/*
 * Reads and writes small GPX XML parts through XmlElementWrapper, and gives access to bounding-box
 * coordinates. A domain identity is kept as id and domain attributes; a link keeps its href as an
 * attribute and its text and type as child elements. Each type can be built from an element and
 * written back to one with the same names.
 */
using UnityEngine;

public partial class GpxData
{
	public partial class BoundingBox
	{
		public double GetLongitude()
		{
			return longitude;
		}

		public double Longitude
		{
			get
			{
				return longitude;
			}
			set
			{
				longitude = MapGeometry.WrapValue(value, -180, 180);
			}
		}

		public double GetLatitude()
		{
			return latitude;
		}

		public double GetZoom()
		{
			return maxLon;
		}
	}

	public class DomainIdentity
	{
		public string Id;

		public string Domain;

		/// <summary>
		/// Uses the attribute names that the element constructor reads, so a write followed by a
		/// read keeps both values.
		/// </summary>
		public void WriteIdDomainPair(XmlElementWrapper element)
		{
			element.SetAttribute("id", Id);
			element.SetAttribute("domain", Domain);
		}

		public DomainIdentity(string Id, string Domain)
		{
			this.Id = Id;
			this.Domain = Domain;
		}

		public DomainIdentity(XmlElementWrapper element)
		{
			Id = element.GetAttribute("id");
			Domain = element.GetAttribute("domain");
		}
	}

	public partial class GpxLink
	{
		public string Href;

		public string Language;

		public string Kind;

		public GpxLink(XmlElementWrapper element)
		{
			Href = element.GetAttribute("href");
			// A repeated text or type child overwrites the earlier value, and any other child is
			// only logged.
			foreach (XmlElementWrapper item in element)
			{
				XmlElementWrapper current = item;
				if (current.ElementName == "text")
				{
					Language = current.ReadSelfValue();
				}
				else if (current.ElementName == "type")
				{
					Kind = current.ReadSelfValue();
				}
				else
				{
					Debug.Log((object)current.ElementName);
				}
			}
		}

		public void WriteHrefLink(XmlElementWrapper element)
		{
			element.SetAttribute("href", Href);
			// Null or empty text and type are left out, so a link read without those children is
			// written back with only its href.
			if (!string.IsNullOrEmpty(Language))
			{
				element.AddTextChild("text", Language);
			}
			if (!string.IsNullOrEmpty(Kind))
			{
				element.AddTextChild("type", Kind);
			}
		}
	}
}
