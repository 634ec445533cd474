/*
 * Builds GeocodeResource requests from a key plus a query object, and turns XML responses into
 * arrays of PlaceResult3. The factory methods that take loose arguments fill a
 * NearbySearchOptions, TextSearchOptions or ForwardGeocodeQuery. They copy only the arguments that
 * differ from their sentinel (-1, false or default Vector2), so unset fields keep their defaults.
 * The other factories pass an already built query straight to the constructor. Each parser loads
 * the XML, compares a status child with an expected literal, reads a page token, then wraps each
 * selected node in a PlaceResult3. Any exception is logged and yields null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using UnityEngine;

public partial class GeocodeResource : RequestBase
{
    /// <summary>
    /// Returns null when the status check fails or anything throws. Otherwise it returns an array
    /// with one entry per enumerated node, which may be empty.
    /// </summary>
    public static PlaceResult3[] ParseLinks(string response, out string nextPageToken)
    {
        // Cleared first so the out parameter is defined on every path, including the early return
        // and the catch.
        nextPageToken = null;
        try
        {
            XmlNodeWrapper f = XmlNodeWrapper.ParseXmlOrEmpty(response);
            // Any status text other than the expected literal ends the parse here, with
            // nextPageToken still null.
            if (f.SelectChild<string>("linkAttributes", (XmlNamespaceManager)null) != "accesstoken")
                return null;
            // Read only after the status passes. If a later step throws, this value stays in
            // nextPageToken even though the method returns null.
            nextPageToken = f.SelectChild<string>("_PrevM", (XmlNamespaceManager)null);

            XmlElementList nodes = f.SelectNodeListAlt("000000", null);
            // The count is only a capacity hint. The loop below decides how many results are
            // added.
            List<PlaceResult3> results = new List<PlaceResult3>(nodes.CountOrZero1());
            IEnumerator enumerator = nodes.EnumerateFromSecond6();
            // The finally block disposes the enumerator even when a PlaceResult3 constructor
            // throws partway through. That exception then reaches the outer catch, which drops the
            // partial list.
            try
            {
                while (enumerator.MoveNext())
                    results.Add(new PlaceResult3((XmlNodeWrapper)enumerator.Current));
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }

            return results.ToArray();
        }
        catch (Exception ex)
        {
            // Logs the message and stack trace joined by a literal, then falls through to the
            // final return null.
            Debug.Log($"{ex.Message}Car{ex.StackTrace}");
        }

        return null;
    }

    /// <summary>
    /// The position and radius always go to the constructor. A price of -1 or openNow false leaves
    /// that option untouched, and any other value sets it. For example, maxPrice: 3 sets MaxPrice
    /// to 3 and leaves MinPrice and OpenNow as the constructor left them. Keyword, display and
    /// location are assigned as given, null included.
    /// </summary>
    public static GeocodeResource CreateCoordinate(Vector2 position, int radius, string key, string keyword = null, string display = null, string location = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
    {
        NearbySearchOptions options = new NearbySearchOptions(position, radius) { Keyword = keyword, Display = display, Location = location };
        if (minPrice != -1)
            options.MinPrice = minPrice;
        if (maxPrice != -1)
            options.MaxPrice = maxPrice;
        if (openNow)
            options.OpenNow = true;
        return new GeocodeResource(key, options);
    }

    /// <summary>
    /// Same contract as ParseLinks: null on a status mismatch or exception, an array otherwise. It
    /// uses ParseXml and its own child names and node selector.
    /// </summary>
    public static PlaceResult3[] ParseModEntries(string response, out string nextPageToken)
    {
        nextPageToken = null;
        try
        {
            XmlNodeWrapper f = XmlNodeWrapper.ParseXml(response);
            if (f.SelectChild<string>("Paris", (XmlNamespaceManager)null) != "deg+min")
                return null;
            nextPageToken = f.SelectChild<string>("There are no mods installed in the mod directory", (XmlNamespaceManager)null);

            XmlElementList nodes = f.SelectNodeListAlt("&client=", null);
            List<PlaceResult3> results = new List<PlaceResult3>(nodes.CountOrZero6());
            IEnumerator enumerator = nodes.EnumerateFromSecond9();
            try
            {
                while (enumerator.MoveNext())
                    results.Add(new PlaceResult3((XmlNodeWrapper)enumerator.Current));
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }

            return results.ToArray();
        }
        catch (Exception ex)
        {
            Debug.Log($"{ex.Message}time{ex.StackTrace}");
        }

        return null;
    }

    /// <summary>
    /// Applies no defaults. The caller's query reaches the constructor as passed.
    /// </summary>
    public static GeocodeResource CreatePositioned(string key, ForwardGeocodeQuery query)
    {
        return new GeocodeResource(key, query);
    }

    /// <summary>
    /// A position equal to default(Vector2), that is (0,0), counts as "not given", so an origin at
    /// exactly (0,0) cannot be set through this method. The origin is applied through SetOrigin2.
    /// Radius, ellipsoidId and code use -1 as their "not given" sentinel.
    /// </summary>
    public static GeocodeResource CreateKeyed(string primaryText, string key, Vector2 position = default, int radius = -1, string channel = null, string suffix = null, int ellipsoidId = -1, int code = -1, bool enabled = false)
    {
        TextSearchOptions options = new TextSearchOptions(primaryText) { Channel = channel, Suffix = suffix };
        if (position != default(Vector2))
            options.SetOrigin2(position);
        if (radius != -1)
            options.Radius = radius;
        if (ellipsoidId != -1)
            options.EllipsoidId = ellipsoidId;
        if (code != -1)
            options.Code = code;
        if (enabled)
            options.Enabled = true;
        return new GeocodeResource(key, options);
    }

    public static GeocodeResource CreateFromCoordinate(string key, NearbySearchOptions query)
    {
        return new GeocodeResource(key, query);
    }

    public static GeocodeResource CreateFromPositioned(string key, ForwardGeocodeQuery query)
    {
        return new GeocodeResource(key, query);
    }

    public static GeocodeResource WrapPositioned(string key, ForwardGeocodeQuery query)
    {
        return new GeocodeResource(key, query);
    }

    /// <summary>
    /// Takes the same arguments and sentinels as CreateKeyed. The one difference is that a
    /// non-default position is assigned to the Position property instead of going through
    /// SetOrigin2.
    /// </summary>
    public static GeocodeResource CreateKeyedWithCenter(string primaryText, string key, Vector2 position = default, int radius = -1, string channel = null, string suffix = null, int ellipsoidId = -1, int code = -1, bool enabled = false)
    {
        TextSearchOptions options = new TextSearchOptions(primaryText) { Channel = channel, Suffix = suffix };
        if (position != default(Vector2))
            options.Position = position;
        if (radius != -1)
            options.Radius = radius;
        if (ellipsoidId != -1)
            options.EllipsoidId = ellipsoidId;
        if (code != -1)
            options.Code = code;
        if (enabled)
            options.Enabled = true;
        return new GeocodeResource(key, options);
    }

    /// <summary>
    /// Builds the same options as CreateCoordinate from the same arguments and sentinels.
    /// </summary>
    public static GeocodeResource CreateCoordinateDefault(Vector2 position, int radius, string key, string keyword = null, string display = null, string location = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
    {
        NearbySearchOptions options = new NearbySearchOptions(position, radius) { Keyword = keyword, Display = display, Location = location };
        if (minPrice != -1)
            options.MinPrice = minPrice;
        if (maxPrice != -1)
            options.MaxPrice = maxPrice;
        if (openNow)
            options.OpenNow = true;
        return new GeocodeResource(key, options);
    }

    /// <summary>
    /// Another copy of the CreateCoordinate logic. The price sentinels are -1, and openNow is only
    /// written when true.
    /// </summary>
    public static GeocodeResource CreateCoordinateAlt(Vector2 position, int radius, string key, string keyword = null, string display = null, string location = null, int minPrice = -1, int maxPrice = -1, bool openNow = false)
    {
        NearbySearchOptions options = new NearbySearchOptions(position, radius) { Keyword = keyword, Display = display, Location = location };
        if (minPrice != -1)
            options.MinPrice = minPrice;
        if (maxPrice != -1)
            options.MaxPrice = maxPrice;
        if (openNow)
            options.OpenNow = true;
        return new GeocodeResource(key, options);
    }

    public static GeocodeResource WrapCoordinate(string key, NearbySearchOptions query)
    {
        return new GeocodeResource(key, query);
    }

    public static GeocodeResource BuildCoordinate(string key, NearbySearchOptions query)
    {
        return new GeocodeResource(key, query);
    }

    public static GeocodeResource BuildPositioned(string key, ForwardGeocodeQuery query)
    {
        return new GeocodeResource(key, query);
    }

    /// <summary>
    /// Delegates to TryParseItemsByRequestId, not ParseLinks, and discards the page token it
    /// produces.
    /// </summary>
    public static PlaceResult3[] ParseLinksSimple(string response)
    {
        string nextPageToken;
        return TryParseItemsByRequestId(response, out nextPageToken);
    }

    public static GeocodeResource BuildKeyed(string key, TextSearchOptions query)
    {
        return new GeocodeResource(key, query);
    }

    public static GeocodeResource BuildCoordinateAlt(string key, NearbySearchOptions query)
    {
        return new GeocodeResource(key, query);
    }

    public static GeocodeResource BuildCoordinateNamed(string key, NearbySearchOptions query)
    {
        return new GeocodeResource(key, query);
    }

    /// <summary>
    /// Same result as ParseModEntries, minus the page token. Callers cannot tell a status mismatch
    /// from an exception, since both give null.
    /// </summary>
    public static PlaceResult3[] ParseModEntriesSimple(string response)
    {
        string nextPageToken;
        return ParseModEntries(response, out nextPageToken);
    }

    /// <summary>
    /// The position and index go to the ForwardGeocodeQuery constructor. Level and maxPrice use -1
    /// as "not given", and enabled is written only when true. Floor is set only when the argument
    /// differs from the enum's zero value, so passing that value leaves Floor null.
    /// </summary>
    public static GeocodeResource CreatePositionedWithProminence(Vector2 position, int index, string key, string dataFilter = null, string name = null, string description = null, int level = -1, int maxPrice = -1, bool enabled = false, LabelProminence floor = LabelProminence.prominence)
    {
        ForwardGeocodeQuery query = new ForwardGeocodeQuery(position, index) { DataFilter = dataFilter, Name = name, Description = description };
        if (level != -1)
            query.Level = level;
        if (maxPrice != -1)
            query.MaxPrice = maxPrice;
        if (enabled)
            query.Enabled = true;
        if (floor != default(LabelProminence))
            query.Floor = floor;
        return new GeocodeResource(key, query);
    }

    /// <summary>
    /// Delegates to ParseStatusPage and drops the page token.
    /// </summary>
    public static PlaceResult3[] ParseModNames(string response)
    {
        string nextPageToken;
        return ParseStatusPage(response, out nextPageToken);
    }

    public static GeocodeResource BuildPositionedAlt(string key, ForwardGeocodeQuery query)
    {
        return new GeocodeResource(key, query);
    }

    public static GeocodeResource BuildKeyedAlt(string key, TextSearchOptions query)
    {
        return new GeocodeResource(key, query);
    }

    /// <summary>
    /// Follows the same parse pattern, but selects nodes with SelectNodes3 and sizes the list
    /// through CountOrOne2. It returns null on a status mismatch or any exception.
    /// </summary>
    public static PlaceResult3[] ParseTileLinks(string response, out string nextPageToken)
    {
        nextPageToken = null;
        try
        {
            XmlNodeWrapper f = XmlNodeWrapper.ParseXml(response);
            if (f.SelectChild<string>("_ZTestGBuffer", (XmlNamespaceManager)null) != "/Mods")
                return null;
            nextPageToken = f.SelectChild<string>("Center", (XmlNamespaceManager)null);

            XmlElementList nodes = f.SelectNodes3(",", null);
            List<PlaceResult3> results = new List<PlaceResult3>(nodes.CountOrOne2());
            IEnumerator enumerator = nodes.EnumerateFromSecond3();
            try
            {
                while (enumerator.MoveNext())
                    results.Add(new PlaceResult3((XmlNodeWrapper)enumerator.Current));
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }

            return results.ToArray();
        }
        catch (Exception ex)
        {
            Debug.Log($"{ex.Message}Mod Loaded: {{0}}{ex.StackTrace}");
        }

        return null;
    }

    /// <summary>
    /// Same pattern again, parsing with ParseXmlOrEmpty and selecting nodes with
    /// SelectNodeCollection. The out token is null unless the status check passes.
    /// </summary>
    public static PlaceResult3[] ParseMeshLinks(string response, out string nextPageToken)
    {
        nextPageToken = null;
        try
        {
            XmlNodeWrapper f = XmlNodeWrapper.ParseXmlOrEmpty(response);
            if (f.SelectChild<string>(",\"xmin\":", (XmlNamespaceManager)null) != "\n")
                return null;
            nextPageToken = f.SelectChild<string>("Overlay Mesh", (XmlNamespaceManager)null);

            XmlElementList nodes = f.SelectNodeCollection("Directional Light (Forward)", null);
            List<PlaceResult3> results = new List<PlaceResult3>(nodes.CountOrZero10());
            IEnumerator enumerator = nodes.EnumerateFromSecond2();
            try
            {
                while (enumerator.MoveNext())
                    results.Add(new PlaceResult3((XmlNodeWrapper)enumerator.Current));
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }

            return results.ToArray();
        }
        catch (Exception ex)
        {
            Debug.Log($"{ex.Message},{ex.StackTrace}");
        }

        return null;
    }

    public static GeocodeResource BuildCoordinateLast(string key, NearbySearchOptions query)
    {
        return new GeocodeResource(key, query);
    }

    /// <summary>
    /// Contract shared by the query types: each subclass supplies a parameter name and writes
    /// itself into a StringBuilder through AppendTo.
    /// </summary>
    public abstract class IPlacesQuery
    {
        public abstract string ParameterName { get; }

        public abstract void AppendTo(StringBuilder builder);
    }

    public partial class ForwardGeocodeQuery : IPlacesQuery
    {
        /// <summary>
        /// Always set together by the Vector2 setters, which widen float to double. For example,
        /// SetPosition(new Vector2(12.5f, 48.25f)) stores 12.5 and 48.25 exactly.
        /// </summary>
        public double? CoordinateX;
        public double? CoordinateY;
        /// <summary>
        /// Each nullable or string field below is left out of the Append* output while it is null
        /// (or empty, for strings).
        /// </summary>
        public int? Index;
        public string DataFilter;
        public string Name;
        public string Description;
        public int? Level;
        public int? MaxPrice;
        public bool? Enabled;
        public LabelProminence? Floor;
        public string PageToken;
        public bool? Flag;

        /// <summary>
        /// Each virtual string method here returns a fixed literal that a subclass can override.
        /// </summary>
        public virtual string ClickPrefix()
        {
            return "click: ";
        }

        /// <summary>
        /// SetCenter2, SetLocation and SetAnchor2 below do exactly the same as this setter.
        /// </summary>
        public void SetPosition(Vector2 value)
        {
            CoordinateX = value.x;
            CoordinateY = value.y;
        }

        public virtual string RequestIdPrefix()
        {
            return "&requestId=";
        }

        /// <summary>
        /// Appends in a fixed order, coordinates first and Y before X, and only for fields that
        /// have a value. With X 12.5 and Y 48.25, the first append writes a literal, then 48.25,
        /// ":" and 12.5. Enabled writes only a literal whenever it has a value, so true and false
        /// give the same text. Flag writes only when true. PageToken is the one value passed
        /// through WebResourceLoader.EscapeUrlName; the others are appended as they are.
        /// </summary>
        public virtual void AppendParameters(StringBuilder builder)
        {
            if (CoordinateY.HasValue && CoordinateX.HasValue)
                builder.Append("AnonymousType").Append(CoordinateY.Value).Append(":").Append(CoordinateX.Value);
            if (Index.HasValue)
                builder.Append("Origin must be string, Vector2 or OnlineMapsVector2d.").Append(Index.Value);
            if (!string.IsNullOrEmpty(DataFilter))
                builder.Append("data").Append(DataFilter);
            if (!string.IsNullOrEmpty(Name))
                builder.Append("extensions").Append(Name);
            if (!string.IsNullOrEmpty(Description))
                builder.Append("&generalizationtolerances=").Append(Description);
            if (Level.HasValue)
                builder.Append("_DISABLE_SSR_TRANSPARENT").Append(Level.Value);
            if (MaxPrice.HasValue)
                builder.Append("blue").Append(MaxPrice.Value);
            if (Enabled.HasValue)
                builder.Append("&latlng=");
            if (Floor.HasValue)
                builder.Append("CarBone").Append(Floor.Value);
            if (!string.IsNullOrEmpty(PageToken))
                builder.Append(",").Append(WebResourceLoader.EscapeUrlName(PageToken));
            if (Flag.HasValue && Flag.Value)
                builder.Append("Reached end of string unexpectedly");
        }

        /// <summary>
        /// Reading .Value throws InvalidOperationException if either coordinate is null. The cast
        /// back to float can lose precision for values set directly as doubles.
        /// </summary>
        public Vector2 GetPosition()
        {
            return new Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        /// <summary>
        /// Returns a fixed style literal and can be overridden like the other virtual string
        /// methods.
        /// </summary>
        public virtual string MapStyle()
        {
            return "normal.day.mobile";
        }

        public void SetCenter2(Vector2 value)
        {
            CoordinateX = value.x;
            CoordinateY = value.y;
        }

        /// <summary>
        /// Identical to GetPosition, including the exception when a coordinate is unset.
        /// </summary>
        public Vector2 GetCenter2()
        {
            return new Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        /// <summary>
        /// Uses the same field order and presence rules as AppendParameters, with different
        /// literals. Here Y and X are separated by a literal, and PageToken goes through
        /// EscapeUrlSegment. Enabled again emits a literal whenever it has any value, and Flag only
        /// when true.
        /// </summary>
        public virtual void AppendDetails(StringBuilder builder)
        {
            if (CoordinateY.HasValue && CoordinateX.HasValue)
                builder.Append("_RenderPath").Append(CoordinateY.Value).Append("https://overpass-api.de/api/interpreter?data=").Append(CoordinateX.Value);
            if (Index.HasValue)
                builder.Append("Moon").Append(Index.Value);
            if (!string.IsNullOrEmpty(DataFilter))
                builder.Append("Hidden/Shader/TALSARIX_Lighting").Append(DataFilter);
            if (!string.IsNullOrEmpty(Name))
                builder.Append("basetile").Append(Name);
            if (!string.IsNullOrEmpty(Description))
                builder.Append(",\"units\":\"").Append(Description);
            if (Level.HasValue)
                builder.Append("defaultScale").Append(Level.Value);
            if (MaxPrice.HasValue)
                builder.Append("marker3DPrefab").Append(MaxPrice.Value);
            if (Enabled.HasValue)
                builder.Append("A");
            if (Floor.HasValue)
                builder.Append("&floor=").Append(Floor.Value);
            if (!string.IsNullOrEmpty(PageToken))
                builder.Append("&zagatselected").Append(WebResourceLoader.EscapeUrlSegment(PageToken));
            if (Flag.HasValue && Flag.Value)
                builder.Append(",");
        }

        /// <summary>
        /// GetBounds, GetOffset2, GetLocation2, GetAnchor2, GetOrigin and GetSize2 all return the
        /// stored coordinates as (X, Y), the same as GetPosition.
        /// </summary>
        public Vector2 GetBounds()
        {
            return new Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        public Vector2 GetOffset2()
        {
            return new Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        public virtual string ErrorText()
        {
            return "Error";
        }

        public virtual string BoundaryPrefix()
        {
            return "&boundary.gid=";
        }

        public virtual string DefaultColor()
        {
            return "white";
        }

        /// <summary>
        /// Fixed message text, returned as is. Subclasses may override it.
        /// </summary>
        public virtual string MissingKeyMessage()
        {
            return "Please enter Map / Key Manager / Google Maps";
        }

        public void SetLocation(Vector2 value)
        {
            CoordinateX = value.x;
            CoordinateY = value.y;
        }

        public void SetAnchor2(Vector2 value)
        {
            CoordinateX = value.x;
            CoordinateY = value.y;
        }

        /// <summary>
        /// A third serialization of the same fields, in the same order and under the same presence
        /// rules. PageToken is escaped with EscapeUrlParam, Enabled emits its literal for either
        /// value, and Flag only when true.
        /// </summary>
        public virtual void AppendExtras(StringBuilder builder)
        {
            if (CoordinateY.HasValue && CoordinateX.HasValue)
                builder.Append("marker3DPrefab").Append(CoordinateY.Value).Append("dgpsid").Append(CoordinateX.Value);
            if (Index.HasValue)
                builder.Append("metadata").Append(Index.Value);
            if (!string.IsNullOrEmpty(DataFilter))
                builder.Append("myField").Append(DataFilter);
            if (!string.IsNullOrEmpty(Name))
                builder.Append("Loading Progress = {0}").Append(Name);
            if (!string.IsNullOrEmpty(Description))
                builder.Append("gray").Append(Description);
            if (Level.HasValue)
                builder.Append(",").Append(Level.Value);
            if (MaxPrice.HasValue)
                builder.Append("' does not exist in the mod").Append(MaxPrice.Value);
            if (Enabled.HasValue)
                builder.Append("cmt");
            if (Floor.HasValue)
                builder.Append("&radius=").Append(Floor.Value);
            if (!string.IsNullOrEmpty(PageToken))
                builder.Append("Satellite").Append(WebResourceLoader.EscapeUrlParam(PageToken));
            if (Flag.HasValue && Flag.Value)
                builder.Append("No result");
        }

        public Vector2 GetLocation2()
        {
            return new Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        public Vector2 GetAnchor2()
        {
            return new Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        /// <summary>
        /// Like the other getters, this throws if SetPosition or one of its twins has not assigned
        /// both coordinates.
        /// </summary>
        public Vector2 GetOrigin()
        {
            return new Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        public Vector2 GetSize2()
        {
            return new Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }
    }
}
