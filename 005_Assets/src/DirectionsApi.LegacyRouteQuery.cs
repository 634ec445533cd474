/*
 * Builds the query-string tail of a route request. It calls the base class's auth parameters
 * first, then appends the route points and profile, then each optional setting that has a value.
 */
using System.Text;

public partial class DirectionsApi : LoadOperation
{
	public partial class LegacyRouteQuery : DirectionsApi.ApiKeyQueryBase
	{
		/// <summary>
		/// Every parameter here starts with "&amp;" and is appended after whatever the base method
		/// wrote.
		/// </summary>
		public override void AppendAuthParams(StringBuilder builder)
		{
			base.AppendAuthParams(builder);
			builder.Append("&coordinates=");
			// Points are joined with "|", each written as x then y separated by a comma, so two
			// points give "x1,y1|x2,y2".
			for (int i = 0; i < this.Points.Length; i++)
			{
				if (i > 0)
				{
					builder.Append("|");
				}
				OnlineMapsVector2d point = this.Points[i];
				builder.Append(point.x.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(point.y.ToString(MapGeometry.InvariantNumberFormat));
			}
			builder.Append("&profile=").Append(EnumHelper.EnumToName(this.Mode));
			// Options that are null are left out entirely; nullable ones append their Value.
			if (this.Preference != null)
			{
				builder.Append("&preference=").Append(this.Preference);
			}
			if (this.Units != null)
			{
				builder.Append("&units=").Append(this.Units);
			}
			// ApiKey2 is skipped when null or empty, not just null.
			if (!string.IsNullOrEmpty(this.ApiKey2))
			{
				builder.Append("&language=").Append(this.ApiKey2);
			}
			if (this.ExtraInfo != null)
			{
				builder.Append("&geometry=").Append(this.ExtraInfo.Value);
			}
			if (this.Area != null)
			{
				builder.Append("&geometry_format=").Append(this.Area.Value);
			}
			if (this.GeometrySimplify != null)
			{
				builder.Append("&geometry_simplify=").Append(this.GeometrySimplify.Value);
			}
			if (this.ControlEnabled != null)
			{
				builder.Append("&instructions=").Append(this.ControlEnabled.Value);
			}
			if (this.Format != null)
			{
				builder.Append("&instructions_format=").Append(this.Format.Value);
			}
			if (this.Dimmed != null)
			{
				builder.Append("&elevation=").Append(this.Dimmed.Value);
			}
			// An empty array still writes "&extra_info=" with nothing after it.
			if (this.AvoidFeatures != null)
			{
				builder.Append("&extra_info=");
				for (int j = 0; j < this.AvoidFeatures.Length; j++)
				{
					if (j > 0)
					{
						builder.Append("|");
					}
					builder.Append(this.AvoidFeatures[j]);
				}
			}
			// Like ApiKey2, Suffix is dropped when empty as well as when null.
			if (!string.IsNullOrEmpty(this.Suffix))
			{
				builder.Append("&options=").Append(this.Suffix);
			}
		}
	}
}
