/*
 * Builds query-string text for a search request from an options object, and exposes that object's
 * coordinate pair through many paired read and write accessors. Each Append*Query method takes a
 * StringBuilder owned by the caller and appends to it without clearing it. Fields are appended in
 * one fixed order, each as a literal prefix followed by its value, and a field is skipped when it
 * is null or, for strings, empty. The methods differ only in their literals and in which
 * DownloadRequest helper escapes the page token. Every Read* accessor returns (Longitude,
 * Latitude) as a Vector2, and every Write* accessor stores x in Longitude and y in Latitude, so
 * they all share the same two fields.
 */
using System.Linq;
using System.Text;
using UnityEngine;

public partial class PlacesSearch : LoadOperation {
    public partial class MapQueryOptions : ISearchParams {
        /// <summary>
        /// Appends nothing for unset fields, so an options object with nothing set leaves url
        /// unchanged. The order is fixed: coordinates, zoom, filter, language, format, extension,
        /// bands, channels, the Enabled2 flag, kind, page token, then the Enabled flag. Callers
        /// that parse the result depend on this order, so keep it when adding fields.
        /// </summary>
        public virtual void AppendSpeedQuery(StringBuilder url) {
            // Both coordinates must be set, because they are written as one unit. If only one of
            // the two has a value, neither is appended.
            if (Latitude.HasValue && Longitude.HasValue) {
                // Latitude comes before Longitude here, the reverse of the Vector2 accessors,
                // which put Longitude in x. The invariant number format keeps the decimal
                // separator from changing with the user's locale. For example, with Latitude 22.28
                // and Longitude 114.17, the text is prefix, 22.28, the middle literal, then
                // 114.17.
                url.Append("Move Speed Changed").Append(Latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("extensions").Append(Longitude.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            // Zoom is appended through the default StringBuilder.Append overload for its type, not
            // through the invariant format that the coordinates use.
            if (Zoom.HasValue) {
                url.Append("mp4").Append(Zoom.Value);
            }
            // IsNullOrEmpty treats an empty string the same as null, so Filter set to "" writes
            // neither the prefix nor a value. The same holds for Language, Format and Extension
            // below.
            if (!string.IsNullOrEmpty(Filter)) {
                url.Append("_AEMAXCTAA").Append(Filter);
            }
            if (!string.IsNullOrEmpty(Language)) {
                url.Append("f72e").Append(Language);
            }
            if (!string.IsNullOrEmpty(Format)) {
                url.Append("normalNightGrey").Append(Format);
            }
            // Extension is appended as it stands with no escaping, as are Filter, Language and
            // Format. Only PageToken goes through an escape helper.
            if (!string.IsNullOrEmpty(Extension)) {
                url.Append("&walkTimeMultiplier=").Append(Extension);
            }
            if (Bands.HasValue) {
                url.Append("https://webst02.is.autonavi.com/appmaptile?style=6&x={x}&y={y}&z={zoom}").Append(Bands.Value);
            }
            if (Channels.HasValue) {
                url.Append("Horizontal").Append(Channels.Value);
            }
            // This is a flag with no value text: only the literal is written, and only when the
            // flag is both set and true. Null and false both leave it out.
            if (Enabled2.HasValue && Enabled2.Value) {
                url.Append("Min: {0}, Max: {1}");
            }
            if (Kind.HasValue) {
                url.Append("sym").Append(Kind.Value);
            }
            // PageToken is the only value passed through an escape helper before it is appended.
            // This method uses EscapeUrlPart, while other Append methods use EscapeQueryValue or
            // EscapeUrlSegment.
            if (!string.IsNullOrEmpty(PageToken)) {
                url.Append("Add").Append(DownloadRequest.EscapeUrlPart(PageToken));
            }
            // The Enabled flag is always written last when it is true and set, so nothing follows
            // it within this method.
            if (Enabled.HasValue && Enabled.Value) {
                url.Append("_DELTAYp");
            }
        }

        /// <summary>
        /// Returns (Longitude, Latitude) in x and y. It reads .Value on both nullables, so it
        /// throws InvalidOperationException if either is unset. The casts narrow the stored values
        /// to float, which can lose precision in the coordinates.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Vector2 ReadCoordinates() {
            return new Vector2((float) Longitude.Value, (float) Latitude.Value);
        }

        /// <summary>
        /// Stores x in Longitude and y in Latitude. This overwrites the same two fields that every
        /// other Write* accessor sets, so the last write wins. For example, WriteCoordinates(new
        /// Vector2(114.17f, 22.28f)) makes ReadCoordinates return (114.17, 22.28).
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void WriteCoordinates(Vector2 value) {
            Longitude = value.x;
            Latitude = value.y;
        }

        /// <summary>
        /// Returns a fixed template with {zoom}, {x} and {y} placeholders for the caller to fill
        /// in. It is virtual so that a subclass can point to a different template.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string TileUrlTemplate() {
            return "https://a.tile.openstreetmap.org/{zoom}/{x}/{y}.png";
        }

        /// <summary>
        /// Reads the same Longitude and Latitude fields as ReadCoordinates. It throws if either one
        /// is unset, and it loses precision to float in the same way.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Vector2 ReadExtents() {
            return new Vector2((float) Longitude.Value, (float) Latitude.Value);
        }

