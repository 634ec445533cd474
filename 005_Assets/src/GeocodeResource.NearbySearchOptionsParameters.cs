using System.Text;
using System.Collections.Generic;
using UnityEngine;

public partial class GeocodeResource : RequestBase
{
    public partial class TextSearchOptions : IPlacesQuery
    {
        /// <summary>
        /// Appends each set option to url in a fixed order. Nothing is added between the builder's
        /// existing content and the first value, or between one option and the next. An unset
        /// option (null, or a null or empty string) writes nothing, so with every option unset url
        /// is left unchanged.
        /// </summary>
        public virtual void AppendQuery(StringBuilder url)
        {
            // Both coordinates must be set. If only one is, neither is written. Y is written
            // before X, and both go through StringBuilder.Append(double), which formats with the
            // current culture.
            if (CoordinateY.HasValue && CoordinateX.HasValue)
            {
                url.Append("Fast GI: <b>{0}</b>").Append(CoordinateY.Value).Append("x").Append(CoordinateX.Value);
            }
            if (Radius.HasValue)
            {
                url.Append("&client=").Append(Radius.Value);
            }
            if (!string.IsNullOrEmpty(Suffix))
            {
                url.Append("S").Append(Suffix);
            }
            if (!string.IsNullOrEmpty(PrimaryText))
            {
                // PrimaryText is the only value here passed through
                // WebResourceLoader.EscapeQueryValue. Every other value is appended exactly as it
                // is held.
                url.Append("R").Append(WebResourceLoader.EscapeQueryValue(PrimaryText));
            }
            if (!string.IsNullOrEmpty(Channel))
            {
                url.Append("On").Append(Channel);
            }
            if (EllipsoidId.HasValue)
            {
                url.Append("&hts=ellipsoid").Append(EllipsoidId.Value);
            }
            if (Code.HasValue)
            {
                url.Append("/Mods").Append(Code.Value);
            }
            // A flag set to false writes nothing, the same as leaving it null.
            if (Enabled.HasValue && Enabled.Value)
            {
                url.Append("&signature=");
            }
            if (!string.IsNullOrEmpty(PageToken))
            {
                url.Append("Chicago").Append(PageToken);
            }
            if (IsHidden.HasValue && IsHidden.Value)
            {
                url.Append("/");
            }
        }

        /// <summary>
        /// SetPoint and SetCoordinates write the same two properties, so whichever runs last wins.
        /// x always goes to CoordinateX and y to CoordinateY.
        /// </summary>
        public void SetPoint(Vector2 value)
        {
            CoordinateX = value.x;
            CoordinateY = value.y;
        }

        /// <summary>
        /// Virtual so a derived class can return its own value. The base always returns the same
        /// literal, as do the other string-returning virtual members below.
        /// </summary>
        public virtual string GetOperationName()
        {
            return "Add";
        }

        public void SetCoordinates(Vector2 value)
        {
            CoordinateX = value.x;
            CoordinateY = value.y;
        }
    }

    public partial class NearbySearchOptions : IPlacesQuery
    {
        /// <summary>
        /// Longitude and Latitude back every Vector2 member of this class. x is always Longitude
        /// and y is always Latitude.
        /// </summary>
        public double? Longitude;

        public double? Latitude;

        public int? Radius;

        public string Keyword;

        public string Display;

        public string Location;

        public int? MinPrice;

        public int? MaxPrice;

        public bool? OpenNow;

        public bool? SlashEnabled;

        /// <summary>
        /// The casts from double? to float throw InvalidOperationException when either coordinate
        /// is null. This getter and the other Vector2 getters therefore need both values set first.
        /// A set value narrows to float, and a double beyond float range becomes infinity.
        /// </summary>
        public Vector2 GetCenter()
        {
            return new Vector2((float)Longitude, (float)Latitude);
        }

        public Vector2 GetOrigin()
        {
            return new Vector2((float)Longitude, (float)Latitude);
        }

