/*
 * Serializes a route request's options into URL query parameters by appending to a StringBuilder
 * the caller supplies. AppendQueryString checks each option in a fixed order and writes a
 * name=value pair only when that option is set: a non-null reference, a non-empty string, a
 * nullable with HasValue, or a true boolean. Fractional numbers are formatted with
 * MapGeometry.InvariantNumberFormat. Several flag and vehicle parameters are handed to
 * AppendNamedFlags, MapGeometry.AppendEnumFlags and Extras.AppendVehicleType. The method keeps no
 * state of its own and only extends the builder it is given.
 */
using System;
using System.Text;

public partial class MapUrlBuilder : LoadOperation
{
	public partial class RequestOptions
	{
		/// <summary>
		/// Every segment written directly here starts with '&amp;', so the builder should already
		/// hold the start of a query. Nothing is returned; the builder is extended in place. A
		/// validation throw partway through leaves every parameter appended before the bad option
		/// in the builder.
		/// </summary>
		public void AppendQueryString(StringBuilder builder)
		{
			if (!string.IsNullOrEmpty(Prefix))
			{
				builder.Append("&requestId=").Append(Prefix);
			}
			if (Points != null)
			{
				// A Points array that is not null but has no elements still writes the bare key
				// with no value.
				builder.Append("&avoidAreas=");
				for (int i = 0; i < Points.Length; i++)
				{
					MapUrlBuilder.GeoPoint point = Points[i];
					// Each point is written as Y,X then Height,Width, joined by ';'. For two
					// points the result is Y1,X1;H1,W1!Y2,X2;H2,W2, with '!' appearing only
					// between points.
					builder.Append(point.Y.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(point.X.ToString(MapGeometry.InvariantNumberFormat))
						.Append(";")
						.Append(point.Height.ToString(MapGeometry.InvariantNumberFormat))
						.Append(",")
						.Append(point.Width.ToString(MapGeometry.InvariantNumberFormat));
					if (i != Points.Length - 1)
					{
						builder.Append("!");
					}
				}
			}
			if (Labels != null)
			{
				builder.Append("&avoidLinks=");
				for (int j = 0; j < Labels.Length; j++)
				{
					// Labels are joined with commas, so {a, b, c} gives avoidLinks=a,b,c, and an
					// empty array writes only the key.
					builder.Append(Labels[j]);
					if (j < Labels.Length - 1)
					{
						builder.Append(",");
					}
				}
			}
			if (AvoidSeasonalClosures)
			{
				builder.Append("&avoidSeasonalClosures=true");
			}
			if (!string.IsNullOrEmpty(Label))
			{
				builder.Append("&departure=").Append(Label);
			}
			if (!string.IsNullOrEmpty(AccessToken))
			{
				builder.Append("&arrival=").Append(AccessToken);
			}
			if (Resolution.HasValue)
			{
				// Zero passes this check; only negative values throw.
				if (Resolution < 0)
				{
					throw new Exception("alternatives must be greater than or equal to 0.");
				}
				builder.Append("&alternatives=").Append(Resolution.Value);
			}
			if (Mode.HasValue)
			{
				builder.Append("&metricSystem=").Append(Mode.Value);
			}
			if (Anchor != null)
			{
				// Anchor uses the same Y,X;Height,Width layout as a single avoidAreas entry.
				builder.Append("&viewBounds=").Append(Anchor.Y.ToString(MapGeometry.InvariantNumberFormat)).Append(",")
					.Append(Anchor.X.ToString(MapGeometry.InvariantNumberFormat))
					.Append(";")
					.Append(Anchor.Height.ToString(MapGeometry.InvariantNumberFormat))
					.Append(",")
					.Append(Anchor.Width.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (!string.IsNullOrEmpty(Author))
			{
				builder.Append("&resolution=").Append(Author);
			}
			if (Color.HasValue)
			{
				builder.Append("&instructionFormat=").Append(Color.Value);
			}
			if (!string.IsNullOrEmpty(Suffix))
			{
				builder.Append("&language=").Append(Suffix);
			}
			if (EditorMode.HasValue)
			{
				builder.Append("&representation=").Append(EditorMode.Value);
			}
			if (Category.HasValue)
			{
				// These flag parameters pass the enum type and the value cast to int, so the
				// helper receives the raw bit pattern of the combined flags.
				AppendNamedFlags(builder, "routeAttributes", typeof(MapUrlBuilder.FeatureKind), (int)Category.Value);
			}
			if (BlendSource.HasValue)
			{
				AppendNamedFlags(builder, "legAttributes", typeof(MapUrlBuilder.BlendMode), (int)BlendSource.Value);
			}
			if (BaseTile.HasValue)
			{
				AppendNamedFlags(builder, "maneuverAttributes", typeof(MapUrlBuilder.BaseTileKind), (int)BaseTile.Value);
			}
			if (Angle.HasValue)
			{
				AppendNamedFlags(builder, "linkAttributes", typeof(MapUrlBuilder.AngleMode), (int)Angle.Value);
			}
			if (Attributes.HasValue)
			{
				AppendNamedFlags(builder, "lineAttributes", typeof(MapUrlBuilder.AttributeKind), (int)Attributes.Value);
			}
			if (Coordinates != null)
			{
				// Exactly two values are required, and they are written in reverse index order:
				// {0.5, 0.25} yields generalizationtolerances=0.25,0.5.
				if (Coordinates.Length != 2)
				{
					throw new Exception("generalizationtolerances must have two values. 0 - longitude tolerance, 1 - latitude tolerance.");
				}
				builder.Append("&generalizationtolerances=").Append(Coordinates[1].ToString(MapGeometry.InvariantNumberFormat)).Append(",")
					.Append(Coordinates[0].ToString(MapGeometry.InvariantNumberFormat));
			}
			if (Extras != null)
			{
				Extras.AppendVehicleType(builder);
			}
			if (Elevation.HasValue)
			{
				builder.Append("&maxNumberOfChanges=").Append(Elevation.Value);
			}
			if (Area.HasValue)
			{
				MapGeometry.AppendEnumFlags(builder, "avoidTransportTypes", typeof(MapUrlBuilder.AreaBounds), (int)Area.Value);
			}
			if (Scale.HasValue)
			{
				builder.Append("&walkTimeMultiplier=").Append(Scale.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (BuildingHeight.HasValue)
			{
				builder.Append("&walkSpeed=").Append(BuildingHeight.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (Altitude.HasValue)
			{
				builder.Append("&walkRadius=").Append(Altitude.Value);
			}
			if (Accumulate)
			{
				builder.Append("&combineChange=true");
			}
			if (Alignment2.HasValue)
			{
				builder.Append("&truckType=").Append(Alignment2.Value);
			}
			if (Alignment.HasValue)
			{
				builder.Append("&trailersCount=").Append(Alignment.Value);
			}
			if (AdaptiveResolve.HasValue)
			{
				MapGeometry.AppendEnumFlags(builder, "shippedHazardousGoods", typeof(MapUrlBuilder.CloudPreset), (int)AdaptiveResolve.Value);
			}
			if (AtlasIndex.HasValue)
			{
				builder.Append("&limitedWeight=").Append(AtlasIndex.Value);
			}
			if (Offset.HasValue)
			{
				builder.Append("&weightPerAxle=").Append(Offset.Value);
			}
			if (AccumStep.HasValue)
			{
				builder.Append("&height=").Append(AccumStep.Value);
			}
			if (Address.HasValue)
			{
				builder.Append("&width=").Append(Address.Value);
			}
			if (AssetId.HasValue)
			{
				builder.Append("&length=").Append(AssetId.Value);
			}
			if (!string.IsNullOrEmpty(ApiKey))
			{
				builder.Append("&tunnelCategory=").Append(ApiKey);
			}
			if (IsEnabled)
			{
				builder.Append("&returnelevation=true");
			}
		}
	}
}
