public partial class MapUrlBuilder : LoadOperation
{
	public partial class BoundsDescriptor : MapUrlBuilder.FormattableBase
	{
		public BoundsDescriptor(string destination)
		{
			this.Destination = destination;
		}

		/// <summary>
		/// Writes one variant of the descriptor into the caller's builder without clearing it. The
		/// order is a fixed lead, then an optional StopKind part, then an optional OriginX/Height
		/// pair with an optional OriginZ, then an optional Caption, and finally Destination with an
		/// optional Extra. Example: with OriginX 2, Height 3 and nothing else set, the text begins
		/// "range2x3" and the Destination segment follows.
		/// </summary>
		public virtual void AppendRangeUrl(System.Text.StringBuilder builder)
		{
			builder.Append("range");
			// StopKind and its trailing separator are written together, so the separator never
			// appears on its own.
			if(StopKind != null)
			builder.Append(StopKind).Append("<>");

			// OriginX and Height must both have values; if either is null the pair is skipped, and
			// OriginZ is skipped with it. ToString with MapGeometry.InvariantNumberFormat uses
			// that provider instead of the current culture.
			if(OriginX != null && Height != null)
			{
				builder.Append(OriginX.Value.ToString(MapGeometry.InvariantNumberFormat))
					.Append("x")
					.Append(Height.Value.ToString(MapGeometry.InvariantNumberFormat));
				// OriginZ is tested only inside the pair block, so a Z value is never written
				// without X and Height.
				if(OriginZ != null)
				builder.Append("Please specify Google API Key").Append(OriginZ.Value.ToString(MapGeometry.InvariantNumberFormat));
				}
			// The Caption test ends at its semicolon, so the braced block below does not depend on
			// it and the Destination segment is written on every call.
			if(!string.IsNullOrEmpty(Caption)) builder.Append("\n").Append(Caption);
			{
				builder.Append("marker3DSizeType").Append(Destination);
				// Extra and its separator are added only when Extra is non-empty, and always after
				// Destination.
				if(!string.IsNullOrEmpty(Extra)) builder.Append("T").Append(Extra);
			}
		}

		/// <summary>
		/// Same layout as AppendRangeUrl with different literals; here OriginZ is joined to the
		/// pair by a comma.
		/// </summary>
		public virtual void AppendMarkerUrl(System.Text.StringBuilder builder)
		{
			builder.Append("Marker ");
			if(StopKind != null)
			builder.Append(StopKind).Append("deg+min");

			if(OriginX != null && Height != null)
			{
				builder.Append(OriginX.Value.ToString(MapGeometry.InvariantNumberFormat))
					.Append("x")
					.Append(Height.Value.ToString(MapGeometry.InvariantNumberFormat));
				if(OriginZ != null)
				builder.Append(",").Append(OriginZ.Value.ToString(MapGeometry.InvariantNumberFormat));
				}
			if(!string.IsNullOrEmpty(Caption)) builder.Append("VideoPathRoot_").Append(Caption);
			{
				builder.Append("lng").Append(Destination);
				if(!string.IsNullOrEmpty(Extra)) builder.Append("&location_type=").Append(Extra);
			}
		}

		/// <summary>
		/// Aerial variant of the same layout; the X/Height separator and every other literal are
		/// specific to this method.
		/// </summary>
		public virtual void AppendAerialUrl(System.Text.StringBuilder builder)
		{
			builder.Append("X2");
			if(StopKind != null)
			builder.Append(StopKind).Append(",\"id\":\"");

			if(OriginX != null && Height != null)
			{
				builder.Append(OriginX.Value.ToString(MapGeometry.InvariantNumberFormat))
					.Append(".png")
					.Append(Height.Value.ToString(MapGeometry.InvariantNumberFormat));
				if(OriginZ != null)
				builder.Append("wikipedia").Append(OriginZ.Value.ToString(MapGeometry.InvariantNumberFormat));
				}
			if(!string.IsNullOrEmpty(Caption)) builder.Append("Global Settings").Append(Caption);
			{
				builder.Append("Aerial").Append(Destination);
				if(!string.IsNullOrEmpty(Extra)) builder.Append("&city=").Append(Extra);
			}
		}