        /// <summary>
        /// Widening float to double keeps the float's binary value, not its decimal text. For
        /// example, new Vector2(13.4f, 52.5f) stores Longitude as 13.399999618530273 and Latitude
        /// as exactly 52.5. The Append methods then write that double, not 13.4.
        /// </summary>
        public void SetOrigin(Vector2 value)
        {
            Longitude = value.x;
            Latitude = value.y;
        }

        /// <summary>
        /// Every Append*Parameters method checks the same fields in the same order: coordinates,
        /// Radius, Keyword, Display, Location, MinPrice, MaxPrice, OpenNow, SlashEnabled. They
        /// differ only in the literal written before each value. None of them clears url or adds a
        /// leading separator, so the caller decides what precedes the first value.
        /// </summary>
        public virtual void AppendTextParameters(StringBuilder url)
        {
            // Both coordinates must be set or neither is written. Latitude is written before
            // Longitude, the reverse of the x/y order used by the Vector2 members. Numbers are
            // formatted with the current culture.
            if (Latitude.HasValue && Longitude.HasValue)
            {
                url.Append("text").Append(Latitude.Value).Append("wpt").Append(Longitude.Value);
            }
            if (Radius.HasValue)
            {
                url.Append("&name=").Append(Radius.Value);
            }
            // Keyword, Display and Location are skipped when null or empty, and are appended
            // without escaping.
            if (!string.IsNullOrEmpty(Keyword))
            {
                url.Append("_CurrM").Append(Keyword);
            }
            if (!string.IsNullOrEmpty(Display))
            {
                url.Append("f857").Append(Display);
            }
            if (!string.IsNullOrEmpty(Location))
            {
                url.Append("Drawings").Append(Location);
            }
            if (MinPrice.HasValue)
            {
                url.Append("radarsearch").Append(MinPrice.Value);
            }
            if (MaxPrice.HasValue)
            {
                url.Append("902").Append(MaxPrice.Value);
            }
            // OpenNow and SlashEnabled write only a literal and carry no value. false and null
            // both write nothing.
            if (OpenNow.HasValue && OpenNow.Value)
            {
                url.Append("customProviderURL");
            }
            if (SlashEnabled.HasValue && SlashEnabled.Value)
            {
                url.Append("_AESCTAA");
            }
        }

        public Vector2 Position
        {
            get
            {
                return new Vector2((float)Longitude, (float)Latitude);
            }
            set
            {
                Longitude = value.x;
                Latitude = value.y;
            }
        }

        /// <summary>
        /// SetSize, SetTileIndex, SetTileSize, SetOffset, SetAnchor, SetDimensions, SetViewport,
        /// SetDelta, SetPivot, SetExtent and SetCorner all overwrite Longitude and Latitude.
        /// Calling any one replaces the value set by another, and by SetOrigin or Position.
        /// </summary>
        public void SetSize(Vector2 value)
        {
            Longitude = value.x;
            Latitude = value.y;
        }

        public virtual void AppendRenderParameters(StringBuilder url)
        {
            if (Latitude.HasValue && Longitude.HasValue)
            {
                url.Append("_DELTAYp").Append(Latitude.Value).Append("polyline").Append(Longitude.Value);
            }
            if (Radius.HasValue)
            {
                url.Append("RainClassic").Append(Radius.Value);
            }
            if (!string.IsNullOrEmpty(Keyword))
            {
                url.Append("RGB").Append(Keyword);
            }
            if (!string.IsNullOrEmpty(Display))
            {
                url.Append(",").Append(Display);
            }
            if (!string.IsNullOrEmpty(Location))
            {
                url.Append("_InputTexture").Append(Location);
            }
            if (MinPrice.HasValue)
            {
                url.Append("Add").Append(MinPrice.Value);
            }
            if (MaxPrice.HasValue)
            {
                url.Append("&avoidAreas=").Append(MaxPrice.Value);
            }
            if (OpenNow.HasValue && OpenNow.Value)
            {
                url.Append("N");
            }
            if (SlashEnabled.HasValue && SlashEnabled.Value)
            {
                url.Append("<color=#ff8400>[AssetsManager] Start Init </color>");
            }
        }

