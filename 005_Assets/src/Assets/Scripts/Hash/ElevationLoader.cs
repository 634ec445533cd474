/*
 * Builds query strings for elevation requests. A bounded source adds a bounding box and a grid
 * size after the base parameters. An enumerated source passes its key, datum, format and points to
 * its base unchanged and selects its service path.
 */
using System.Text;

public partial class ElevationLoader : LoadOperation
{
    private partial class BoundedGeoidSource : ElevationLoader.ElevationUrlBuilder
    {
        public override void AppendParameters(StringBuilder builder)
        {
            base.AppendParameters(builder);
            // Invariant formatting keeps '.' as the decimal separator in any culture. The
            // comma-joined list then splits cleanly into north, origin latitude, origin longitude
            // and east, in that order.
            builder.Append("&bounds=").Append(this.north.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(this.originLatitude.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(this.originLongitude.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(this.east.ToString(MapGeometry.InvariantNumberFormat));
            builder.Append("&rows=").Append(this.rows).Append("&cols=").Append(this.columns);
        }
    }

    public enum VerticalDatum
    {
        sealevel,
        ellipsoid
    }

    public enum ResponseFormat
    {
        xml,
        json
    }

    private class EnumeratedGeoidSource : ElevationLoader.ConfiguredItemSource
    {
        public EnumeratedGeoidSource(string apiKey, ElevationLoader.VerticalDatum heightReference, ElevationLoader.ResponseFormat responseFormat, System.Collections.IEnumerable points) : base(apiKey, heightReference, responseFormat, points)
        {
        }

        protected override string ServicePath
        {
            get
            {
                return "SeaLevel";
            }
        }
    }
}