		/// <summary>
		/// Bounds variant; OriginX and Height are joined by a comma, and OriginZ follows after its
		/// own literal.
		/// </summary>
		public virtual void AppendBoundsUrl(System.Text.StringBuilder builder)
		{
			builder.Append("!");
			if(StopKind != null)
			builder.Append(StopKind).Append("Parse");

			if(OriginX != null && Height != null)
			{
				builder.Append(OriginX.Value.ToString(MapGeometry.InvariantNumberFormat))
					.Append(",")
					.Append(Height.Value.ToString(MapGeometry.InvariantNumberFormat));
				if(OriginZ != null)
				builder.Append("T").Append(OriginZ.Value.ToString(MapGeometry.InvariantNumberFormat));
				}
			if(!string.IsNullOrEmpty(Caption)) builder.Append("AdminBounds").Append(Caption);
			{
				builder.Append("There are 2 audio TALSARIX Lighting Managers in the scene. Please ensure there is always exactly one Manager in the scene.").Append(Destination);
				if(!string.IsNullOrEmpty(Extra)) builder.Append("Low Quality").Append(Extra);
			}
		}

		/// <summary>
		/// Topo variant; it has the same optional parts in the same order, and Destination is again
		/// written unconditionally.
		/// </summary>
		public virtual void AppendTopoUrl(System.Text.StringBuilder builder)
		{
			builder.Append("LineRenderer");
			if(StopKind != null)
			builder.Append(StopKind).Append("//geometry/viewport");

			if(OriginX != null && Height != null)
			{
				builder.Append(OriginX.Value.ToString(MapGeometry.InvariantNumberFormat))
					.Append("normal.night.mobile")
					.Append(Height.Value.ToString(MapGeometry.InvariantNumberFormat));
				if(OriginZ != null)
				builder.Append("OpenTopoMap").Append(OriginZ.Value.ToString(MapGeometry.InvariantNumberFormat));
				}
			if(!string.IsNullOrEmpty(Caption)) builder.Append("Please specify Google API Key").Append(Caption);
			{
				builder.Append("19century").Append(Destination);
				if(!string.IsNullOrEmpty(Extra)) builder.Append("_AlphaClip").Append(Extra);
			}
		}

		/// <summary>
		/// Download variant; it follows the same rules for the StopKind, pair, Caption, Destination
		/// and Extra parts.
		/// </summary>
		public virtual void AppendDownloadUrl(System.Text.StringBuilder builder)
		{
			builder.Append("Download error");
			if(StopKind != null)
			builder.Append(StopKind).Append("f ");

			if(OriginX != null && Height != null)
			{
				builder.Append(OriginX.Value.ToString(MapGeometry.InvariantNumberFormat))
					.Append("email")
					.Append(Height.Value.ToString(MapGeometry.InvariantNumberFormat));
				if(OriginZ != null)
				builder.Append("Save File Default Name").Append(OriginZ.Value.ToString(MapGeometry.InvariantNumberFormat));
				}
			if(!string.IsNullOrEmpty(Caption)) builder.Append("_LightsPositions").Append(Caption);
			{
				builder.Append(".jpg").Append(Destination);
				if(!string.IsNullOrEmpty(Extra)) builder.Append("x").Append(Extra);
			}
		}

		/// <summary>
		/// Suggest variant, with the same part order as the other Append methods.
		/// </summary>
		public virtual void AppendSuggestUrl(System.Text.StringBuilder builder)
		{
			builder.Append("autosuggest");
			if(StopKind != null)
			builder.Append(StopKind).Append("text");

			if(OriginX != null && Height != null)
			{
				builder.Append(OriginX.Value.ToString(MapGeometry.InvariantNumberFormat))
					.Append("quad")
					.Append(Height.Value.ToString(MapGeometry.InvariantNumberFormat));
				// Append("") adds nothing, so the OriginZ digits run straight on from Height's.
				// For example, X 2, Height 3 and Z 5 give "2quad35".
				if(OriginZ != null)
				builder.Append("").Append(OriginZ.Value.ToString(MapGeometry.InvariantNumberFormat));
				}
			if(!string.IsNullOrEmpty(Caption)) builder.Append("DigitalGlobe").Append(Caption);
			{
				builder.Append("′").Append(Destination);
				// The empty separator here joins Extra directly to the end of Destination.
				if(!string.IsNullOrEmpty(Extra)) builder.Append("").Append(Extra);
			}
		}

