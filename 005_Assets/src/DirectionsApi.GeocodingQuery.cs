/*
 * Builds a geocoding request's query string: the base auth parameters come first, then each
 * optional filter is added as an "&name=value" pair only when it is set, and the result limit is
 * always added last.
 */
using System.Text;

public partial class DirectionsApi : LoadOperation
{
    public partial class GeocodingQuery : DirectionsApi.ApiKeyQueryBase
    {
        /// <summary>
        /// Sent on every request with no range check, so zero or negative values pass through
        /// unchanged.
        /// </summary>
        public int Limit = 20;

        public GeocodingQuery(string apiKey, string address)
        {
            this.ApiKey = apiKey;
            this.address = address;
        }

        public override void AppendAuthParams(StringBuilder builder)
        {
            // Base parameters come first, which is why every pair below starts with "&".
            base.AppendAuthParams(builder);
            if (!string.IsNullOrEmpty(address))
            {
                // Escaping stops spaces, "&" or "=" in the address from splitting the query.
                builder.Append("&query=").Append(System.Uri.EscapeDataString(address));
            }
            if (location.HasValue)
            {
                // Invariant formatting keeps a decimal point, so x 13.4 and y 52.5 give
                // "&location=13.4,52.5" rather than culture-specific commas that would clash with
                // the separator.
                builder.Append("&location=").Append(location.Value.x.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(location.Value.y.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (!string.IsNullOrEmpty(Language))
            {
                // Appended without escaping, unlike the address.
                builder.Append("&lang=").Append(Language);
            }
            if (Boundary.HasValue)
            {
                builder.Append("&boundary_type=").Append(Boundary.Value);
            }
            if (Options != null)
            {
                builder.Append("&rect=").Append(Options.X.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(Options.Y.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(Options.Width.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(Options.Height.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Circle != null)
            {
                builder.Append("&circle=").Append(Circle.Longitude.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(Circle.Latitude.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(Circle.Rotation.ToString(MapGeometry.InvariantNumberFormat));
            }
            builder.Append("&limit=").Append(Limit);
        }
    }
}
