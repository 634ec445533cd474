/*
 * Builds query-string parameters for place-search requests. ForwardGeocodeQuery keeps a coordinate
 * pair and radius, and appends each option that is set as a URL parameter. TextSearchOptions holds
 * the fields for a text search and names its request type.
 */
using System;
using System.Text;
using UnityEngine;

public partial class GeocodeResource : RequestBase {
	public partial class ForwardGeocodeQuery : IPlacesQuery {
		public Vector2 Position {
			// Both coordinates must be set, since converting a null double? to float throws.
			get { return new Vector2((float) CoordinateX, (float) CoordinateY); }
			set {
				CoordinateX = value.x;
				CoordinateY = value.y;
			}
		}

		/// <summary>
		/// Longitude goes to CoordinateX, latitude to CoordinateY, and the radius is stored in
		/// Index.
		/// </summary>
		public ForwardGeocodeQuery(double longitude, double latitude, int radius) {
			this.CoordinateX = longitude;
			this.CoordinateY = latitude;
			this.Index = radius;
		}

		public ForwardGeocodeQuery(Vector2 position, int radius) {
			this.Position = position;
			this.Index = radius;
		}

		public override void AppendTo(StringBuilder url) {
			// Latitude is written first, for example CoordinateY 48.5 and CoordinateX 2.25 give
			// "&location=48.5,2.25", and the invariant format keeps '.' as the decimal separator.
			if (CoordinateY != null && CoordinateX != null) url.Append("&location=").Append(CoordinateY.Value.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(CoordinateX.Value.ToString(MapGeometry.InvariantNumberFormat));
			if (Index != null) url.Append("&radius=").Append(Index.Value);
			// Keyword, name and page token are escaped, while types is appended unchanged.
			if (!string.IsNullOrEmpty(DataFilter)) url.Append("&keyword=").Append(WebResourceLoader.EscapeUrlPath(DataFilter));
			if (!string.IsNullOrEmpty(Name)) url.Append("&name=").Append(WebResourceLoader.EscapeUrlPath(Name));
			if (!string.IsNullOrEmpty(Description)) url.Append("&types=").Append(Description);
			if (Level != null) url.Append("&minprice=").Append(Level.Value);
			if (MaxPrice != null) url.Append("&maxprice=").Append(MaxPrice.Value);
			// This option is a bare flag, added only when true.
			if (Enabled != null && Enabled.Value) url.Append("&opennow");
			if (Floor != null) url.Append("&rankby=").Append(Floor.Value);
			if (!string.IsNullOrEmpty(PageToken)) url.Append("&pagetoken=").Append(WebResourceLoader.EscapeUrlPath(PageToken));
			if (Flag != null && Flag.Value) url.Append("&zagatselected");
		}
	}

	public partial class TextSearchOptions : IPlacesQuery {
		public override string ParameterName {
			get {
				return "textsearch";
			}
		}

		public string PrimaryText;
		public double? CoordinateX, CoordinateY;
		public int? Radius;
		public string Channel, Suffix;
		public int? EllipsoidId, Code;
		public bool? Enabled;
		public string PageToken;
		public bool? IsHidden;

		public TextSearchOptions(string query) {
			this.PrimaryText = query;
		}
	}
}