        /// <summary>
        /// Returns a fixed name string. It is virtual so that a subclass can return a different
        /// one.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string ProjectionExtentsName() {
            return "_ProjectionExtents";
        }

        /// <summary>
        /// Shares its source fields with every other Read* accessor. A value set through
        /// WriteOrigin is therefore also what ReadPivot or ReadSize returns.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Vector2 ReadOrigin() {
            return new Vector2((float) Longitude.Value, (float) Latitude.Value);
        }

        /// <summary>
        /// Stores x in Longitude and y in Latitude. Writing here replaces any coordinates set
        /// earlier through another Write* accessor.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void WriteOrigin(Vector2 value) {
            Longitude = value.x;
            Latitude = value.y;
        }

        /// <summary>
        /// Returns a fixed name string that a subclass can override.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string DeltaName() {
            return "_DELTAYp";
        }

        /// <summary>
        /// Stores x in Longitude and y in Latitude, the same two fields used by all Write*
        /// accessors.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void WriteExtents(Vector2 value) {
            Longitude = value.x;
            Latitude = value.y;
        }

        /// <summary>
        /// Despite the different name, this writes the shared coordinate pair: x goes to Longitude
        /// and y goes to Latitude.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void WriteScale(Vector2 value) {
            Longitude = value.x;
            Latitude = value.y;
        }

        /// <summary>
        /// Same field order and skip rules as AppendSpeedQuery, with different literal prefixes.
        /// The page token is escaped with EscapeUrlPart.
        /// </summary>
        public virtual void AppendElevationQuery(StringBuilder url) {
            if (Latitude.HasValue && Longitude.HasValue) {
                url.Append("_CurrVP").Append(Latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("mapbox_elevation_").Append(Longitude.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Zoom.HasValue) {
                url.Append("{0}_Layer{1}").Append(Zoom.Value);
            }
            if (!string.IsNullOrEmpty(Filter)) {
                url.Append(" elements.").Append(Filter);
            }
            if (!string.IsNullOrEmpty(Language)) {
                url.Append("_AEMAXCTAA").Append(Language);
            }
            if (!string.IsNullOrEmpty(Format)) {
                url.Append("range").Append(Format);
            }
            if (!string.IsNullOrEmpty(Extension)) {
                url.Append("Invalid array. The response contains ").Append(Extension);
            }
            if (Bands.HasValue) {
                url.Append("My DigitalGlobe Token").Append(Bands.Value);
            }
            if (Channels.HasValue) {
                url.Append("Chicago").Append(Channels.Value);
            }
            if (Enabled2.HasValue && Enabled2.Value) {
                url.Append("Markers");
            }
            if (Kind.HasValue) {
                url.Append("N").Append(Kind.Value);
            }
            if (!string.IsNullOrEmpty(PageToken)) {
                url.Append("x").Append(DownloadRequest.EscapeUrlPart(PageToken));
            }
            if (Enabled.HasValue && Enabled.Value) {
                url.Append(",");
            }
        }

        /// <summary>
        /// Assigns Location and Zoom. Because Zoom then has a value, every Append*Query call on a
        /// newly built instance writes the zoom segment unless Zoom is cleared later.
        /// </summary>
        public MapQueryOptions(Vector2 location, int zoom) {
            this.Location = location;
            this.Zoom = zoom;
        }

        /// <summary>
        /// Stores x in Longitude and y in Latitude, overwriting the shared coordinate pair.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void WriteViewport(Vector2 value) {
            Longitude = value.x;
            Latitude = value.y;
        }

        /// <summary>
        /// Stores x in Longitude and y in Latitude, overwriting the shared coordinate pair.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void WriteBounds(Vector2 value) {
            Longitude = value.x;
            Latitude = value.y;
        }

        /// <summary>
        /// Same field order and skip rules as the other Append methods, with its own literals.
        /// </summary>
        public virtual void AppendPrecipitationQuery(StringBuilder url) {
            if (Latitude.HasValue && Longitude.HasValue) {
                url.Append("Precipitation").Append(Latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("g ").Append(Longitude.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Zoom.HasValue) {
                url.Append("_MainTex").Append(Zoom.Value);
            }
            if (!string.IsNullOrEmpty(Filter)) {
                url.Append("by").Append(Filter);
            }
            if (!string.IsNullOrEmpty(Language)) {
                url.Append("&layers=").Append(Language);
            }
            if (!string.IsNullOrEmpty(Format)) {
                url.Append("https://api.mapbox.com/styles/v1/{userid}/{mapid}/tiles/256/{z}/{x}/{y}?events=true&access_token={accesstoken}").Append(Format);
            }
            if (!string.IsNullOrEmpty(Extension)) {
                url.Append("quad").Append(Extension);
            }
            if (Bands.HasValue) {
                url.Append("Please specify Google API Key").Append(Bands.Value);
            }
            if (Channels.HasValue) {
                url.Append("Save State").Append(Channels.Value);
            }
            if (Enabled2.HasValue && Enabled2.Value) {
                url.Append("marker2");
            }
            if (Kind.HasValue) {
                url.Append("_NORMALMAP").Append(Kind.Value);
            }
            // This method escapes the page token with EscapeQueryValue rather than EscapeUrlPart.
            // Changing the helper changes how the token text is encoded in the output.
            if (!string.IsNullOrEmpty(PageToken)) {
                url.Append("Z").Append(DownloadRequest.EscapeQueryValue(PageToken));
            }
            if (Enabled.HasValue && Enabled.Value) {
                url.Append("_AlphaCutoffEnable");
            }
        }

        /// <summary>
        /// Returns a fixed comma that a subclass can override.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string Separator() {
            return ",";
        }

        /// <summary>
        /// Same field order and skip rules as the other Append methods. The page token is escaped
        /// with EscapeUrlPart.
        /// </summary>
        public virtual void AppendProductQuery(StringBuilder url) {
            if (Latitude.HasValue && Longitude.HasValue) {
                url.Append("_Motion0").Append(Latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("Product Page").Append(Longitude.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Zoom.HasValue) {
                url.Append("Cloud Speed").Append(Zoom.Value);
            }
            if (!string.IsNullOrEmpty(Filter)) {
                url.Append("_AESCTAA").Append(Filter);
            }
            if (!string.IsNullOrEmpty(Language)) {
                url.Append("WWW is not finished downloading yet").Append(Language);
            }
            if (!string.IsNullOrEmpty(Format)) {
                url.Append("(way[{4}]({0},{1},{2},{3});relation[{4}]({0},{1},{2},{3}););out;>;out skel qt;").Append(Format);
            }
            if (!string.IsNullOrEmpty(Extension)) {
                url.Append("vdop").Append(Extension);
            }
            if (Bands.HasValue) {
                url.Append("HH_mm_ss").Append(Bands.Value);
            }
            if (Channels.HasValue) {
                url.Append("yellow").Append(Channels.Value);
            }
            if (Enabled2.HasValue && Enabled2.Value) {
                url.Append("CameraPath_");
            }
            if (Kind.HasValue) {
                url.Append("src").Append(Kind.Value);
            }
            if (!string.IsNullOrEmpty(PageToken)) {
                url.Append("Empty Texture").Append(DownloadRequest.EscapeUrlPart(PageToken));
            }
            if (Enabled.HasValue && Enabled.Value) {
                url.Append("J");
            }
        }

        /// <summary>
        /// Same field order and skip rules as the other Append methods. The page token is escaped
        /// with EscapeQueryValue.
        /// </summary>
        public virtual void AppendRepresentationQuery(StringBuilder url) {
            if (Latitude.HasValue && Longitude.HasValue) {
                url.Append("&representation=").Append(Latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("_StencilRefDepth").Append(Longitude.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Zoom.HasValue) {
                url.Append("Failed to load the mod").Append(Zoom.Value);
            }
            if (!string.IsNullOrEmpty(Filter)) {
                url.Append("DLSS").Append(Filter);
            }
            if (!string.IsNullOrEmpty(Language)) {
                url.Append("Tile data cannot be null").Append(Language);
            }
            if (!string.IsNullOrEmpty(Format)) {
                url.Append("desc").Append(Format);
            }
            if (!string.IsNullOrEmpty(Extension)) {
                url.Append("base").Append(Extension);
            }
            if (Bands.HasValue) {
                url.Append("Hidden/VelocityShaderCTAASPS").Append(Bands.Value);
            }
            if (Channels.HasValue) {
                url.Append("Y").Append(Channels.Value);
            }
            if (Enabled2.HasValue && Enabled2.Value) {
                url.Append("Position");
            }
            if (Kind.HasValue) {
                url.Append("_StencilWriteMask").Append(Kind.Value);
            }
            if (!string.IsNullOrEmpty(PageToken)) {
                url.Append("Limits").Append(DownloadRequest.EscapeQueryValue(PageToken));
            }
            if (Enabled.HasValue && Enabled.Value) {
                url.Append("wind");
            }
        }

        /// <summary>
        /// Returns the fixed scheme text, which a subclass can override.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string Scheme() {
            return "https";
        }

        /// <summary>
        /// Returns a fixed name string, which a subclass can override.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string ImagerySetName() {
            return "USGSImageryOnly";
        }

        /// <summary>
        /// Returns a fixed name string, which a subclass can override.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string ShadowSizesName() {
            return "_CascadedPCFShadowSizes";
        }

        /// <summary>
        /// Same field order and skip rules as the other Append methods. The page token is escaped
        /// with EscapeQueryValue.
        /// </summary>
        public virtual void AppendLocationQuery(StringBuilder url) {
            if (Latitude.HasValue && Longitude.HasValue) {
                url.Append("Position").Append(Latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_-").Append(Longitude.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Zoom.HasValue) {
                url.Append("rain_cls").Append(Zoom.Value);
            }
            if (!string.IsNullOrEmpty(Filter)) {
                url.Append("&location=").Append(Filter);
            }
            if (!string.IsNullOrEmpty(Language)) {
                url.Append("Mouse X").Append(Language);
            }
            if (!string.IsNullOrEmpty(Format)) {
                url.Append("[AaBbYyZz]").Append(Format);
            }
            if (!string.IsNullOrEmpty(Extension)) {
                url.Append("settings").Append(Extension);
            }
            if (Bands.HasValue) {
                url.Append("Download error").Append(Bands.Value);
            }
            if (Channels.HasValue) {
                url.Append("OceanBasemap").Append(Channels.Value);
            }
            if (Enabled2.HasValue && Enabled2.Value) {
                url.Append("childs");
            }
            if (Kind.HasValue) {
                url.Append(",").Append(Kind.Value);
            }
            if (!string.IsNullOrEmpty(PageToken)) {
                url.Append("").Append(DownloadRequest.EscapeQueryValue(PageToken));
            }
            if (Enabled.HasValue && Enabled.Value) {
                url.Append("Specialty/DeLorme_World_Base_Map");
            }
        }

        /// <summary>
        /// Returns (Longitude, Latitude) narrowed to float. It throws if either value is unset.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Vector2 ReadPivot() {
            return new Vector2((float) Longitude.Value, (float) Latitude.Value);
        }

        /// <summary>
        /// Same field order and skip rules as the other Append methods. The page token is escaped
        /// with EscapeUrlPart.
        /// </summary>
        public virtual void AppendTransportQuery(StringBuilder url) {
            if (Latitude.HasValue && Longitude.HasValue) {
                url.Append("Something wrong").Append(Latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("transport-dark").Append(Longitude.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Zoom.HasValue) {
                url.Append("quad").Append(Zoom.Value);
            }
            if (!string.IsNullOrEmpty(Filter)) {
                url.Append("Empty Texture").Append(Filter);
            }
            if (!string.IsNullOrEmpty(Language)) {
                url.Append("x").Append(Language);
            }
            if (!string.IsNullOrEmpty(Format)) {
                url.Append("myprovider").Append(Format);
            }
            if (!string.IsNullOrEmpty(Extension)) {
                url.Append(";").Append(Extension);
            }
            if (Bands.HasValue) {
                url.Append("").Append(Bands.Value);
            }
            if (Channels.HasValue) {
                url.Append("STATUS").Append(Channels.Value);
            }
            if (Enabled2.HasValue && Enabled2.Value) {
                url.Append("result");
            }
            if (Kind.HasValue) {
                url.Append("reverse").Append(Kind.Value);
            }
            if (!string.IsNullOrEmpty(PageToken)) {
                url.Append("_NORMALMAP").Append(DownloadRequest.EscapeUrlPart(PageToken));
            }
            if (Enabled.HasValue && Enabled.Value) {
                url.Append("Y");
            }
        }

        /// <summary>
        /// Stores x in Longitude and y in Latitude, overwriting the shared coordinate pair.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void WritePivot(Vector2 value) {
            Longitude = value.x;
            Latitude = value.y;
        }

        /// <summary>
        /// Returns (Longitude, Latitude) narrowed to float. It throws if either value is unset.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Vector2 ReadSize() {
            return new Vector2((float) Longitude.Value, (float) Latitude.Value);
        }

        /// <summary>
        /// Returns a fixed slash that a subclass can override.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string PathSeparator() {
            return "/";
        }

        /// <summary>
        /// Stores x in Longitude and y in Latitude, overwriting the shared coordinate pair.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void WriteSize(Vector2 value) {
            Longitude = value.x;
            Latitude = value.y;
        }

        /// <summary>
        /// Stores x in Longitude and y in Latitude, overwriting the shared coordinate pair.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void WriteTileSize(Vector2 value) {
            Longitude = value.x;
            Latitude = value.y;
        }

        /// <summary>
        /// Same field order and skip rules as the other Append methods. The page token is escaped
        /// with EscapeUrlPart.
        /// </summary>
        public virtual void AppendOverlayQuery(StringBuilder url) {
            if (Latitude.HasValue && Longitude.HasValue) {
                url.Append("_OverlayFrontTex").Append(Latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("transport").Append(Longitude.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Zoom.HasValue) {
                url.Append("}").Append(Zoom.Value);
            }
            if (!string.IsNullOrEmpty(Filter)) {
                url.Append("text").Append(Filter);
            }
            if (!string.IsNullOrEmpty(Language)) {
                url.Append("Particle Effect").Append(Language);
            }
            if (!string.IsNullOrEmpty(Format)) {
                url.Append("OK").Append(Format);
            }
            if (!string.IsNullOrEmpty(Extension)) {
                url.Append("_TrafficTex").Append(Extension);
            }
            if (Bands.HasValue) {
                url.Append("_OverlayBackTex").Append(Bands.Value);
            }
            if (Channels.HasValue) {
                url.Append("Title").Append(Channels.Value);
            }
            if (Enabled2.HasValue && Enabled2.Value) {
                url.Append("Could not find token at index ");
            }
            if (Kind.HasValue) {
                url.Append("&rect=").Append(Kind.Value);
            }
            if (!string.IsNullOrEmpty(PageToken)) {
                url.Append("/").Append(DownloadRequest.EscapeUrlPart(PageToken));
            }
            if (Enabled.HasValue && Enabled.Value) {
                url.Append("&pagetoken=");
            }
        }

        /// <summary>
        /// Stores x in Longitude and y in Latitude, overwriting the shared coordinate pair.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void WriteTileOrigin(Vector2 value) {
            Longitude = value.x;
            Latitude = value.y;
        }

        /// <summary>
        /// Returns a fixed name string, which a subclass can override.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string AccumName() {
            return "_Accum";
        }

        /// <summary>
        /// Returns a fixed endpoint that ends in "?", so query text can follow it directly. It is
        /// virtual so that a subclass can use another endpoint.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string SearchUrl() {
            return "http://restapi.amap.com/v3/place/around?";
        }

        /// <summary>
        /// Overrides the base key with a fixed value. It does not depend on any field of the
        /// instance.
        /// </summary>
        public override string QueryKey {
            get {
                return "nearbysearch";
            }
        }

        /// <summary>
        /// Returns (Longitude, Latitude) narrowed to float. It throws if either value is unset.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Vector2 ReadTileCenter() {
            return new Vector2((float) Longitude.Value, (float) Latitude.Value);
        }

        /// <summary>
        /// Same field order and skip rules as the other Append methods. The page token is escaped
        /// with EscapeQueryValue.
        /// </summary>
        public virtual void AppendSampleQuery(StringBuilder url) {
            if (Latitude.HasValue && Longitude.HasValue) {
                url.Append("&samp=").Append(Latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("wav").Append(Longitude.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Zoom.HasValue) {
                url.Append("Line").Append(Zoom.Value);
            }
            if (!string.IsNullOrEmpty(Filter)) {
                url.Append("https://basemap.nationalmap.gov/arcgis/rest/services/{variant}/MapServer/tile/{z}/{y}/{x}").Append(Filter);
            }
            if (!string.IsNullOrEmpty(Language)) {
                url.Append("Fast Light").Append(Language);
            }
            if (!string.IsNullOrEmpty(Format)) {
                url.Append("Rio de Janeiro").Append(Format);
            }
            if (!string.IsNullOrEmpty(Extension)) {
                url.Append("Stamen").Append(Extension);
            }
            if (Bands.HasValue) {
                url.Append("//x:Location").Append(Bands.Value);
            }
            if (Channels.HasValue) {
                url.Append("roof:height").Append(Channels.Value);
            }
            if (Enabled2.HasValue && Enabled2.Value) {
                url.Append("-ml");
            }
            if (Kind.HasValue) {
                url.Append("Polyline").Append(Kind.Value);
            }
            if (!string.IsNullOrEmpty(PageToken)) {
                url.Append("mapy").Append(DownloadRequest.EscapeQueryValue(PageToken));
            }
            if (Enabled.HasValue && Enabled.Value) {
                url.Append(",");
            }
        }

        /// <summary>
        /// Same field order and skip rules as the other Append methods. It is the only one that
        /// escapes the page token with EscapeUrlSegment.
        /// </summary>
        public virtual void AppendMapQuery(StringBuilder url) {
            if (Latitude.HasValue && Longitude.HasValue) {
                url.Append("ArcGIS (Esri)").Append(Latitude.Value.ToString(MapGeometry.InvariantNumberFormat)).Append("Google Maps").Append(Longitude.Value.ToString(MapGeometry.InvariantNumberFormat));
            }
            if (Zoom.HasValue) {
                url.Append("landscape").Append(Zoom.Value);
            }
            if (!string.IsNullOrEmpty(Filter)) {
                url.Append("type").Append(Filter);
            }
            if (!string.IsNullOrEmpty(Language)) {
                url.Append(".jpg").Append(Language);
            }
            if (!string.IsNullOrEmpty(Format)) {
                url.Append("&boundary_type=").Append(Format);
            }
            if (!string.IsNullOrEmpty(Extension)) {
                url.Append("/UMod/Examples/ExampleMods").Append(Extension);
            }
            if (Bands.HasValue) {
                url.Append("&location=").Append(Bands.Value);
            }
            if (Channels.HasValue) {
                url.Append("Text").Append(Channels.Value);
            }
            if (Enabled2.HasValue && Enabled2.Value) {
                url.Append("dm");
            }
            if (Kind.HasValue) {
                url.Append("Failed to find mod '{0}' in the default mod directory").Append(Kind.Value);
            }
            // EscapeUrlSegment is used here, where other Append methods use EscapeUrlPart or
            // EscapeQueryValue, so token encoding can differ from theirs.
            if (!string.IsNullOrEmpty(PageToken)) {
                url.Append("Rope02BoneEnd").Append(DownloadRequest.EscapeUrlSegment(PageToken));
            }
            if (Enabled.HasValue && Enabled.Value) {
                url.Append("/");
            }
        }

        /// <summary>
        /// Returns (Longitude, Latitude) narrowed to float. It throws if either value is unset.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public Vector2 ReadCentroid() {
            return new Vector2((float) Longitude.Value, (float) Latitude.Value);
        }

        /// <summary>
        /// Returns a fixed city name string, which a subclass can override.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string CityName() {
            return "Hong Kong";
        }
    }
}