        public virtual string GetTypeCode()
        {
            return "W";
        }

        public void SetTileIndex(Vector2 value)
        {
            Longitude = value.x;
            Latitude = value.y;
        }

        public virtual void AppendRadiusParameters(StringBuilder url)
        {
            if (Latitude.HasValue && Longitude.HasValue)
            {
                url.Append("graphicSettings.json").Append(Latitude.Value).Append(",").Append(Longitude.Value);
            }
            if (Radius.HasValue)
            {
                url.Append("&radius=").Append(Radius.Value);
            }
            if (!string.IsNullOrEmpty(Keyword))
            {
                url.Append("VideoPathRoot_").Append(Keyword);
            }
            if (!string.IsNullOrEmpty(Display))
            {
                url.Append("&display=").Append(Display);
            }
            if (!string.IsNullOrEmpty(Location))
            {
                url.Append("&location=").Append(Location);
            }
            if (MinPrice.HasValue)
            {
                url.Append("Failed to load the mod").Append(MinPrice.Value);
            }
            if (MaxPrice.HasValue)
            {
                url.Append("Satellite").Append(MaxPrice.Value);
            }
            if (OpenNow.HasValue && OpenNow.Value)
            {
                url.Append("precipitation");
            }
            if (SlashEnabled.HasValue && SlashEnabled.Value)
            {
                url.Append("!");
            }
        }

        public Vector2 GetTileSize()
        {
            return new Vector2((float)Longitude, (float)Latitude);
        }

        public void SetTileSize(Vector2 value)
        {
            Longitude = value.x;
            Latitude = value.y;
        }

        public virtual string GetFileExtension()
        {
            return ".jpg";
        }

        public void SetOffset(Vector2 value)
        {
            Longitude = value.x;
            Latitude = value.y;
        }

        public Vector2 GetOffset()
        {
            return new Vector2((float)Longitude, (float)Latitude);
        }

        public void SetAnchor(Vector2 value)
        {
            Longitude = value.x;
            Latitude = value.y;
        }

        public virtual string GetBlendMode()
        {
            return "standardblend";
        }

        public virtual void AppendStencilParameters(StringBuilder url)
        {
            if (Latitude.HasValue && Longitude.HasValue)
            {
                url.Append("1").Append(Latitude.Value).Append("Hello").Append(Longitude.Value);
            }
            if (Radius.HasValue)
            {
                url.Append("_StencilWriteMask").Append(Radius.Value);
            }
            if (!string.IsNullOrEmpty(Keyword))
            {
                url.Append("RopePoint").Append(Keyword);
            }
            if (!string.IsNullOrEmpty(Display))
            {
                url.Append("shippedHazardousGoods").Append(Display);
            }
            if (!string.IsNullOrEmpty(Location))
            {
                url.Append("_AEXCTAA").Append(Location);
            }
            if (MinPrice.HasValue)
            {
                url.Append(",").Append(MinPrice.Value);
            }
            if (MaxPrice.HasValue)
            {
                url.Append("Supports only one-dimensional and two-dimensional arrays.").Append(MaxPrice.Value);
            }
            if (OpenNow.HasValue && OpenNow.Value)
            {
                url.Append("d");
            }
            if (SlashEnabled.HasValue && SlashEnabled.Value)
            {
                url.Append("jpg");
            }
        }

        public void SetDimensions(Vector2 value)
        {
            Longitude = value.x;
            Latitude = value.y;
        }

        public virtual string GetModeKey()
        {
            return "&mode=";
        }

