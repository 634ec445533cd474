/*
 * Converts GPX track XML to objects and back. The GpxTrack constructor walks each child of a
 * wrapped element and fills text fields, links, a number, extensions and segments; GpxTrackSegment
 * does the same for track points. WriteElement goes the other way, adding one child per set field
 * in a fixed order. Child names that aren't recognised are only logged.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;

public partial class GpxData {
public class GpxTrack {
		public string Name;
		public string Comment;
		public string Description;
		public string Source;
		public List<GpxLink> Links;
		public uint? Number;
		public string Type;
		public List<GpxTrackSegment> Segments;
		public XmlElementWrapper Extensions;

		public GpxTrack() {
			Links = new List<GpxLink>();
			Segments = new List<GpxTrackSegment>();
		}

        /// <summary>
        /// Chaining to the parameterless constructor creates Links and Segments before any Add. A
        /// repeated name, cmt or similar child overwrites the earlier value, while repeated link
        /// and trkseg children accumulate.
        /// </summary>
        public  GpxTrack(XmlElementWrapper element) : this() {
			foreach (XmlElementWrapper child in  element) {
				if (child.ElementName == "name") {
					Name = child.ReadSelfValue();
				} else if (child.ElementName == "cmt") {
					Comment = child.ReadSelfValue();
				} else if (child.ElementName == "desc") {
					Description = child.ReadSelfValue();
				} else if (child.ElementName == "src") {
					Source = child.ReadSelfValue();
				} else if (child.ElementName == "link") {
					Links.Add(new GpxLink(child));
				} else if (child.ElementName == "number") {
					Number = child.ReadSelfValue<uint>();
				} else if (child.ElementName == "type") {
					Type = child.ReadSelfValue();
				} else if (child.ElementName == "trkseg") {
					Segments.Add(new GpxTrackSegment(child));
				} else if (child.ElementName == "extensions") {
					Extensions = child;
				} else {
					UnityEngine.Debug.Log(child.ElementName);
				}
			}
		}

		/// <summary>
		/// Null or empty strings are skipped, so an empty Name produces no name child. Children are
		/// written in the order name, cmt, desc, src, link, number, type, extensions, trkseg.
		/// </summary>
		public void WriteElement(XmlElementWrapper element) {
			if (!string.IsNullOrEmpty(Name)) {
				element.AddTextChild("name", Name);
			}
			if (!string.IsNullOrEmpty(Comment)) {
				element.AddTextChild("cmt", Comment);
			}
			if (!string.IsNullOrEmpty(Description)) {
				element.AddTextChild("desc", Description);
			}
			
			if (!string.IsNullOrEmpty(Source)) {
				element.AddTextChild("src", Source);
			}
			if (Links != null) {
				foreach (GpxLink link in Links) {
					link.WriteHrefLink(element.AddEmptyChild("link"));
				}
			}
			if (Number.HasValue) {
				// The unsigned number is cast to float so it can be written through the float
				// child helper.
				element.AddFloatChild("number", (float)(Number.Value));
			}
			if (!string.IsNullOrEmpty(Type)) {
				element.AddTextChild("type", Type);
			}
			if (Extensions != default(XmlElementWrapper)) {
				element.AppendWrapperDeep(Extensions);
			}
			foreach (GpxTrackSegment segment in Segments) {
				segment.ApplyText(element.AddEmptyChild("trkseg"));
			}
		}
}

public partial class GpxTrackSegment
	{
		public List<Waypoint> Points;
		public XmlElementWrapper Extensions;

		public GpxTrackSegment() {
			Points = new List<Waypoint>();
		}

		/// <summary>
		/// Each trkpt child becomes a Waypoint, appended in document order.
		/// </summary>
		public GpxTrackSegment(XmlElementWrapper element) : this() {
			foreach (XmlElementWrapper child in  element) {
				if (child.ElementName == "trkpt") {
					Points.Add(new Waypoint(child));
				} else if (child.ElementName == "extensions") {
					Extensions = child;
				} else {
					UnityEngine.Debug.Log((object)child.ElementName);
				}
			}
		}
	}
}