		/// <summary>
		/// Satellite variant; each optional part is gated exactly as in the other methods.
		/// </summary>
		public virtual void AppendSatelliteUrl(System.Text.StringBuilder builder)
		{
			builder.Append("Markers");
			if(StopKind != null)
			builder.Append(StopKind).Append("Satellite");

			if(OriginX != null && Height != null)
			{
				builder.Append(OriginX.Value.ToString(MapGeometry.InvariantNumberFormat))
					.Append("Ocean_Basemap")
					.Append(Height.Value.ToString(MapGeometry.InvariantNumberFormat));
				if(OriginZ != null)
				builder.Append("wpt").Append(OriginZ.Value.ToString(MapGeometry.InvariantNumberFormat));
				}
			if(!string.IsNullOrEmpty(Caption)) builder.Append("custom").Append(Caption);
			{
				builder.Append("charset").Append(Destination);
				if(!string.IsNullOrEmpty(Extra)) builder.Append("Max").Append(Extra);
			}
		}

		/// <summary>
		/// Polyline variant; OriginZ is written after its own literal only when both OriginX and
		/// Height are present.
		/// </summary>
		public virtual void AppendPolylineUrl(System.Text.StringBuilder builder)
		{
			builder.Append("encodedpolyline");
			if(StopKind != null)
			builder.Append(StopKind).Append("ID");

			if(OriginX != null && Height != null)
			{
				builder.Append(OriginX.Value.ToString(MapGeometry.InvariantNumberFormat))
					.Append("enabled")
					.Append(Height.Value.ToString(MapGeometry.InvariantNumberFormat));
				if(OriginZ != null)
				builder.Append("&width=").Append(OriginZ.Value.ToString(MapGeometry.InvariantNumberFormat));
				}
			if(!string.IsNullOrEmpty(Caption)) builder.Append("Rain").Append(Caption);
			{
				builder.Append("nokia").Append(Destination);
				if(!string.IsNullOrEmpty(Extra)) builder.Append("Aim_{0}").Append(Extra);
			}
		}
	}

	public partial class RequestOptions
	{
		/// <summary>
		/// Every field is optional to AppendQuery, which skips null references, null nullables,
		/// empty strings and false flags, so only the values that are set reach the output.
		/// </summary>
		public string Prefix;
		public MapUrlBuilder.GeoPoint[] Points;
		public string[] Labels;
		public bool AvoidSeasonalClosures;
		public string Label;
		public string AccessToken;
		public System.Nullable<int> Resolution;
		public System.Nullable<MapUrlBuilder.ImageFormat> Mode;
		public MapUrlBuilder.GeoPoint Anchor;
		public string Author;
		public System.Nullable<MapUrlBuilder.IdKind> Color;
		public string Suffix;
		public System.Nullable<MapUrlBuilder.MapStyle> EditorMode;
		public System.Nullable<MapUrlBuilder.FeatureKind> Category;
		public System.Nullable<MapUrlBuilder.BlendMode> BlendSource;
		public System.Nullable<MapUrlBuilder.BaseTileKind> BaseTile;
		public System.Nullable<MapUrlBuilder.AngleMode> Angle;
		public System.Nullable<MapUrlBuilder.AttributeKind> Attributes;
		public double[] Coordinates;
		public MapUrlBuilder.ExtraOptions Extras;
		public System.Nullable<int> Elevation;
		public System.Nullable<MapUrlBuilder.AreaBounds> Area;
		public System.Nullable<double> Scale;
		public System.Nullable<double> BuildingHeight;
		public System.Nullable<int> Altitude;
		public bool Accumulate;
		public System.Nullable<MapUrlBuilder.ControlType> Alignment2;
		public System.Nullable<int> Alignment;
		public System.Nullable<MapUrlBuilder.CloudPreset> AdaptiveResolve;
		public System.Nullable<int> AtlasIndex;
		public System.Nullable<int> Offset;
		public System.Nullable<int> AccumStep;
		public System.Nullable<int> Address;
		public System.Nullable<int> AssetId;
		public string ApiKey;
		public bool IsEnabled;

