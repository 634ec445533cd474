/*
 * Collects optional request parameters on two nested classes and writes them into a query string.
 * Each class holds nullable values. Its many Set* methods write a Vector2's x and y into one
 * shared coordinate pair, so whichever setter runs last wins, and the Get* methods read that pair
 * back. The Build* methods append to a StringBuilder the caller owns: a fixed-order run of literal
 * prefixes and values, skipping any parameter that is null, empty or false. They never clear or
 * start the builder, so the caller supplies whatever comes before, and calling two builders on one
 * StringBuilder concatenates both runs.
 */
using System.Text;
using UnityEngine;

public partial class PlacesSearch : LoadOperation
{
	public partial class MinimalQueryOptions : ISearchParams
	{
		/// <summary>
		/// x goes to Longitude and y to Latitude, widened from float to double. SetScale,
		/// SetOffset2, SetSize2, SetCenter, SetAnchor, SetPivot and SetExtent store into the same
		/// two fields in the same way.
		/// </summary>
		public void SetOrigin(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		public virtual string XLabel()
		{
			return "X";
		}

		public void SetScale(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		public void SetOffset2(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		/// <summary>
		/// Appends only; nothing is written for unset parameters. With no parameters set, the
		/// builder is left unchanged.
		/// </summary>
		public virtual void BuildQueryString(StringBuilder url)
		{
			// Both coordinates must be set, or neither is written. Latitude is appended before
			// Longitude, each formatted with MapGeometry.InvariantNumberFormat so the text does
			// not depend on the current culture's number settings.
			if (Latitude.HasValue && Longitude.HasValue)
			{
				url.Append("Hidden/CTAA_Velocity_Oculus_VR").Append(Latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("Remove Prototype <").Append(Longitude.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (Level.HasValue)
			{
				url.Append("vdop").Append(Level.Value);
			}
			if (string.IsNullOrEmpty(Extension) == false)
			{
				url.Append("&opennow").Append(Extension);
			}
			if (string.IsNullOrEmpty(Code) == false)
			{
				// Code is the only value in this method passed through
				// DownloadRequest.EscapeQueryValue. Extension, Language and Padding are appended
				// exactly as given, so any reserved characters they contain reach the URL
				// unchanged.
				url.Append("AppendObject is only allowed for RealWorldTerrainJsonObject.").Append(DownloadRequest.EscapeQueryValue(Code));
			}
			if (string.IsNullOrEmpty(Language) == false)
			{
				url.Append("BEAUTIFY_FROZEN").Append(Language);
			}
			if (Index.HasValue)
			{
				url.Append("Can not find SpriteRenderer.").Append(Index.Value);
			}
			if (MaxPrice.HasValue)
			{
				url.Append("30 FPS").Append(MaxPrice.Value);
			}
			// Enabled and Flag add only a literal with no value: null and false both produce
			// nothing, and only true appends.
			if (Enabled.HasValue && Enabled.Value)
			{
				url.Append(",\"ymax\":");
			}
			if (string.IsNullOrEmpty(Padding) == false)
			{
				url.Append("\\r").Append(Padding);
			}
			if (Flag.HasValue && Flag.Value)
			{
				url.Append("Y");
			}
		}

		public virtual string LanguageParam()
		{
			return "&lang=";
		}

		public virtual string ScreenViewToken()
		{
			return "_ViewFromScreen";
		}

		public void SetSize2(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		/// <summary>
		/// The explicit cast from double? to float throws InvalidOperationException when either
		/// coordinate is null, for example before any setter or constructor has assigned them.
		/// Values outside float precision are rounded.
		/// </summary>
		public Vector2 GetCoords()
		{
			return new Vector2((float)Longitude, (float)Latitude);
		}

		public void SetCenter(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		public void SetAnchor(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		public void SetPivot(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		public void SetExtent(Vector2 value)
		{
			Longitude = value.x;
			Latitude = value.y;
		}

		public virtual string ProviderName()
		{
			return "DigitalGlobe";
		}
	}
	public partial class MapServiceRequest : ISearchParams
	{
		/// <summary>
		/// CoordX takes the first (x, longitude) component and CoordY the second. Each Build*
		/// method writes CoordY before CoordX.
		/// </summary>
		public double? CoordX;

		public double? CoordY;

		public int? Level;

		public string PrimaryText;

		public string Language;

		public string ApiKey;

		public int? Index;

		public int? Height;

		public bool? Flagged;

		public bool? IsVisible;

		public virtual string DistanceLabel()
		{
			return "Distance: ";
		}

		public virtual string ConnectorName()
		{
			return "rwtConnector";
		}

		/// <summary>
		/// x goes to CoordX and y to CoordY. SetRange, SetSpan, SetEdge, SetMargin, SetFrame,
		/// SetBorder, SetCorner, SetHandle, SetGuide, SetRim, SetLead, SetTrail, SetNode, SetLink
		/// and SetPath overwrite the same two fields, so they are interchangeable.
		/// </summary>
		public void SetBounds2(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		public void SetRange(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		public void SetSpan(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		public void SetEdge(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		/// <summary>
		/// Throws InvalidOperationException if CoordX or CoordY is null. GetSpan, GetEdge,
		/// GetMargin, GetFrame, GetBorder, GetCorner and GetHandle return the same pair.
		/// </summary>
		public Vector2 GetRange()
		{
			return new Vector2((float)CoordX, (float)CoordY);
		}

		public virtual string ModeParam()
		{
			return "&mode=";
		}

		public void SetMargin(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		/// <summary>
		/// Each Build* method in this class follows one pattern: coordinates, Level, PrimaryText,
		/// Language, ApiKey, Index, Height, then the two flags. Each method uses its own literals.
		/// Running one after another on the same builder appends both runs.
		/// </summary>
		public virtual void BuildWorldMapQuery(StringBuilder url)
		{
			// Trace for the constructor call (10.5, 20.25, 3): CoordY 20.25 is appended, then a
			// literal, then CoordX 10.5, then a Level literal and 3. No text fields or flags
			// follow, because they stay null.
			if (CoordY.HasValue && CoordX.HasValue)
			{
				url.Append("Y").Append(CoordY.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("_CascadedPCFShadowAcneHide").Append(CoordX.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (Level.HasValue)
			{
				url.Append("World_Street_Map").Append(Level.Value);
			}
			if (string.IsNullOrEmpty(PrimaryText) == false)
			{
				// PrimaryText is escaped here and in BuildWorldMapQuery only. The other builders
				// append it raw, so the same text can produce different bytes depending on which
				// builder runs.
				url.Append("\n").Append(DownloadRequest.EscapeQueryValue(PrimaryText));
			}
			if (string.IsNullOrEmpty(Language) == false)
			{
				url.Append(",\"weight_factor\":").Append(Language);
			}
			if (string.IsNullOrEmpty(ApiKey) == false)
			{
				url.Append("_PrevVP").Append(ApiKey);
			}
			if (Index.HasValue)
			{
				url.Append("Drawing Element").Append(Index.Value);
			}
			if (Height.HasValue)
			{
				url.Append(",\"ymax\":").Append(Height.Value);
			}
			if (Flagged.HasValue && Flagged.Value)
			{
				url.Append("Wind");
			}
			if (IsVisible.HasValue && IsVisible.Value)
			{
				url.Append("Texture is null");
			}
		}

		/// <summary>
		/// Leaves every other field null, so the builders emit only the coordinate and Level
		/// segments until more values are assigned.
		/// </summary>
		public MapServiceRequest(double longitude, double latitude, int level)
		{
			this.CoordX = longitude;
			this.CoordY = latitude;
			this.Level = level;
		}

		/// <summary>
		/// Like BuildWorldMapQuery, except that no value is escaped, including PrimaryText.
		/// </summary>
		public virtual void BuildGeometryQuery(StringBuilder url)
		{
			if (CoordY.HasValue && CoordX.HasValue)
			{
				url.Append("_ZTestDepthEqualForOpaque").Append(CoordY.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("&geometry_format=").Append(CoordX.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (Level.HasValue)
			{
				url.Append("Temperature").Append(Level.Value);
			}
			if (string.IsNullOrEmpty(PrimaryText) == false)
			{
				url.Append("Shadow Distance").Append(PrimaryText);
			}
			if (string.IsNullOrEmpty(Language) == false)
			{
				url.Append("virtualearth").Append(Language);
			}
			if (string.IsNullOrEmpty(ApiKey) == false)
			{
				url.Append("U").Append(ApiKey);
			}
			if (Index.HasValue)
			{
				url.Append("HTTP").Append(Index.Value);
			}
			if (Height.HasValue)
			{
				url.Append("Wrong marker type").Append(Height.Value);
			}
			if (Flagged.HasValue && Flagged.Value)
			{
				url.Append("New marker");
			}
			if (IsVisible.HasValue && IsVisible.Value)
			{
				url.Append("_StencilWriteMaskMV");
			}
		}

		/// <summary>
		/// Same field order as the other builders. The coordinate segment places a single
		/// underscore between the latitude and longitude values.
		/// </summary>
		public virtual void BuildModQuery(StringBuilder url)
		{
			if (CoordY.HasValue && CoordX.HasValue)
			{
				url.Append("HasValue").Append(CoordY.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("_").Append(CoordX.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (Level.HasValue)
			{
				url.Append("There are no mods installed in the mod directory").Append(Level.Value);
			}
			if (string.IsNullOrEmpty(PrimaryText) == false)
			{
				url.Append("_InputTexture").Append(PrimaryText);
			}
			if (string.IsNullOrEmpty(Language) == false)
			{
				// Appending an empty literal adds nothing, so Language follows PrimaryText (or the
				// preceding segment) directly with no separator.
				url.Append("").Append(Language);
			}
			if (string.IsNullOrEmpty(ApiKey) == false)
			{
				url.Append("desc").Append(ApiKey);
			}
			if (Index.HasValue)
			{
				url.Append("Failed to find mod '{0}' in the default mod directory").Append(Index.Value);
			}
			if (Height.HasValue)
			{
				url.Append("&requestId=").Append(Height.Value);
			}
			if (Flagged.HasValue && Flagged.Value)
			{
				url.Append("There are no mods installed, Can't display details for '{0}'");
			}
			if (IsVisible.HasValue && IsVisible.Value)
			{
				url.Append("videorender");
			}
		}

		public void SetFrame(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		public virtual string RepresentationParam()
		{
			return "&representation=";
		}

		public Vector2 GetSpan()
		{
			return new Vector2((float)CoordX, (float)CoordY);
		}

		public virtual string SearchMode()
		{
			return "radarsearch";
		}

		public void SetBorder(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		public Vector2 GetEdge()
		{
			return new Vector2((float)CoordX, (float)CoordY);
		}

		public void SetCorner(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		public void SetHandle(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		public void SetGuide(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		/// <summary>
		/// Index and Height are appended with StringBuilder.Append(int), which uses the current
		/// culture's integer format rather than MapGeometry.InvariantNumberFormat.
		/// </summary>
		public virtual void BuildStatusQuery(StringBuilder url)
		{
			if (CoordY.HasValue && CoordX.HasValue)
			{
				url.Append("//x:StatusDescription").Append(CoordY.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("Z").Append(CoordX.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (Level.HasValue)
			{
				url.Append("!").Append(Level.Value);
			}
			if (string.IsNullOrEmpty(PrimaryText) == false)
			{
				url.Append("\n").Append(PrimaryText);
			}
			if (string.IsNullOrEmpty(Language) == false)
			{
				url.Append("name").Append(Language);
			}
			if (string.IsNullOrEmpty(ApiKey) == false)
			{
				url.Append("TonerLite").Append(ApiKey);
			}
			if (Index.HasValue)
			{
				url.Append("Expected colon at index ").Append(Index.Value);
			}
			if (Height.HasValue)
			{
				url.Append("&offset=").Append(Height.Value);
			}
			// Flags are tested with HasValue and Value, so a null flag is treated the same as
			// false.
			if (Flagged.HasValue && Flagged.Value)
			{
				url.Append(",");
			}
			if (IsVisible.HasValue && IsVisible.Value)
			{
				url.Append("&boundary_type=");
			}
		}

		public void SetRim(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}
		public virtual string WaypointFormat()
		{
			return "wpt";
		}

		public Vector2 GetMargin()
		{
			return new Vector2((float)CoordX, (float)CoordY);
		}

		public Vector2 GetFrame()
		{
			return new Vector2((float)CoordX, (float)CoordY);
		}

		public Vector2 GetBorder()
		{
			return new Vector2((float)CoordX, (float)CoordY);
		}

		public virtual string SpeedMode()
		{
			return "Fast";
		}

		/// <summary>
		/// Values are not escaped. Boolean segments are only literals, and Flagged is written
		/// before IsVisible.
		/// </summary>
		public virtual void BuildTonerQuery(StringBuilder url)
		{
			if (CoordY.HasValue && CoordX.HasValue)
			{
				url.Append("TonerBackground").Append(CoordY.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("720P").Append(CoordX.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (Level.HasValue)
			{
				url.Append("Open File").Append(Level.Value);
			}
			if (string.IsNullOrEmpty(PrimaryText) == false)
			{
				url.Append("&circle=").Append(PrimaryText);
			}
			if (string.IsNullOrEmpty(Language) == false)
			{
				url.Append("_Strength").Append(Language);
			}
			if (string.IsNullOrEmpty(ApiKey) == false)
			{
				url.Append("\"elevations\":[").Append(ApiKey);
			}
			if (Index.HasValue)
			{
				url.Append("Y").Append(Index.Value);
			}
			if (Height.HasValue)
			{
				url.Append("_StencilRefGBuffer").Append(Height.Value);
			}
			if (Flagged.HasValue && Flagged.Value)
			{
				url.Append("Command Line Arguments: ");
			}
			if (IsVisible.HasValue && IsVisible.Value)
			{
				url.Append("lng");
			}
		}

		/// <summary>
		/// Sets the coordinates through the Coordinates member rather than assigning CoordX and
		/// CoordY directly. Level is then assigned, and every other field stays null.
		/// </summary>
		public MapServiceRequest(Vector2 coordinates, int level)
		{
			this.Coordinates = coordinates;
			this.Level = level;
		}
		public virtual string VersionTag()
		{
			return "e036";
		}

		/// <summary>
		/// Here the coordinate pair is joined by a comma: with CoordY 1.5 and CoordX 2, the first
		/// segment ends with "1.5,2". Every later field follows in the shared order.
		/// </summary>
		public virtual void BuildMarkerQuery(StringBuilder url)
		{
			if (CoordY.HasValue && CoordX.HasValue)
			{
				url.Append("Save markers").Append(CoordY.Value.ToString(MapGeometry.InvariantNumberFormat)).Append(",").Append(CoordX.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (Level.HasValue)
			{
				url.Append(".dat").Append(Level.Value);
			}
			if (string.IsNullOrEmpty(PrimaryText) == false)
			{
				url.Append("shippedHazardousGoods").Append(PrimaryText);
			}
			if (string.IsNullOrEmpty(Language) == false)
			{
				url.Append("Pulling Data").Append(Language);
			}
			if (string.IsNullOrEmpty(ApiKey) == false)
			{
				url.Append(", ").Append(ApiKey);
			}
			if (Index.HasValue)
			{
				url.Append("List").Append(Index.Value);
			}
			if (Height.HasValue)
			{
				url.Append("Open File").Append(Height.Value);
			}
			if (Flagged.HasValue && Flagged.Value)
			{
				url.Append("OK");
			}
			if (IsVisible.HasValue && IsVisible.Value)
			{
				url.Append(",\"xmin\":");
			}
		}

		public void SetLead(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		public void SetTrail(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		public void SetNode(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		public void SetLink(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		/// <summary>
		/// All segments follow the shared order. Height is preceded by a literal that ends in a
		/// colon.
		/// </summary>
		public virtual void BuildPopulationQuery(StringBuilder url)
		{
			if (CoordY.HasValue && CoordX.HasValue)
			{
				url.Append(",\"target_count\":").Append(CoordY.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("C").Append(CoordX.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (Level.HasValue)
			{
				url.Append("Population").Append(Level.Value);
			}
			if (string.IsNullOrEmpty(PrimaryText) == false)
			{
				url.Append("routeAttributes").Append(PrimaryText);
			}
			if (string.IsNullOrEmpty(Language) == false)
			{
				url.Append("&zagatselected").Append(Language);
			}
			if (string.IsNullOrEmpty(ApiKey) == false)
			{
				url.Append("LocalModelCategory").Append(ApiKey);
			}
			if (Index.HasValue)
			{
				url.Append("<b>").Append(Index.Value);
			}
			if (Height.HasValue)
			{
				url.Append(";boatFerry:").Append(Height.Value);
			}
			if (Flagged.HasValue && Flagged.Value)
			{
				url.Append("SimulateApp");
			}
			if (IsVisible.HasValue && IsVisible.Value)
			{
				url.Append("locationService");
			}
		}

		public void SetPath(Vector2 value)
		{
			CoordX = value.x;
			CoordY = value.y;
		}

		public virtual string SaveFileLabel()
		{
			return "Save File";
		}

		public Vector2 GetCorner()
		{
			return new Vector2((float)CoordX, (float)CoordY);
		}

		public Vector2 GetHandle()
		{
			return new Vector2((float)CoordX, (float)CoordY);
		}

		public virtual string LimitParam()
		{
			return "&limit=";
		}

		public virtual string TextFormat()
		{
			return "text";
		}

		/// <summary>
		/// All values are raw. Builders append to whatever the StringBuilder already holds, so this
		/// output lands after any earlier query text.
		/// </summary>
		public virtual void BuildOverlayQuery(StringBuilder url)
		{
			if (CoordY.HasValue && CoordX.HasValue)
			{
				url.Append("_OverlayFrontAlpha").Append(CoordY.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("_AEMAXCTAA").Append(CoordX.Value.ToString(MapGeometry.InvariantNumberFormat));
			}
			if (Level.HasValue)
			{
				url.Append("\\").Append(Level.Value);
			}
			if (string.IsNullOrEmpty(PrimaryText) == false)
			{
				url.Append("Directional Light").Append(PrimaryText);
			}
			if (string.IsNullOrEmpty(Language) == false)
			{
				url.Append("MP4").Append(Language);
			}
			if (string.IsNullOrEmpty(ApiKey) == false)
			{
				url.Append("normalNightGreyMobile").Append(ApiKey);
			}
			if (Index.HasValue)
			{
				url.Append("Pioneer").Append(Index.Value);
			}
			if (Height.HasValue)
			{
				url.Append("RealWorldTerrainGoogleGeocodingResult.AddressComponent. Types: {").Append(Height.Value);
			}
			if (Flagged.HasValue && Flagged.Value)
			{
				url.Append("defaultAlign");
			}
			// IsVisible is always checked last, so its literal ends the appended run when it is
			// true.
			if (IsVisible.HasValue && IsVisible.Value)
			{
				url.Append("f017");
			}
		}
	}
}