        public virtual void AppendRoutingParameters(StringBuilder url)
        {
            if (Latitude.HasValue && Longitude.HasValue)
            {
                url.Append("base").Append(Latitude.Value).Append("&transit_routing_preference=").Append(Longitude.Value);
            }
            if (Radius.HasValue)
            {
                url.Append("/CustomCache").Append(Radius.Value);
            }
            if (!string.IsNullOrEmpty(Keyword))
            {
                url.Append("//status").Append(Keyword);
            }
            if (!string.IsNullOrEmpty(Display))
            {
                url.Append("http://korona.geog.uni-heidelberg.de/tiles/{variant}/x={x}&y={y}&z={z}").Append(Display);
            }
            if (!string.IsNullOrEmpty(Location))
            {
                url.Append("Bounds").Append(Location);
            }
            if (MinPrice.HasValue)
            {
                url.Append("Application Streaming Assets Path: ").Append(MinPrice.Value);
            }
            if (MaxPrice.HasValue)
            {
                url.Append("You must use the Tileset control.").Append(MaxPrice.Value);
            }
            if (OpenNow.HasValue && OpenNow.Value)
            {
                url.Append("' does not exist in the mod");
            }
            if (SlashEnabled.HasValue && SlashEnabled.Value)
            {
                url.Append("_EdgeResponse");
            }
        }

        public void SetViewport(Vector2 value)
        {
            Longitude = value.x;
            Latitude = value.y;
        }

        public void SetDelta(Vector2 value)
        {
            Longitude = value.x;
            Latitude = value.y;
        }

        public virtual void AppendFocusParameters(StringBuilder url)
        {
            if (Latitude.HasValue && Longitude.HasValue)
            {
                url.Append("------------------------------").Append(Latitude.Value).Append("x").Append(Longitude.Value);
            }
            if (Radius.HasValue)
            {
                url.Append("rectangle(").Append(Radius.Value);
            }
            if (!string.IsNullOrEmpty(Keyword))
            {
                url.Append("&focus=").Append(Keyword);
            }
            if (!string.IsNullOrEmpty(Display))
            {
                url.Append("_CurrM").Append(Display);
            }
            if (!string.IsNullOrEmpty(Location))
            {
                url.Append("Group. Count: ").Append(Location);
            }
            if (MinPrice.HasValue)
            {
                url.Append("&query=").Append(MinPrice.Value);
            }
            if (MaxPrice.HasValue)
            {
                url.Append("High Quality").Append(MaxPrice.Value);
            }
            if (OpenNow.HasValue && OpenNow.Value)
            {
                url.Append(",");
            }
            if (SlashEnabled.HasValue && SlashEnabled.Value)
            {
                url.Append(";park:");
            }
        }

        public virtual void AppendImageParameters(StringBuilder url)
        {
            if (Latitude.HasValue && Longitude.HasValue)
            {
                url.Append("Image Files").Append(Latitude.Value).Append("&size=").Append(Longitude.Value);
            }
            if (Radius.HasValue)
            {
                url.Append("Unrecognized token at index").Append(Radius.Value);
            }
            if (!string.IsNullOrEmpty(Keyword))
            {
                url.Append(",").Append(Keyword);
            }
            if (!string.IsNullOrEmpty(Display))
            {
                url.Append("WorldTerrain").Append(Display);
            }
            if (!string.IsNullOrEmpty(Location))
            {
                url.Append("Marker 2").Append(Location);
            }
            if (MinPrice.HasValue)
            {
                url.Append("https://overpass.nchc.org.tw/api/interpreter?data=").Append(MinPrice.Value);
            }
            if (MaxPrice.HasValue)
            {
                url.Append("&length=").Append(MaxPrice.Value);
            }
            if (OpenNow.HasValue && OpenNow.Value)
            {
                url.Append("NatGeoWorldMap");
            }
            if (SlashEnabled.HasValue && SlashEnabled.Value)
            {
                url.Append("it2 > 1000");
            }
        }

        /// <summary>
        /// The parameters share the names of the Position and Radius members, so the this.
        /// qualifier is what makes the assignments reach the members rather than the parameters. An
        /// instance built here starts with both coordinates and Radius set, and every other field
        /// null.
        /// </summary>
        public NearbySearchOptions(Vector2 Position, int Radius)
        {
            // Going through the Position setter stores x as Longitude and y as Latitude. The float
            // components are widened to double as in SetOrigin.
            this.Position = Position;
            this.Radius = Radius;
        }

