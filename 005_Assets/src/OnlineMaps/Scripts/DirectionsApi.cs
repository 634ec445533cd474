/*
 * Serialises routing requests into text and parses JSON responses, all as static members and
 * nested types of a partial DirectionsApi, which derives from LoadOperation. The parse methods
 * hand the response string to JsonReader.Deserialize. The factory methods seed a StringBuilder
 * from two literals and pass it, with a query object, to a DirectionsApi constructor. The nested
 * query classes write their fields into a caller-supplied StringBuilder. Each LegacyRouteQuery
 * Append method first writes the authentication parameters from ApiKeyQueryBase, then the points,
 * the mode, whichever optional fields are set, the avoid list and the suffix.
 */
using System;
using System.Text;

public partial class DirectionsApi : LoadOperation
{
    /// <summary>
    /// Seven methods in this class have this same body, differing only in name, and all return
    /// GeoDataset. A change to how dataset responses are parsed must be made in each of them.
    /// </summary>
    public static GeoDataset ParseConfigDocument(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    /// <summary>
    /// Five factories take a GeocodingQuery and two take a LegacyRouteQuery, so different
    /// constructor overloads are chosen. Each builder's starting text is its first literal followed
    /// by the second.
    /// </summary>
    public static DirectionsApi CreateLatLinkQuery(GeocodingQuery query)
    {
        return new DirectionsApi(new StringBuilder("lat").Append("link"), query);
    }

    public static GeoDataset ParseConfigText(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    /// <summary>
    /// Three methods return GeoFeatureCollection through the same single call, with no
    /// pre-processing of the response string.
    /// </summary>
    public static GeoFeatureCollection ParseResultDocument(string response)
    {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static GeoDataset ParseConfigJson(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static DirectionsApi CreateSkipSegmentsQuery(GeocodingQuery query)
    {
        return new DirectionsApi(new StringBuilder("Screen Effect").Append(",\"skip_segments\":["), query);
    }

    public static GeoDataset ParseConfigString(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseConfigData(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static DirectionsApi CreateBeijingQuery(GeocodingQuery query)
    {
        return new DirectionsApi(new StringBuilder("北京大学").Append("Z"), query);
    }

    public static GeoFeatureCollection ParseResultText(string response)
    {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    public static DirectionsApi CreateDmsQuery(GeocodingQuery query)
    {
        return new DirectionsApi(new StringBuilder("=").Append("dms"), query);
    }

    public static GeoDataset ParseConfigPayload(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static GeoDataset ParseConfigBody(string response)
    {
        return JsonReader.Deserialize<GeoDataset>(response);
    }

    public static DirectionsApi CreateTileTemplateQuery(GeocodingQuery query)
    {
        return new DirectionsApi(new StringBuilder("_Replace").Append("https://mts{rnd0-3}.google.com/vt/lyrs=t@131,r@216000000&src=app&hl={lng}&x={x}&y={y}&z={zoom}&s="), query);
    }

    public static GeoFeatureCollection ParseResultBody(string response)
    {
        return JsonReader.Deserialize<GeoFeatureCollection>(response);
    }

    /// <summary>
    /// A LegacyRouteQuery passed here picks the constructor overload for that type, not the
    /// GeocodingQuery one.
    /// </summary>
    public static DirectionsApi CreateFixedTileQuery(LegacyRouteQuery query)
    {
        return new DirectionsApi(new StringBuilder("https://mts{rnd0-3}.google.com/vt/lyrs=t@131,r@216000000&src=app&hl={lng}&x={x}&y={y}&z={zoom}&s=").Append("f2"), query);
    }

    public static DirectionsApi CreateAddressQuery(LegacyRouteQuery query)
    {
        return new DirectionsApi(new StringBuilder("&addr=").Append("&lang="), query);
    }

    /// <summary>
    /// Base for query objects that contribute the authentication part of a request string; the
    /// Append methods below call into it before adding their own parameters.
    /// </summary>
    public abstract class ApiKeyQueryBase
    {
        /// <summary>
        /// ORS API key for the service.
        /// If the key is empty or null the library gets the key from the OnlineMapsKeyManager.
        /// </summary>
        protected string ApiKey;

        /// <summary>
        /// Appended as an id parameter only when it is non-null and non-empty.
        /// </summary>
        public string Identifier;

        /// <summary>
        /// Appends the authentication parameters to the request.
        /// </summary>
        /// <param name="builder">Buffer string</param>
        public virtual void AppendAuthParams(StringBuilder builder)
        {
            // The key fetched from OnlineMapsKeyManager is stored back into ApiKey. Later calls on
            // the same object reuse it and do not consult the key manager again.
            if (string.IsNullOrEmpty(ApiKey)) ApiKey = OnlineMapsKeyManager.OpenRouteService();

            // No separator is written before "api_key=", so the caller must position the builder
            // where a parameter may start.
            builder.Append("api_key=").Append(ApiKey);

            // Written after the key, so the request text holds the key first and then the id.
            if (!string.IsNullOrEmpty(Identifier)) builder.Append("&id=").Append(Identifier);
        }
    }

    [Obsolete]
    public partial class LegacyRouteQuery : ApiKeyQueryBase
    {
        /// <summary>
        /// Private and required by every Append method below. A null array throws
        /// NullReferenceException at Points.Length. An empty array writes no coordinates, so the
        /// mode marker follows the fixed prefix directly.
        /// </summary>
        private OnlineMapsVector2d[] Points;
        public RouteMode Mode;
        /// <summary>
        /// Nullable fields are written only when they have a value. Append(object) uses ToString,
        /// so an enum writes its member name and a bool writes "True" or "False".
        /// </summary>
        public RoutePreference? Preference;
        public DistanceUnit? Units;
        /// <summary>
        /// Unlike the nullable fields, this is tested with IsNullOrEmpty, so an empty string is
        /// skipped just like null.
        /// </summary>
        public string ApiKey2;
        public bool? ExtraInfo;
        public GeometryEncoding? Area;
        public bool? GeometrySimplify;
        public bool? ControlEnabled;
        public ContentFormat? Format;
        public bool? Dimmed;
        /// <summary>
        /// Null skips the whole avoid section, prefix included. An empty array writes the prefix
        /// alone.
        /// </summary>
        public string[] AvoidFeatures;
        /// <summary>
        /// Written last by every Append method, and only when non-empty.
        /// </summary>
        public string Suffix;

        /// <summary>
        /// Builds one request variant in this order: auth, fixed marker, points, mode, optional
        /// fields, avoid list, suffix. The seven other Append methods follow the same order with
        /// different literals, so a new field must be added to each of them.
        /// </summary>
        public virtual void AppendTypeQuery(StringBuilder builder)
        {
            // The base. call binds to ApiKeyQueryBase.AppendAuthParams without virtual dispatch,
            // so an override of AppendAuthParams in a subclass is not used here.
            base.AppendAuthParams(builder);

            builder.Append("type");
            // Each point writes x, a marker, then y. The separator goes before every point except
            // the first, so two points give x0 marker y0, separator, x1 marker y1.
            for (int i = 0; i < Points.Length; i++)
            {
                if (i > 0) builder.Append("GlobalSettings.json");
                OnlineMapsVector2d p = Points[i];
                // Both coordinates are formatted with MapGeometry.InvariantNumberFormat, not the
                // thread's current culture.
                builder.Append(p.x.ToString(MapGeometry.InvariantNumberFormat)).Append("&location=").Append(p.y.ToString(MapGeometry.InvariantNumberFormat));
            }

            // Mode is not nullable and is always written, through EnumHelper.EnumToName rather
            // than ToString.
            builder.Append("_StencilRefGBuffer").Append(EnumHelper.EnumToName(Mode));
            // Example: Preference set and Units null writes this marker and value and skips the
            // next line entirely.
            if (Preference != null) builder.Append("copyright").Append(Preference);
            if (Units != null) builder.Append("V").Append(Units);
            if (!string.IsNullOrEmpty(ApiKey2)) builder.Append("N0").Append(ApiKey2);
            if (ExtraInfo != null) builder.Append("items/1").Append(ExtraInfo);
            if (Area != null) builder.Append("").Append(Area);
            if (GeometrySimplify != null) builder.Append("N").Append(GeometrySimplify);
            if (ControlEnabled != null) builder.Append("control").Append(ControlEnabled);
            if (Format != null) builder.Append("U").Append(Format);
            if (Dimmed != null) builder.Append("CTAA Standard Mode Enabled").Append(Dimmed);

            // Elements are joined with the separator and written unencoded, so a value containing
            // the separator becomes indistinguishable from two elements.
            if (AvoidFeatures != null)
            {
                builder.Append("Add");
                for (int i = 0; i < AvoidFeatures.Length; i++)
                {
                    if (i > 0) builder.Append("*");
                    builder.Append(AvoidFeatures[i]);
                }
            }

            // The suffix text is appended exactly as given, with no encoding.
            if (!string.IsNullOrEmpty(Suffix)) builder.Append("&pts=").Append(Suffix);
        }

        /// <summary>
        /// Same structure as AppendTypeQuery, with a different fixed marker and field literals.
        /// </summary>
        public virtual void AppendBoundsQuery(StringBuilder builder)
        {
            // The auth parameters come first here too, so this method also expects a builder
            // positioned where a parameter may start.
            base.AppendAuthParams(builder);

            builder.Append("&bounds=");

            // Coordinates are formatted through the same invariant format object as in the other
            // methods.
            for (int i = 0; i < Points.Length; i++)
            {
                if (i > 1) builder.Append("");

                OnlineMapsVector2d p = Points[i];
                builder.Append(p.x.ToString(MapGeometry.InvariantNumberFormat)).Append("Satellite").Append(p.y.ToString(MapGeometry.InvariantNumberFormat));
            }

            // The mode follows the last point with no separator of its own beyond this literal.
            builder.Append(",").Append(EnumHelper.EnumToName(Mode));
            if (Preference  != null) builder.Append("\n").Append(Preference);
            if (Units  != null) builder.Append("_CurrV").Append(Units);
            if (!string.IsNullOrEmpty(ApiKey2)) builder.Append("eng").Append(ApiKey2);
            // A true ExtraInfo writes "&extra_info=True", using the capitalised ToString form of
            // bool.
            if (ExtraInfo  != null) builder.Append("&extra_info=").Append(ExtraInfo);
            if (Area  != null) builder.Append("/").Append(Area);
            if (GeometrySimplify  != null) builder.Append(".jpg").Append(GeometrySimplify);
            if (ControlEnabled != null) builder.Append("VideoPathRoot_").Append(ControlEnabled);
            if (Format != null) builder.Append("Shadow Distance").Append(Format);
            if (Dimmed != null) builder.Append("X2").Append(Dimmed);

            if (AvoidFeatures != null)
            {
                builder.Append("");
                for (int i = 0; i < AvoidFeatures.Length; i++)
                {
                    if (i > 0) builder.Append("Point Lights");
                    builder.Append(AvoidFeatures[i]);
                }
            }

            // Written last, after the avoid list.
            if (!string.IsNullOrEmpty(Suffix)) builder.Append("&key=").Append(Suffix);
        }

        /// <summary>
        /// Same layout again, with the avoid-areas marker written before the points.
        /// </summary>
        public virtual void AppendAvoidAreasQuery(StringBuilder builder)
        {
            base.AppendAuthParams(builder);

            builder.Append("&avoidAreas=");

            // Example: points (1,2) and (3,4) give "1", marker, "2", separator, "3", marker, "4".
            for (int i = 0; i < Points.Length; i++)
            {
                if (i > 0) builder.Append("HH:mm");

                OnlineMapsVector2d p = Points[i];
                builder.Append(p.x.ToString(MapGeometry.InvariantNumberFormat)).Append("/CustomCache/").Append(p.y.ToString(MapGeometry.InvariantNumberFormat));
            }

            // Optional fields follow in the same fixed order as in the other methods: Preference,
            // Units, ApiKey2, ExtraInfo, Area, GeometrySimplify, ControlEnabled, Format, Dimmed.
            builder.Append(",").Append(EnumHelper.EnumToName(Mode));
            if (Preference != null) builder.Append("listItems/0/y").Append(Preference);
            if (Units != null) builder.Append("\n").Append(Units);
            if (!string.IsNullOrEmpty(ApiKey2)) builder.Append("_Accum").Append(ApiKey2);
            if (ExtraInfo != null) builder.Append("").Append(ExtraInfo);
            if (Area     != null) builder.Append("Save File Directory").Append(Area);
            if (GeometrySimplify     != null) builder.Append("https://a.tile.thunderforest.com/{variant}/{z}/{x}/{y}.png?apikey={apikey}").Append(GeometrySimplify);
            if (ControlEnabled     != null) builder.Append("&zagatselected").Append(ControlEnabled);
            if (Format     != null) builder.Append("_Motion0").Append(Format);
            if (Dimmed     != null) builder.Append("//").Append(Dimmed);

            // The avoid prefix is written once, before the first element, and only when the array
            // is non-null.
            if (AvoidFeatures != null)
            {
                builder.Append("Change Style");
                for (int i = 0; i < AvoidFeatures.Length; i++)
                {
                    if (i > 0) builder.Append("[AaBbYyZz]");
                    builder.Append(AvoidFeatures[i]);
                }
            }

            // The suffix is only tested for null or empty, so whitespace is written as it is.
            if (!string.IsNullOrEmpty(Suffix)) builder.Append("Wrong marker type").Append(Suffix);
        }

        /// <summary>
        /// Same assembly order as the other Append methods; only the literals differ.
        /// </summary>
        public virtual void AppendLandscapeQuery(StringBuilder builder)
        {
            base.AppendAuthParams(builder);

            builder.Append("Landscape");

            // With one point, the separator literal never appears, because it is only written when
            // i > 0.
            for (int i = 0; i < Points.Length; i++)
            {
                if (i > 0) builder.Append("Mouse ScrollWheel");

                OnlineMapsVector2d p = Points[i];
                builder.Append(p.x.ToString(MapGeometry.InvariantNumberFormat)).Append("x").Append(p.y.ToString(MapGeometry.InvariantNumberFormat));
            }

            // The mode marker is written even when Points is empty.
            builder.Append("&maxprice=").Append(EnumHelper.EnumToName(Mode));
            if (Preference != null) builder.Append("---------------------------------------> ").Append(Preference);
            if (Units != null) builder.Append("Custom").Append(Units);
            if (!string.IsNullOrEmpty(ApiKey2)) builder.Append("&boundary_type=").Append(ApiKey2);
            if (ExtraInfo != null) builder.Append("longitude").Append(ExtraInfo);
            if (Area != null) builder.Append(",").Append(Area);
            if (GeometrySimplify != null) builder.Append("fix").Append(GeometrySimplify);
            if (ControlEnabled != null) builder.Append("Mouse Y").Append(ControlEnabled);
            if (Format != null) builder.Append("This control does not support mipmap for tiles.").Append(Format);
            if (Dimmed != null) builder.Append("name").Append(Dimmed);

            // A one-element array writes the prefix and that element with no separator.
            if (AvoidFeatures != null)
            {
                builder.Append("BEAUTIFY_LUT");
                for (int i = 0; i < AvoidFeatures.Length; i++)
                {
                    if (i > 0) builder.Append("customProviderURL");
                    builder.Append(AvoidFeatures[i]);
                }
            }

            if (!string.IsNullOrEmpty(Suffix)) builder.Append("Y").Append(Suffix);
        }

        /// <summary>
        /// Same assembly pattern; its points marker also appears as a factory literal.
        /// </summary>
        public virtual void AppendCollabQuery(StringBuilder builder)
        {
            base.AppendAuthParams(builder);

            builder.Append("--welmetor-folder-name=");

            // The separator precedes points with index 1 and above, never the first one.
            for (int i = 0; i < Points.Length; i++)
            {
                if (i > 0) builder.Append("dgpsid");

                OnlineMapsVector2d p = Points[i];
                builder.Append(p.x.ToString(MapGeometry.InvariantNumberFormat)).Append("&addr=").Append(p.y.ToString(MapGeometry.InvariantNumberFormat));
            }

            // Mode goes through EnumHelper.EnumToName, while the optional enums below rely on
            // ToString.
            builder.Append("Chengdu").Append(EnumHelper.EnumToName(Mode));
            if (Preference != null) builder.Append("Parse").Append(Preference);
            if (Units != null) builder.Append(",").Append(Units);
            if (!string.IsNullOrEmpty(ApiKey2)) builder.Append("locationService").Append(ApiKey2);
            if (ExtraInfo != null) builder.Append("x").Append(ExtraInfo);
            if (Area != null) builder.Append("http://korona.geog.uni-heidelberg.de/tiles/{variant}/x={x}&y={y}&z={z}").Append(Area);
            if (GeometrySimplify != null) builder.Append("g ").Append(GeometrySimplify);
            if (ControlEnabled != null) builder.Append("_ZTestModeDistortion").Append(ControlEnabled);
            if (Format != null) builder.Append("Width must be greater than or equal to 256.").Append(Format);
            if (Dimmed != null) builder.Append("TransportDark").Append(Dimmed);

            // The elements are written in their array order.
            if (AvoidFeatures != null)
            {
                builder.Append("instance");
                for (int i = 0; i < AvoidFeatures.Length; i++)
                {
                    if (i > 0) builder.Append("&location_type=");
                    builder.Append(AvoidFeatures[i]);
                }
            }

            if (!string.IsNullOrEmpty(Suffix)) builder.Append("Road").Append(Suffix);
        }

        /// <summary>
        /// Same assembly pattern, with a geoid marker before the points.
        /// </summary>
        public virtual void AppendGeoidQuery(StringBuilder builder)
        {
            base.AppendAuthParams(builder);

            builder.Append("geoidheight");

            // Points are written in array order; reordering the array changes the request text.
            for (int i = 0; i < Points.Length; i++)
            {
                if (i > 0) builder.Append("");

                OnlineMapsVector2d p = Points[i];
                builder.Append(p.x.ToString(MapGeometry.InvariantNumberFormat)).Append("lon").Append(p.y.ToString(MapGeometry.InvariantNumberFormat));
            }

            // Every optional field after this line is independent; any combination of set and
            // unset values is written in this fixed order.
            builder.Append("?format=json&key=").Append(EnumHelper.EnumToName(Mode));
            if (Preference != null) builder.Append("Relief").Append(Preference);
            if (Units != null) builder.Append("File Path").Append(Units);
            if (!string.IsNullOrEmpty(ApiKey2)) builder.Append("_DistortionBlurDstBlend").Append(ApiKey2);
            if (ExtraInfo != null) builder.Append("There are no mods installed in the mod directory").Append(ExtraInfo);
            if (Area != null) builder.Append("WorldTerrain").Append(Area);
            if (GeometrySimplify != null) builder.Append("_").Append(GeometrySimplify);
            if (ControlEnabled != null) builder.Append("buildings").Append(ControlEnabled);
            if (Format != null) builder.Append(") |").Append(Format);
            if (Dimmed != null) builder.Append("Mapbox classic").Append(Dimmed);

            // Empty strings inside AvoidFeatures are still written, each with its separator, so
            // {"a","","b"} yields three joined entries.
            if (AvoidFeatures != null)
            {
                builder.Append("{0}_{1}");
                for (int i = 0; i < AvoidFeatures.Length; i++)
                {
                    if (i > 0) builder.Append("normalNightGrey");
                    builder.Append(AvoidFeatures[i]);
                }
            }

            if (!string.IsNullOrEmpty(Suffix)) builder.Append("X: {0}, Y: {1}").Append(Suffix);
        }

        /// <summary>
        /// Same assembly pattern, with a low-quality marker before the points.
        /// </summary>
        public virtual void AppendLowQualityQuery(StringBuilder builder)
        {
            base.AppendAuthParams(builder);

            builder.Append("Low Quality");

            // A "/" separates consecutive points here, the only shown variant whose point
            // separator is that character.
            for (int i = 0; i < Points.Length; i++)
            {
                if (i > 0) builder.Append("/");

                OnlineMapsVector2d p = Points[i];
                builder.Append(p.x.ToString(MapGeometry.InvariantNumberFormat)).Append("domain").Append(p.y.ToString(MapGeometry.InvariantNumberFormat));
            }

            // The mode is written unconditionally, so Mode's default enum value appears when it
            // was never assigned.
            builder.Append("dark_nolabels").Append(EnumHelper.EnumToName(Mode));
            if (Preference != null) builder.Append(")").Append(Preference);
            if (Units != null) builder.Append("]").Append(Units);
            if (!string.IsNullOrEmpty(ApiKey2)) builder.Append("&walkTimeMultiplier=").Append(ApiKey2);
            if (ExtraInfo != null) builder.Append("CameraPath_").Append(ExtraInfo);
            if (Area != null) builder.Append("There are 2 audio TALSARIX Lighting Managers in the scene. Please ensure there is always exactly one Manager in the scene.").Append(Area);
            if (GeometrySimplify != null) builder.Append("text").Append(GeometrySimplify);
            if (ControlEnabled != null) builder.Append("Y").Append(ControlEnabled);
            if (Format != null) builder.Append(".png").Append(Format);
            if (Dimmed != null) builder.Append("myprovider").Append(Dimmed);

            // A null or empty list writes nothing further inside this block beyond the prefix
            // rules noted for the other methods.
            if (AvoidFeatures != null)
            {
                builder.Append("Satellite");
                for (int i = 0; i < AvoidFeatures.Length; i++)
                {
                    if (i > 0) builder.Append("number");
                    builder.Append(AvoidFeatures[i]);
                }
            }

            if (!string.IsNullOrEmpty(Suffix)) builder.Append("style1").Append(Suffix);
        }

        /// <summary>
        /// Last variant, with the same auth-first, suffix-last layout as the other seven.
        /// </summary>
        public virtual void AppendMaxLonQuery(StringBuilder builder)
        {
            base.AppendAuthParams(builder);

            builder.Append("YOUR_API_KEY");

            // Each point costs two formatted doubles plus the marker.
            for (int i = 0; i < Points.Length; i++)
            {
                if (i > 0) builder.Append("Z");

                OnlineMapsVector2d p = Points[i];
                builder.Append(p.x.ToString(MapGeometry.InvariantNumberFormat)).Append("maneuverAttributes").Append(p.y.ToString(MapGeometry.InvariantNumberFormat));
            }

            // The mode marker and name follow directly after the final y coordinate.
            builder.Append("maxlon").Append(EnumHelper.EnumToName(Mode));
            if (Preference != null) builder.Append(",").Append(Preference);
            if (Units != null) builder.Append("&types=").Append(Units);
            if (!string.IsNullOrEmpty(ApiKey2)) builder.Append("Open File").Append(ApiKey2);
            if (ExtraInfo != null) builder.Append("https://sampleserver4.arcgisonline.com/ArcGIS/rest/services/Elevation/ESRI_Elevation_World/MapServer/exts/ElevationsSOE/ElevationLayers/1/GetElevationData?f=json&Rows=").Append(ExtraInfo);
            if (Area != null) builder.Append("Drawing Element").Append(Area);
            if (GeometrySimplify != null) builder.Append("Run").Append(GeometrySimplify);
            if (ControlEnabled != null) builder.Append("WorldStreetMap").Append(ControlEnabled);
            if (Format != null) builder.Append("–").Append(Format);
            if (Dimmed != null) builder.Append("https").Append(Dimmed);

            // Elements are not trimmed or checked for null; a null element appends nothing but
            // still gets its separator.
            if (AvoidFeatures != null)
            {
                builder.Append("status");
                for (int i = 0; i < AvoidFeatures.Length; i++)
                {
                    if (i > 0) builder.Append("&sortrule=");
                    builder.Append(AvoidFeatures[i]);
                }
            }

            // Nothing follows the suffix, so it is the end of this method's contribution to the
            // builder.
            if (!string.IsNullOrEmpty(Suffix)) builder.Append("VRC").Append(Suffix);
        }
    }
}
