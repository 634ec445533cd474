/*
 * Writes GPX tracks and track segments into XML wrappers and reads segments back from them. A
 * track writes its text fields only when set, then its links, number, type and extensions, then
 * one trkseg element per segment. Each segment writes one trkpt element per point and then its
 * extensions. Reading a segment walks the node's children, turning trkpt elements into points and
 * keeping the extensions node.
 */
using System;
using System.Collections.Generic;

public partial class GpxDocument {
    public partial class GpxTrack {
        /// <summary>
        /// WriteGpxBody loops over Segments without a null check, so Segments must stay non-null.
        /// </summary>
        public GpxTrack() {
            Links = new List<GpxDocument.GpxLink>();
            Segments = new List<GpxDocument.GpxTrackSegment>();
        }

        /// <summary>
        /// The child order matches the GPX trk sequence: text fields, links, number, type,
        /// extensions, then segments.
        /// </summary>
        public void WriteGpxBody(XmlNodeWrapper node) {
            // An empty string counts as unset and writes no element.
            if (!String.IsNullOrEmpty(Name)) {
                node.AddChild("name", Name);
            }
            if (!String.IsNullOrEmpty(Comment)) {
                node.AddChild("cmt", Comment);
            }
            if (!String.IsNullOrEmpty(Description)) {
                node.AddChild("desc", Description);
            }
            if (!String.IsNullOrEmpty(Source)) {
                node.AddChild("src", Source);
            }
            if (Links != null) {
                foreach (GpxDocument.GpxLink e in this.Links) {
                    e.WriteOptionalStep28(node.AddChild("link"));
                }
            }
            if (Number.HasValue) {
                node.AddChild("number", (float)this.Number.Value);
            }
            if (!String.IsNullOrEmpty(Kind)) {
                node.AddChild("type", Kind);
            }
            if (Extensions != null) {
                // The stored extensions node is appended as it is rather than rebuilt.
                node.AppendWrapperChild(Extensions);
            }
            foreach (GpxDocument.GpxTrackSegment e in Segments) {
                e.WriteSegmentPoints(node.AddChild("trkseg"));
            }
        }
    }

    public partial class GpxTrackSegment {
        public List<GpxDocument.ControlParams> Points;
        public XmlNodeWrapper Extensions;

        public GpxTrackSegment() {
            Points = new List<GpxDocument.ControlParams>();
        }

        public void WriteSegmentPoints(XmlNodeWrapper node) {
            foreach (GpxDocument.ControlParams e in Points) {
                e.WriteTrackPoint(node.AddChild("trkpt"));
            }
            if (Extensions != null) {
                node.AppendWrapperChild(Extensions);
            }
        }

        /// <summary>
        /// Chaining to this() creates the empty Points list before any children are added.
        /// </summary>
        public GpxTrackSegment(XmlNodeWrapper node) : this() {
            foreach (XmlNodeWrapper e in node) {
                if (e.ElementName == "trkpt") {
                    this.Points.Add(new GpxDocument.ControlParams(e));
                }
                else if (e.ElementName == "extensions") {
                    // If several extensions elements appear, only the last one is kept.
                    this.Extensions = e;
                }
                else {
                    // Any other child is logged by name and then dropped, so it is not written out
                    // again.
                    UnityEngine.Debug.Log(e.ElementName);
                }
            }
        }
    }

    public partial class ControlParams {
        public double Longitude() {
            return longitude;
        }
    }
}