        public void SetPivot(Vector2 value)
        {
            Longitude = value.x;
            Latitude = value.y;
        }

        public Vector2 GetPivot()
        {
            return new Vector2((float)Longitude, (float)Latitude);
        }

        public virtual string GetLayerKey()
        {
            return "lx";
        }

        public virtual string GetPathSeparator()
        {
            return "/";
        }

        public virtual void AppendSpatialParameters(StringBuilder url)
        {
            if (Latitude.HasValue && Longitude.HasValue)
            {
                url.Append("x").Append(Latitude.Value).Append("2D").Append(Longitude.Value);
            }
            if (Radius.HasValue)
            {
                url.Append("name").Append(Radius.Value);
            }
            if (!string.IsNullOrEmpty(Keyword))
            {
                url.Append("TonerLines").Append(Keyword);
            }
            if (!string.IsNullOrEmpty(Display))
            {
                url.Append("text").Append(Display);
            }
            if (!string.IsNullOrEmpty(Location))
            {
                url.Append("//").Append(Location);
            }
            if (MinPrice.HasValue)
            {
                url.Append("\"avoid_borders\":\"").Append(MinPrice.Value);
            }
            if (MaxPrice.HasValue)
            {
                url.Append("&focus.point.lon=").Append(MaxPrice.Value);
            }
            if (OpenNow.HasValue && OpenNow.Value)
            {
                url.Append("_PrevVP");
            }
            if (SlashEnabled.HasValue && SlashEnabled.Value)
            {
                url.Append("extensions");
            }
        }

        public Vector2 GetExtent()
        {
            return new Vector2((float)Longitude, (float)Latitude);
        }

        public void SetExtent(Vector2 value)
        {
            Longitude = value.x;
            Latitude = value.y;
        }

        public Vector2 GetCorner()
        {
            return new Vector2((float)Longitude, (float)Latitude);
        }

        public virtual string GetAuthLabel()
        {
            return "Access Token";
        }

        public virtual string GetAnonymousLabel()
        {
            return "Anonymous";
        }

        public void SetCorner(Vector2 value)
        {
            Longitude = value.x;
            Latitude = value.y;
        }

        public virtual void AppendSatelliteParameters(StringBuilder url)
        {
            if (Latitude.HasValue && Longitude.HasValue)
            {
                url.Append("google.satellite").Append(Latitude.Value).Append(",").Append(Longitude.Value);
            }
            if (Radius.HasValue)
            {
                url.Append("Open File").Append(Radius.Value);
            }
            if (!string.IsNullOrEmpty(Keyword))
            {
                url.Append("marker1").Append(Keyword);
            }
            if (!string.IsNullOrEmpty(Display))
            {
                url.Append("}, Short name: {").Append(Display);
            }
            if (!string.IsNullOrEmpty(Location))
            {
                url.Append("DE").Append(Location);
            }
            if (MinPrice.HasValue)
            {
                url.Append("HasValue").Append(MinPrice.Value);
            }
            if (MaxPrice.HasValue)
            {
                url.Append("Unknown type of points. Must be IEnumerable<double>, IEnumerable<float> or IEnumerable<Vector2>.").Append(MaxPrice.Value);
            }
            if (OpenNow.HasValue && OpenNow.Value)
            {
                url.Append("OpenMapSurfer");
            }
            if (SlashEnabled.HasValue && SlashEnabled.Value)
            {
                url.Append(",");
            }
        }

