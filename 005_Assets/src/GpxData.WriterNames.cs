// The GPX elements' writers under the many names that the GpxData fragments call them.
public partial class GpxData
{
    public partial class GpxLink
    {
        /// <summary>
        /// Every name here forwards to WriteHrefLink, so they all write identical output.
        /// </summary>
        public void AddOptionalParameters(XmlNodeWrapper node) { WriteHrefLink(node); }
        public void WriteBeijingLink(XmlNodeWrapper node) { WriteHrefLink(node); }
        public void WriteChicagoLink(XmlNodeWrapper node) { WriteHrefLink(node); }
        public void WriteCommaLink(XmlNodeWrapper node) { WriteHrefLink(node); }
        public void WriteContentTypeLink(XmlNodeWrapper node) { WriteHrefLink(node); }
        public void WriteDayCustomLink(XmlNodeWrapper node) { WriteHrefLink(node); }
        public void WriteElevationLink(XmlNodeWrapper node) { WriteHrefLink(node); }
        public void WriteJpgLink(XmlNodeWrapper node) { WriteHrefLink(node); }
        public void WriteKeywordsLink(XmlNodeWrapper node) { WriteHrefLink(node); }
        public void WriteNodeLink(XmlNodeWrapper node) { WriteHrefLink(node); }
        public void WriteOverpassLink(XmlNodeWrapper node) { WriteHrefLink(node); }
        public void WriteProductLink(XmlNodeWrapper node) { WriteHrefLink(node); }
        public void WriteSLink(XmlNodeWrapper node) { WriteHrefLink(node); }
        public void WriteSignatureLink(XmlNodeWrapper node) { WriteHrefLink(node); }
        public void WriteStencilLink(XmlNodeWrapper node) { WriteHrefLink(node); }
    }

    public partial class Waypoint
    {
        /// <summary>
        /// Every name here forwards to WriteWaypointElement, so they all produce the same element.
        /// </summary>
        public void WriteCoordinateParameters(XmlNodeWrapper node) { WriteWaypointElement(node); }
        public void WriteMarkerElement(XmlNodeWrapper node) { WriteWaypointElement(node); }
        public void WriteQueryParameters(XmlNodeWrapper node) { WriteWaypointElement(node); }
        public void WriteSearchElement(XmlNodeWrapper node) { WriteWaypointElement(node); }
        public void WriteTileElement(XmlNodeWrapper node) { WriteWaypointElement(node); }
        public void WriteTileParameters(XmlNodeWrapper node) { WriteWaypointElement(node); }
        public void WriteUrlQuery(XmlNodeWrapper node) { WriteWaypointElement(node); }
    }

    public partial class GpxTrackSegment
    {
        /// <summary>Writes the segment's points (trkpt) and extensions.</summary>
        public void ApplyText(XmlNodeWrapper node)
        {
            // Points are written in list order before the extensions, so extensions always come
            // last. Points must not be null.
            foreach (Waypoint point in Points) point.WriteWaypointElement(node.AddChild("trkpt"));
            if (Extensions != null) node.AppendWrapperChild(Extensions);
        }
    }
}
