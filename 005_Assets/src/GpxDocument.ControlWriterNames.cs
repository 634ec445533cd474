// The GPX elements' writers under the many names that the GpxDocument fragments call them.
public partial class GpxDocument
{
    public partial class Attribution
    {
        /// <summary>
        /// The only name here; it forwards to AppendAttribution01, so a change there reaches every
        /// caller of this one.
        /// </summary>
        public void WriteZTestMode(XmlNodeWrapper node) { AppendAttribution01(node); }
    }

    public partial class BoundedValues
    {
        /// <summary>
        /// Forwards to WriteBoundsParams; there is no separate marker output.
        /// </summary>
        public void WriteMarkerParams(XmlNodeWrapper node) { WriteBoundsParams(node); }
    }

    public partial class ControlParams
    {
        /// <summary>
        /// Every writer name in this class writes exactly what WriteXml writes, whether the caller
        /// means a track point, a waypoint or a parameter set. Changing WriteXml changes all ten.
        /// </summary>
        public void AppendDataParameters(XmlNodeWrapper node) { WriteXml(node); }
        public void AppendQueryParameters(XmlNodeWrapper node) { WriteXml(node); }
        public void AppendTileParameters(XmlNodeWrapper node) { WriteXml(node); }
        public void Write(XmlNodeWrapper node) { WriteXml(node); }
        public void WriteExtraParameters(XmlNodeWrapper node) { WriteXml(node); }
        public void WriteParameters(XmlNodeWrapper node) { WriteXml(node); }
        public void WriteStyleParameters(XmlNodeWrapper node) { WriteXml(node); }
        public void WriteTrackPoint(XmlNodeWrapper node) { WriteXml(node); }
        public void WriteTransportParameters(XmlNodeWrapper node) { WriteXml(node); }
        public void WriteWaypoint(XmlNodeWrapper node) { WriteXml(node); }
    }

    public partial class ElevationParams
    {
        /// <summary>
        /// The three route names write the same metadata; the suffixes do not select flags, place
        /// or style.
        /// </summary>
        public void WriteRouteWithFlags(XmlNodeWrapper node) { WriteRouteMetadata(node); }
        public void WriteRouteWithPlace(XmlNodeWrapper node) { WriteRouteMetadata(node); }
        public void WriteRouteWithStyle(XmlNodeWrapper node) { WriteRouteMetadata(node); }
    }

    public partial class ExtraParams
    {
        /// <summary>
        /// All seven names produce WriteSettings output unchanged; none of them applies the mode
        /// its name suggests.
        /// </summary>
        public void WriteDark(XmlNodeWrapper node) { WriteSettings(node); }
        public void WriteFull(XmlNodeWrapper node) { WriteSettings(node); }
        public void WriteOutdoors(XmlNodeWrapper node) { WriteSettings(node); }
        public void WriteProjected(XmlNodeWrapper node) { WriteSettings(node); }
        public void WriteResolved(XmlNodeWrapper node) { WriteSettings(node); }
        public void WriteSnapped(XmlNodeWrapper node) { WriteSettings(node); }
        public void WriteZoomed(XmlNodeWrapper node) { WriteSettings(node); }
    }

    public partial class GpxTrack
    {
        /// <summary>
        /// These five names write the whole track body, not a part of it.
        /// </summary>
        public void WriteAvoidFeatures(XmlNodeWrapper node) { WriteGpxBody(node); }
        public void WriteColorParams(XmlNodeWrapper node) { WriteGpxBody(node); }
        public void WriteDayStyle(XmlNodeWrapper node) { WriteGpxBody(node); }
        public void WriteHierarchyMarkers(XmlNodeWrapper node) { WriteGpxBody(node); }
        public void WriteSummary(XmlNodeWrapper node) { WriteGpxBody(node); }
    }

    public partial class GpxTrackSegment
    {
        /// <summary>
        /// All five names write every point of the segment through WriteSegmentPoints.
        /// </summary>
        public void WriteLightPoints(XmlNodeWrapper node) { WriteSegmentPoints(node); }
        public void WriteOverlayPoints(XmlNodeWrapper node) { WriteSegmentPoints(node); }
        public void WriteRenderedPoints(XmlNodeWrapper node) { WriteSegmentPoints(node); }
        public void WriteVelocityPoints(XmlNodeWrapper node) { WriteSegmentPoints(node); }
        public void WriteZoomPoints(XmlNodeWrapper node) { WriteSegmentPoints(node); }
    }
}