        public virtual void AppendZoomParameters(StringBuilder url)
        {
            if (Latitude.HasValue && Longitude.HasValue)
            {
                url.Append("domain").Append(Latitude.Value).Append("Z").Append(Longitude.Value);
            }
            if (Radius.HasValue)
            {
                url.Append("trk").Append(Radius.Value);
            }
            if (!string.IsNullOrEmpty(Keyword))
            {
                url.Append("_StencilWriteMask").Append(Keyword);
            }
            if (!string.IsNullOrEmpty(Display))
            {
                url.Append(",\"ymax\":").Append(Display);
            }
            if (!string.IsNullOrEmpty(Location))
            {
                url.Append("viewportsexport").Append(Location);
            }
            if (MinPrice.HasValue)
            {
                url.Append("trk").Append(MinPrice.Value);
            }
            if (MaxPrice.HasValue)
            {
                url.Append("_Corner").Append(MaxPrice.Value);
            }
            if (OpenNow.HasValue && OpenNow.Value)
            {
                url.Append("Open File Multiple");
            }
            if (SlashEnabled.HasValue && SlashEnabled.Value)
            {
                url.Append("https://m{rnd0-4}.mapserver.mapy.cz/{variant}/{zoom}-{x}-{y}");
            }
        }

        public virtual void AppendLanguageParameters(StringBuilder url)
        {
            if (Latitude.HasValue && Longitude.HasValue)
            {
                // With both coordinates set, the latitude text is appended right after whatever
                // url already ends with.
                url.Append("").Append(Latitude.Value).Append("&lang=").Append(Longitude.Value);
            }
            if (Radius.HasValue)
            {
                url.Append("Save File").Append(Radius.Value);
            }
            if (!string.IsNullOrEmpty(Keyword))
            {
                url.Append("transit_mode").Append(Keyword);
            }
            if (!string.IsNullOrEmpty(Display))
            {
                url.Append("videorender").Append(Display);
            }
            if (!string.IsNullOrEmpty(Location))
            {
                url.Append("https://t{rnd0-4}.ssl.ak.dynamic.tiles.virtualearth.net/comp/ch/{quad}?mkt={lng}&it=A,G,L,LA&og=30&n=z").Append(Location);
            }
            if (MinPrice.HasValue)
            {
                url.Append("").Append(MinPrice.Value);
            }
            if (MaxPrice.HasValue)
            {
                url.Append("X2").Append(MaxPrice.Value);
            }
            if (OpenNow.HasValue && OpenNow.Value)
            {
                url.Append("&samp=");
            }
            if (SlashEnabled.HasValue && SlashEnabled.Value)
            {
                url.Append("Failed to load mod: {0}, ({1})");
            }
        }

        /// <summary>
        /// Unlike the other methods, this one writes Keyword after the minimum-price literal, while
        /// MinPrice itself follows a different literal.
        /// </summary>
        public virtual void AppendPriceParameters(StringBuilder url)
        {
            if (Latitude.HasValue && Longitude.HasValue)
            {
                url.Append("Supports only one-dimensional and two-dimensional arrays.").Append(Latitude.Value).Append("=").Append(Longitude.Value);
            }
            if (Radius.HasValue)
            {
                url.Append("_GPUIRender_").Append(Radius.Value);
            }
            if (!string.IsNullOrEmpty(Keyword))
            {
                url.Append("&minprice=").Append(Keyword);
            }
            if (!string.IsNullOrEmpty(Display))
            {
                url.Append("_AlphaCutoffEnable").Append(Display);
            }
            if (!string.IsNullOrEmpty(Location))
            {
                url.Append("Distance: ").Append(Location);
            }
            if (MinPrice.HasValue)
            {
                url.Append("(").Append(MinPrice.Value);
            }
            if (MaxPrice.HasValue)
            {
                url.Append("http://sylara.com/products/online-maps").Append(MaxPrice.Value);
            }
            if (OpenNow.HasValue && OpenNow.Value)
            {
                url.Append(",");
            }
            if (SlashEnabled.HasValue && SlashEnabled.Value)
            {
                url.Append("metadata");
            }
        }

        public virtual string GetSeparator()
        {
            return ",";
        }

        public Vector2 GetScreenPoint()
        {
            return new Vector2((float)Longitude, (float)Latitude);
        }
    }
}
