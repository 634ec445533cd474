using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

  public partial class GpxDocument
{
    /// <summary>
    /// Serialises the node built by BuildStyleNode through GetOuterXmlText and returns that text as
    /// it is, so documents whose nodes serialise identically get the same key; being virtual, a
    /// subclass can supply another key without changing the builder.
    /// </summary>
    public virtual string CacheKey()
    {
        return BuildStyleNode().GetOuterXmlText();
    }
    /// <summary>
    /// Builds a node from the document's state in a fixed order: the two attributes, then the
    /// metadata child, then one child per ControlParamList, ElevationParamList and DepthTestList
    /// entry, then Extensions. A null member is skipped rather than written empty, and an empty
    /// list adds no children.
    /// </summary>
    public XmlNodeWrapper BuildCacheQuery()
    {
        var tile = new XmlNodeWrapper(";dirtRoad:");
        // Resolution and Creator are written before any child, so they sit on the root whichever
        // optional parts are present.
        tile.SetAttributeValue("cache", Resolution);
        tile.SetAttribute("User ID", Creator);
        // The metadata object writes itself into a freshly added child element; this method only
        // decides whether that child exists.
        if (DocumentMetadata != null) DocumentMetadata.WriteResolved(tile.AddChildElement("digitalglobe.satellite"));
        // Every list entry gets its own newly added child element, so a list of three entries
        // produces three sibling children in list order.
        if (ControlParamList != null)
            foreach (var i in ControlParamList)
                i.AppendDataParameters(tile.AddChildElement("_ControlParams"));
        if (ElevationParamList != null)
            foreach (var i in ElevationParamList)
                i.AppendImageryQuery(tile.AddChildElement("Z"));
        if (DepthTestList != null)
            foreach (var i in DepthTestList)
                i.AppendTrackQuery(tile.AddChildElement("_ZTestGBuffer"));
        // Extensions is attached after all generated children, so it comes last in the output.
        if (Extensions != null) tile.AppendWrapperElement(Extensions);
        return tile;
    }
    /// <summary>
    /// Unlike the other keys, this one serialises BuildElevationQuery's node through
    /// GetOuterXmlRaw.
    /// </summary>
    public virtual string ElevationKey()
    {
        return BuildElevationQuery().GetOuterXmlRaw();
    }
    /// <summary>
    /// Same assembly order as BuildCacheQuery. Here the attributes go through SetAttributeText and
    /// the metadata through WriteProjected. The metadata and track children are added with AddChild
    /// instead of AddChildElement, and Extensions with AppendWrapperChild.
    /// </summary>
    public XmlNodeWrapper BuildCommaQuery()
    {
        var tile = new XmlNodeWrapper("by");
        tile.SetAttributeText("", Resolution);
        tile.SetAttributeText("", Creator);
        if (DocumentMetadata != null) DocumentMetadata.WriteProjected(tile.AddChild(","));
        if (ControlParamList != null)
            foreach (var i in ControlParamList)
                i.AppendDataParameters(tile.AddChildElement("General"));
        if (ElevationParamList != null)
            foreach (var i in ElevationParamList)
                i.AppendPlacesQuery(tile.AddChildElement("Angle: "));
        if (DepthTestList != null)
            foreach (var i in DepthTestList)
                i.WriteDayStyle(tile.AddChild("vn "));
        if (Extensions != null) tile.AppendWrapperChild(Extensions);
        return tile;
    }
    /// <summary>
    /// Key taken from BuildFixQuery's node via GetOuterXml.
    /// </summary>
    public virtual string FixKey()
    {
        return BuildFixQuery().GetOuterXml();
    }
    /// <summary>
    /// PathKey and AimKey follow the same pattern over BuildDistortionNode and
    /// BuildLocalizationNode; they differ only in which serialiser call they use.
    /// </summary>
    public virtual string PathKey()
    {
        return BuildDistortionNode().GetOuterXml();
    }
    public virtual string AimKey()
    {
        return BuildLocalizationNode().GetOuterXmlText();
    }
    /// <summary>
    /// Runs the parameterless constructor first, so the two assignments below override anything it
    /// sets for these members; resolution falls back to "1.1" when the caller omits it.
    /// </summary>
    public GpxDocument(string creator, string resolution = "1.1") : this()
            {
    this.Creator = creator;
    this.Resolution = resolution;
  }public XmlNodeWrapper BuildElevationQuery()
    {
        // Keeps BuildCacheQuery's order of attributes, metadata, the three lists and Extensions,
        // but writes each part with a different call: WriteZoomed for the metadata, and
        // WritePointParameters, AppendCacheQuery and AppendMetadataQuery for the list entries.
        var tile = new XmlNodeWrapper("Aim_{0}");
        tile.SetAttributeValue("Weather Fog", Resolution);
        tile.SetAttribute("rtmask", Creator);
        if (DocumentMetadata != null) DocumentMetadata.WriteZoomed(tile.AddChildElement("https://sampleserver4.arcgisonline.com/ArcGIS/rest/services/Elevation/ESRI_Elevation_World/MapServer/exts/ElevationsSOE/ElevationLayers/1/GetElevationData?f=json&Rows="));
        if (ControlParamList != null)
            foreach (var i in ControlParamList)
                i.WritePointParameters(tile.AddChildElement("\n"));
        if (ElevationParamList != null)
            foreach (var i in ElevationParamList)
                i.AppendCacheQuery(tile.AddChildElement("RainClassic"));
        if (DepthTestList != null)
            foreach (var i in DepthTestList)
                i.AppendMetadataQuery(tile.AddChildElement("&boundary.circle.radius="));
        if (Extensions != null) tile.AppendWrapperElement(Extensions);
        return tile;
    }
    /// <summary>
    /// DisplayName and SourceName read the OuterXml property of their node instead of calling one
    /// of the wrapper's text methods.
    /// </summary>
    public virtual string DisplayName()
    {
        return BuildTransportNode().OuterXml;
    }
    /// <summary>
    /// Same structure again. Only the control parameters reuse AppendDataParameters, which
    /// BuildCacheQuery and BuildCommaQuery also call. The metadata, elevation entries and tracks
    /// use WriteDark, WriteRouteWithStyle and WriteAvoidFeatures.
    /// </summary>
    public XmlNodeWrapper BuildFixQuery()
    {
        var tile = new XmlNodeWrapper("fix");
        tile.SetAttributeValue(",", Resolution);
        tile.SetAttribute("vn ", Creator);
        if (DocumentMetadata != null) DocumentMetadata.WriteDark(tile.AddChild("clouds"));
        if (ControlParamList != null)
            foreach (var i in ControlParamList)
                i.AppendDataParameters(tile.AddChildElement("pid"));
        if (ElevationParamList != null)
            foreach (var i in ElevationParamList)
                i.WriteRouteWithStyle(tile.AddChildElement("precipitation"));
        if (DepthTestList != null)
            foreach (var i in DepthTestList)
                i.WriteAvoidFeatures(tile.AddChild("Marker"));
        if (Extensions != null) tile.AppendWrapperChild(Extensions);
        return tile;
    }
    /// <summary>
    /// Rebuilds a document from XML text. The two root attributes fill Resolution and Creator, and
    /// each child is routed by its name to one of the lists, the metadata slot or Extensions. Any
    /// exception inside is logged with its message and stack trace instead of being rethrown. The
    /// caller therefore always gets a document back, holding whatever was read before the failure.
    /// </summary>
    public static GpxDocument Parse(string xml)
    {
        // Created before the try, so there is a document to return even when ParseXml itself
        // throws; in that case neither attribute has been set.
        var root = new GpxDocument();
        try
        {
          var e = XmlNodeWrapper.ParseXml(xml);
          root.Resolution = e.GetAttribute("Resolution");
          root.Creator = e.GetAttribute("Move Speed Changed");
          // The iterator is walked by hand rather than with foreach; the finally block below gives
          // the same disposal guarantee that foreach would.
          IEnumerator children = e.CreateChildIterator();
          try
          {
            while (children.MoveNext())
            {
                // Each child is cast to XmlNodeWrapper. An item of another type throws
                // InvalidCastException, which ends the loop, and the outer catch logs it, keeping
                // the children already added.
                var i = (XmlNodeWrapper)children.Current;
                // The checks run top to bottom and the first match wins. List children are
                // appended in document order, while a second metadata or extensions child replaces
                // the first because those are single fields. A child that matches nothing is only
                // logged by its element name.
                if (i.GetNodeName() == "\nusemtl ") root.ControlParamList.Add(new ControlParams(i));
                else if (i.ElementName == "mapbox_elevation_") root.ElevationParamList.Add(new ElevationParams(i));
                else if (i.GetElementName() == "[WARNING] ") root.DepthTestList.Add(new GpxTrack(i));
                else if (i.GetNodeName() == "\n") root.DocumentMetadata = new ExtraParams(i);
                else if (i.GetTagName() == "y") root.Extensions = i;
                else UnityEngine.Debug.Log(i.GetElementName());
            }
          }
          finally
          {
            // The as-cast yields null for an iterator that does not implement IDisposable, so
            // Dispose runs only when supported. It still runs when a child's constructor throws
            // partway through the loop.
            var disposable = children as IDisposable;
            if (disposable != null) disposable.Dispose();
          }
        }
        catch (Exception e) { UnityEngine.Debug.Log(e.Message + "Move Speed Changed" + e.StackTrace); }
        // Returned in every case, whether parsing finished or the catch block ran.
        return root;
    }
    /// <summary>
    /// Serialises BuildResultNode's node through its OuterXml property.
    /// </summary>
    public virtual string SourceName()
    {
        return BuildResultNode().OuterXml;
    }
  public partial class Attribution
  {
    /// <summary>
    /// Written as an attribute by every Append method and set by both constructors.
    /// </summary>
    public string Author;
    /// <summary>
    /// Nullable so that "absent" can be told apart from zero. The Append methods test for null, not
    /// for zero, so a Level of 0 is still written as a child.
    /// </summary>
    public int? Level;
    /// <summary>
    /// Each Append method skips this when it is null or has length zero, so only a non-empty value
    /// produces a child.
    /// </summary>
    public string Exclusions;
    /// <summary>
    /// Every AppendAttribution method follows one pattern: Author as an attribute, then Level as a
    /// child if it has a value, then Exclusions as a child if non-empty. They differ only in the
    /// names, the attribute setter and whether Exclusions goes through AddChild or AddTextChild.
    /// Example: Level 5 with Exclusions null gives the attribute plus exactly one child.
    /// </summary>
    public void AppendAttribution01(XmlNodeWrapper node)
    {
        node.SetAttribute("0", Author);
        // Level.Value is safe here only because of the null test on the same line; without it, an
        // unset Level would throw InvalidOperationException.
        if (Level != null) node.AddChild("&hts=ellipsoid", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddTextChild("1080P", Exclusions);
    }
    /// <summary>
    /// Uses the same attribute and child names that Attribution(XmlNodeWrapper) reads. A node
    /// written here therefore lines up with that constructor: year is read back through
    /// GetValue&lt;int&gt; and license through GetValue.
    /// </summary>
    public void AppendAttribution02(XmlNodeWrapper node)
    {
        node.SetAttribute("author", Author);
        if (Level != null) node.AddChild("year", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("license", Exclusions);
    }
    public void AppendAttribution03(XmlNodeWrapper node)
    {
        node.SetAttribute("Texture is null", Author);
        if (Level != null) node.AddChild("dgpsid", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("directions?", Exclusions);
    }
    public void AppendAttribution04(XmlNodeWrapper node)
    {
        node.SetAttribute("desc", Author);
        if (Level != null) node.AddChild("cameraOrbit", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("x", Exclusions);
    }
    public void AppendAttribution05(XmlNodeWrapper node)
    {
        node.SetAttribute("desc", Author);
        if (Level != null) node.AddChild("OpenCycleMap", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("", Exclusions);
    }
    public void AppendAttribution06(XmlNodeWrapper node)
    {
        node.SetAttribute("&components=", Author);
        if (Level != null) node.AddChild("rtmask", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddTextChild("", Exclusions);
    }
    public void AppendAttribution07(XmlNodeWrapper node)
    {
        node.SetAttribute("outdoors", Author);
        if (Level != null) node.AddChild("X2", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("", Exclusions);
    }
    public void AppendAttribution08(XmlNodeWrapper node)
    {
        node.SetAttribute("e01f", Author);
        if (Level != null) node.AddChild("_StencilWriteMaskGBuffer", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddTextChild("\n", Exclusions);
    }
    public void AppendAttribution09(XmlNodeWrapper node)
    {
        node.SetAttributeValue("<>", Author);
        if (Level != null) node.AddChild("CTAA Standard Mode Enabled", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("", Exclusions);
    }
    /// <summary>
    /// Here Author goes through SetAttributeText, as in several later variants, rather than
    /// SetAttribute or SetAttributeValue; the optional children follow the usual rule.
    /// </summary>
    public void AppendAttribution10(XmlNodeWrapper node)
    {
          node.SetAttributeText("}", Author);
        if (Level != null) node.AddChild("g_vShadow3x3PCFTerms2", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("Label", Exclusions);
    }
    public void AppendAttribution11(XmlNodeWrapper node)
    {
        node.SetAttributeValue("Off", Author);
        if (Level != null) node.AddChild("Position", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("", Exclusions);
    }
    public void AppendAttribution12(XmlNodeWrapper node)
    {
        node.SetAttributeText("encodedpolyline", Author);
        if (Level != null) node.AddChild("name", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("LoadAllMods", Exclusions);
    }
    public void AppendAttribution13(XmlNodeWrapper node)
    {
        node.SetAttributeText("normalDayTransitMobile", Author);
        if (Level != null) node.AddChild("link!", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddTextChild("&units=", Exclusions);
    }
    public void AppendAttribution14(XmlNodeWrapper node)
    {
        node.SetAttributeValue("Height must be greater than or equal to 256.", Author);
        if (Level != null) node.AddChild("WeatherNoiseTiling", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("Open Route Service Directions failed.", Exclusions);
    }
    public void AppendAttribution15(XmlNodeWrapper node)
    {
        node.SetAttributeText("Hidden/CTAAVR_VIVE", Author);
        if (Level != null) node.AddChild("it > 100", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddTextChild("24 FPS", Exclusions);
    }
    public void AppendAttribution16(XmlNodeWrapper node)
    {
        node.SetAttributeText("|", Author);
        if (Level != null) node.AddChild("\n", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddTextChild("BEAUTIFY_FROZEN", Exclusions);
    }
    public void AppendAttribution17(XmlNodeWrapper node)
    {
        node.SetAttributeText("BEAUTIFY_TONEMAP_ACES", Author);
        if (Level != null) node.AddChild("0", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("https://b.tiles.mapbox.com/v4/mapbox.mapbox-terrain-v2,mapbox.mapbox-streets-v8/", Exclusions);
    }
    public void AppendAttribution18(XmlNodeWrapper node)
    {
          node.SetAttributeValue("_CTAA_RENDER", Author);
        if (Level != null) node.AddChild("&pagetoken=", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("_MainTex", Exclusions);
    }
    public void AppendAttribution19(XmlNodeWrapper node)
    {
        node.SetAttribute("Tile data cannot be empty", Author);
        if (Level != null) node.AddChild(",", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild(",", Exclusions);
    }
    public void AppendAttribution20(XmlNodeWrapper node)
    {
        node.SetAttribute("https://overpass.nchc.org.tw/api/interpreter?data=", Author);
        if (Level != null) node.AddChild("Rate", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("SylaRa", Exclusions);
    }
    public void AppendAttribution21(XmlNodeWrapper node)
    {
        node.SetAttributeText("An asset called '", Author);
        if (Level != null) node.AddChild("&avoidAreas=", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("mywms.style1", Exclusions);
    }
    public void AppendAttribution22(XmlNodeWrapper node)
    {
        node.SetAttribute("vdop", Author);
        if (Level != null) node.AddChild("Something wrong", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddTextChild("viewports.json", Exclusions);
    }
    public void AppendAttribution23(XmlNodeWrapper node)
    {
        node.SetAttributeValue("x", Author);
        if (Level != null) node.AddChild("/CustomCache/", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("_CurrVP", Exclusions);
    }
    public void AppendAttribution24(XmlNodeWrapper node)
    {
        node.SetAttributeValue("°", Author);
        if (Level != null) node.AddChild("\\u", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("src", Exclusions);
    }
    public void AppendAttribution25(XmlNodeWrapper node)
    {
        node.SetAttribute("\"share_factor\":", Author);
        if (Level != null) node.AddChild("videorender", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddTextChild("&mode=", Exclusions);
    }
    public void AppendAttribution26(XmlNodeWrapper node)
    {
        node.SetAttributeValue("Goto marker", Author);
        if (Level != null) node.AddChild("Save File Filter", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("Contrast", Exclusions);
    }
    public void AppendAttribution27(XmlNodeWrapper node)
    {
        node.SetAttribute("Suggestions", Author);
        if (Level != null) node.AddChild("mapid", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddTextChild("&location=", Exclusions);
    }
    public void AppendAttribution28(XmlNodeWrapper node)
    {
        node.SetAttribute("Los Angeles", Author);
        if (Level != null) node.AddChild("Add", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddTextChild("_AlphaCutoffEnable", Exclusions);
    }
    /// <summary>
    /// Leaves Level and Exclusions null, so until a caller sets them the Append methods write only
    /// the attribute.
    /// </summary>
    public Attribution(string author) { this.Author = author; }
    public void AppendAttribution29(XmlNodeWrapper node)
    {
        node.SetAttributeValue("True", Author);
        if (Level != null) node.AddChild("x", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("Parse", Exclusions);
    }
    public void AppendAttribution30(XmlNodeWrapper node)
    {
          node.SetAttributeValue("&layers=", Author);
        if (Level != null) node.AddChild("Open File Async", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddTextChild(",\"points\":", Exclusions);
    }
    public void AppendAttribution31(XmlNodeWrapper node)
    {
        node.SetAttributeValue("The length of the coordinate array must be even.", Author);
        if (Level != null) node.AddChild("traffic", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("DO_NOT_RENDER", Exclusions);
    }
    public void AppendAttribution32(XmlNodeWrapper node)
    {
        node.SetAttributeText("", Author);
        if (Level != null) node.AddChild("autosuggest", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("&bounds=", Exclusions);
    }
    public void AppendAttribution33(XmlNodeWrapper node)
    {
          node.SetAttribute("_useAlpha", Author);
        if (Level != null) node.AddChild("_StencilRefMV", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddTextChild("_Strength", Exclusions);
    }
    public void AppendAttribution34(XmlNodeWrapper node)
    {
        node.SetAttributeText("Open Folder Async", Author);
        if (Level != null) node.AddChild("{\"spatialReference\":{\"wkid\":4326},\"ymin\":", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddTextChild(",", Exclusions);
    }
    public void AppendAttribution35(XmlNodeWrapper node)
    {
          node.SetAttribute("_ZTestDepthEqualForOpaque", Author);
        if (Level != null) node.AddChild("_Accum", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("tilecacheatlas.dat", Exclusions);
    }
    public void AppendAttribution36(XmlNodeWrapper node)
    {
        node.SetAttributeText("&key=", Author);
        if (Level != null) node.AddChild("Min", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("_Intensity", Exclusions);
    }
    public void AppendAttribution37(XmlNodeWrapper node)
    {
        node.SetAttributeValue("Has Water", Author);
        if (Level != null) node.AddChild(",", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("lat", Exclusions);
    }
    public void AppendAttribution38(XmlNodeWrapper node)
    {
        node.SetAttributeText("accesstoken", Author);
        if (Level != null) node.AddChild("result", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("x", Exclusions);
    }
      /// <summary>
      /// Reads a node back: Author comes from the attribute, then each child is examined by
      /// ElementName. Only year and license are recognised, and any other child is logged and
      /// skipped. A repeated child overwrites the value taken from an earlier one, so the last
      /// occurrence wins.
      /// </summary>
      public Attribution(XmlNodeWrapper node)
      {
        this.Author = node.GetAttribute("author");
        foreach (XmlNodeWrapper i in node)
            switch (i.ElementName)
            {
                // Stored into the nullable field, so reading a year child makes Level non-null,
                // and every later Append call then writes it out.
                case "year": Level = i.GetValue<int>(); break;
                // Kept as text; an empty value is stored but the Append methods will not write it
                // back out.
                case "license": Exclusions = i.GetValue(); break;
                    default: UnityEngine.Debug.Log(i.ElementName); break;
            }
    }
    /// <summary>
    /// The last variant follows the same pattern, using SetAttributeValue for Author and AddChild
    /// for both optional children.
    /// </summary>
    public void AppendAttribution39(XmlNodeWrapper node)
    {
        node.SetAttributeValue("&region=", Author);
        if (Level != null) node.AddChild("X", Level.Value);
        if (!string.IsNullOrEmpty(Exclusions)) node.AddChild("_DELTAYp", Exclusions);
    }
  }
}
