/*
 * Maps a GPX route element to fields and back through XmlNodeWrapper. The node constructor first
 * runs the default one for empty lists, then walks the children in order and fills fields by
 * element name. WriteRouteMetadata writes the set fields back as children in a fixed order (name,
 * cmt, desc, src, link, number, type, extensions), followed by one rtept per point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class GpxDocument : System.Object {
    public partial class ElevationParams : System.Object {
        public string Name;
        public string Comment;
        public string Description;
        public string Source;
        public List<GpxDocument.GpxLink> Links;
        /// <summary>
        /// Nullable so that a missing number differs from zero; it is written only when HasValue is
        /// true.
        /// </summary>
        public uint? Number;
        public string Kind;
        public List<GpxDocument.ControlParams> Items;
        public XmlNodeWrapper Extensions;

        public void WriteRouteMetadata(XmlNodeWrapper node) {
            if (!string.IsNullOrEmpty(Name)) {
                node.AddChild("name", Name);
            }
            if (!string.IsNullOrEmpty(Comment)) {
                node.AddChild("cmt", Comment);
            }
            if (!string.IsNullOrEmpty(Description)) {
                node.AddChild("desc", Description);
            }
            if (!string.IsNullOrEmpty(Source)) {
                node.AddChild("src", Source);
            }
            if (Links != null) {
                foreach (GpxDocument.GpxLink link in Links) {
                    link.WriteOptionalStep28(node.AddChild("link"));
                }
            }
            if (Number.HasValue) {
                node.AddChild("number", Number.Value);
            }
            if (!string.IsNullOrEmpty(Kind)) {
                node.AddChild("type", Kind);
            }
            if (Extensions != null) {
                node.AppendWrapperChild(Extensions);
            }
            // Points go out after all metadata and extensions, in list order, each as an rtept
            // child.
            foreach (GpxDocument.ControlParams point in Items) {
                point.Write(node.AddChild("rtept"));
            }
        }

        /// <summary>
        /// Both lists start empty so the node constructor can Add to them directly.
        /// </summary>
        public ElevationParams() : base() {
            Links = new List<GpxDocument.GpxLink>();
            Items = new List<GpxDocument.ControlParams>();
        }

        public ElevationParams(XmlNodeWrapper node) : this() {
            // For repeated single-value elements such as name, the last one read wins, while link
            // and rtept entries build up in document order.
            foreach (XmlNodeWrapper child in node) {
                if (child.ElementName == "name") {
                    Name = child.GetValue();
                } else if (child.ElementName == "cmt") {
                    Comment = child.GetValue();
                } else if (child.ElementName == "desc") {
                    Description = child.GetValue();
                } else if (child.ElementName == "src") {
                    Source = child.GetValue();
                } else if (child.ElementName == "link") {
                    Links.Add(new GpxDocument.GpxLink(child));
                } else if (child.ElementName == "number") {
                    Number = child.GetValue<uint>();
                } else if (child.ElementName == "type") {
                    Kind = child.GetValue();
                } else if (child.ElementName == "rtept") {
                    Items.Add(new GpxDocument.ControlParams(child));
                } else if (child.ElementName == "extensions") {
                    // The wrapper is kept as is and later appended whole by WriteRouteMetadata.
                    Extensions = child;
                } else {
                    // Unknown children are only logged by name and not stored, so they are not
                    // written back.
                    Debug.Log(child.ElementName);
                }
            }
        }
    }
}
