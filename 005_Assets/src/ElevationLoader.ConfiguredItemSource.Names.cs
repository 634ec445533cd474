// The elevation request's URL parts: the names that ElevationLoader.Sources.cs overrides and calls on its base stand for
// the base's one URL builder (AppendParameters), its optional text and its point encoding; and the start of the values
// in an XML elevation response, which its reader looks for.
using System.Text;

public partial class ElevationLoader
{
    /// <summary>The index just after the first of the markers found in the response, or -1.</summary>
    private static int FindValuesStart(string response, string[] markers)
    {
        // Markers are tried in array order, so an earlier marker wins even if a later one occurs
        // sooner in the response.
        foreach (string marker in markers)
        {
            int i = response.IndexOf(marker, System.StringComparison.Ordinal);
            if (i != -1) return i + marker.Length;
        }
        return -1;
    }

    private partial class ConfiguredItemSource
    {
        /// <summary>
        /// Each of these calls AppendParameters virtually, so a subclass override of it is
        /// included, such as CountedGeoidSource's &amp;samp= pair.
        /// </summary>
        public virtual void AppendQ(StringBuilder builder) { AppendParameters(builder); }
        public virtual void AppendZ(StringBuilder builder) { AppendParameters(builder); }
        public virtual void AppendDayGreyMobile(StringBuilder builder) { AppendParameters(builder); }
        public virtual void AppendCoordinateList(StringBuilder builder) { AppendParameters(builder); }
        public virtual void AppendTiandituTiles(StringBuilder builder) { AppendParameters(builder); }
        public virtual void AppendCoordinates(StringBuilder builder) { AppendParameters(builder); }
        public virtual void AppendInstructionsOff(StringBuilder builder) { AppendParameters(builder); }
        public virtual void AppendDeparture(StringBuilder builder) { AppendParameters(builder); }
        public virtual void AppendEncodedDeltas(StringBuilder builder) { AppendParameters(builder); }
        public virtual void AppendVdop(StringBuilder builder) { AppendParameters(builder); }
        public virtual void AppendElevationData(StringBuilder builder) { AppendParameters(builder); }
        public virtual void AppendLatLonSuffix(StringBuilder builder) { AppendParameters(builder); }
        /// <summary>
        /// Both return the same EncodePolyline result.
        /// </summary>
        public string EncodeSeparatedDeltas() { return EncodePolyline(); }
        public string EncodeFilterDeltas() { return EncodePolyline(); }
        /// <summary>
        /// These four return GetOptionalText unless they are overridden themselves.
        /// CountedGeoidSource overrides all four, so its GetOptionalText override does not reach
        /// them.
        /// </summary>
        protected virtual string ProductPageLabel() { return GetOptionalText(); }
        protected virtual string RectParameter() { return GetOptionalText(); }
        protected virtual string TrackSegmentKey() { return GetOptionalText(); }
        protected virtual string DirectionsPath() { return GetOptionalText(); }
    }
}