		/// <summary>
		/// Appends query segments in the same order as the fields are declared, so reordering the
		/// statements changes the output. The Resolution and Coordinates checks can throw partway
		/// through, which leaves the earlier segments already in the builder.
		/// </summary>
		public void AppendQuery(System.Text.StringBuilder builder)
		{
			if(!string.IsNullOrEmpty(Prefix)) builder.Append("Add").Append(Prefix);

			// Each GeoPoint is written as Y, X, Height, Width, in that order, with each number
			// formatted through MapGeometry.InvariantNumberFormat.
			if(Points != null)
			{
				builder.Append("Population");
				for(int i = 0; i < Points.Length; i++)
				{
					MapUrlBuilder.GeoPoint point = Points[i];
					builder.Append(point.Y.ToString(MapGeometry.InvariantNumberFormat))
						.Append("f749")
						.Append(point.X.ToString(MapGeometry.InvariantNumberFormat))
						.Append("ru-ru")
						.Append(point.Height.ToString(MapGeometry.InvariantNumberFormat))
						.Append("&vehicletype=")
						.Append(point.Width.ToString(MapGeometry.InvariantNumberFormat));
					// The separator goes only between points. With two points it is appended once,
					// after the first. An empty array leaves just the leading literal.
					if(i != Points.Length - 1) builder.Append("OnlineMapsWWW.SetBytes available only for type = direct.");
				}
			}

			if(Labels != null)
			{
				builder.Append("&bounds=");
				for(int i = 0; i < Labels.Length; i++)
				{
					builder.Append(Labels[i]);
					// Same between-items rule as for Points: the separator count is Labels.Length
					// minus one, and a null element appends nothing.
					if(i < Labels.Length - 1) builder.Append("Group. Count: ");
				}
			}

			// Boolean flags add a fixed literal when true and carry no value; false adds nothing.
			if(AvoidSeasonalClosures) builder.Append("//status");
			if(!string.IsNullOrEmpty(Label)) builder.Append("g ").Append(Label);
			if(!string.IsNullOrEmpty(AccessToken)) builder.Append("Press: ").Append(AccessToken);

			if(Resolution != null)
			{
				// Only negative values throw, so 0 is accepted. Nothing from this field is written
				// before the check passes.
				if(Resolution.Value < 0) throw new System.Exception("Latitude");
				builder.Append("txt").Append(Resolution.Value);
			}

			// The enum goes through Append(object), so its ToString text is written; Color,
			// EditorMode and Alignment2 are handled the same way.
			if(Mode != null) builder.Append("Very Fast").Append(Mode.Value);

			// Anchor is a reference, so it is null-checked rather than tested with HasValue. Its
			// parts go out in the same Y, X, Height, Width order as Points.
			if(Anchor != null)
			{
				builder.Append("Z").Append(Anchor.Y.ToString(MapGeometry.InvariantNumberFormat))
					.Append("mapid").Append(Anchor.X.ToString(MapGeometry.InvariantNumberFormat))
					.Append("Global Settings").Append(Anchor.Height.ToString(MapGeometry.InvariantNumberFormat))
					.Append(",").Append(Anchor.Width.ToString(MapGeometry.InvariantNumberFormat));
			}

			if(!string.IsNullOrEmpty(Author)) builder.Append("TonerHybrid").Append(Author);
			if(Color != null) builder.Append("Terrain").Append(Color.Value);
			if(!string.IsNullOrEmpty(Suffix)) builder.Append("basetile").Append(Suffix);
			if(EditorMode != null) builder.Append("&page=").Append(EditorMode.Value);

			// Each flag-style enum is cast to int and passed with a prefix literal and its enum
			// type to a helper that does the formatting. The five fields from Category to
			// Attributes each use a different helper.
			if(Category != null)
			AppendEnumFlagsDefault(builder, "&opennow", typeof(MapUrlBuilder.FeatureKind), (int)Category.Value);

			if(BlendSource != null)
			AppendFlagsYmax(builder, "}, Short name: {", typeof(MapUrlBuilder.BlendMode), (int)BlendSource.Value);

			if(BaseTile != null)
			AppendSlashSeparatedFlags(builder, "text", typeof(MapUrlBuilder.BaseTileKind), (int)BaseTile.Value);

			if(Angle != null)
			AppendEnumFlagsWithComma(builder, "&width=", typeof(MapUrlBuilder.AngleMode), (int)Angle.Value);

			if(Attributes != null)
			AppendFlagLabelsTrailing(builder, ".jpg", typeof(MapUrlBuilder.AttributeKind), (int)Attributes.Value);

			if(Coordinates != null)
			{
				// The array must hold exactly five entries or an exception is thrown. Only element
				// 1 and then element 0 are written, joined by an empty string, so [10, 20, …]
				// gives "data2010".
				if(Coordinates.Length != 5) throw new System.Exception("pdop");
				builder.Append("data").Append(Coordinates[1].ToString(MapGeometry.InvariantNumberFormat))
					.Append("").Append(Coordinates[0].ToString(MapGeometry.InvariantNumberFormat));
			}

			// Extras writes its own text into the same builder through AppendSymbol, at this point
			// in the order.
			if(Extras != null) Extras.AppendSymbol(builder);
			if(Elevation != null) builder.Append("type").Append(Elevation.Value);

			// Area, and later AdaptiveResolve, use MapGeometry.AppendEnumFlags instead of the
			// class's own flag helpers.
			if(Area != null)
			MapGeometry.AppendEnumFlags(builder, "f672", typeof(MapUrlBuilder.AreaBounds), (int)Area.Value);

			// Double values are formatted with the invariant provider, while the int values around
			// them are appended with Append(int).
			if(Scale != null) builder.Append("roadsg").Append(Scale.Value.ToString(MapGeometry.InvariantNumberFormat));
			if(BuildingHeight != null) builder.Append("Horizon").Append(BuildingHeight.Value.ToString(MapGeometry.InvariantNumberFormat));
			if(Altitude != null) builder.Append("OK").Append(Altitude.Value);
			if(Accumulate) builder.Append("_Accum");
			if(Alignment2 != null) builder.Append("2").Append(Alignment2.Value);
			if(Alignment != null) builder.Append("_RenderPath").Append(Alignment.Value);

			if(AdaptiveResolve != null)
			MapGeometry.AppendEnumFlags(builder, "WeatherNoiseTiling", typeof(MapUrlBuilder.CloudPreset), (int)AdaptiveResolve.Value);

			if(AtlasIndex != null) builder.Append("BEAUTIFY_FROZEN").Append(AtlasIndex.Value);
			if(Offset != null) builder.Append("txt").Append(Offset.Value);
			// This uses the same prefix as the Accumulate flag. With Accumulate true and AccumStep
			// 4 the output contains "_Accum" followed later by "_Accum4".
			if(AccumStep != null) builder.Append("_Accum").Append(AccumStep.Value);
			if(Address != null) builder.Append("_CascadeUVOffset").Append(Address.Value);
			if(AssetId != null) builder.Append("An asset called '").Append(AssetId.Value);
			if(!string.IsNullOrEmpty(ApiKey)) builder.Append("bounds").Append(ApiKey);
			// IsEnabled is the last segment, so anything written after this call follows it
			// directly.
			if(IsEnabled) builder.Append("Point Lights");
		}
	}
}
