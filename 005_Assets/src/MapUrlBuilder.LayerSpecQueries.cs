/*
 * Builds LayerSpec values from the children of an XML node and writes them back out as query or
 * URL fragments. Each From* factory creates a new LayerSpec, walks the node's children, and
 * compares each child's name with three fixed strings. A match is parsed with Enum.Parse into
 * Bounds (PrimaryMode), Format (SecondaryMode) or Quality (EnabledState); any other child is
 * written to the Unity log and skipped. Each Append* method writes a fixed prefix, Bounds, a
 * separator and Format into the caller's StringBuilder. When Quality is not null it adds Quality,
 * with a substitute string for one chosen member, and then passes the same builder on to Extras
 * when Extras is set.
 */
using System.Text;

public partial class MapUrlBuilder : LoadOperation {
  public partial class LayerSpec {
    /// <summary>
    /// Reads three enum fields from the children of node. The else-if chain means a child sets at
    /// most one field, and the first matching test wins. If two children match the same test, the
    /// later one overwrites the earlier value.
    /// </summary>
    public static LayerSpec FromLocationParameters(XmlElementWrapper node) {
      LayerSpec equalsTo = new LayerSpec();
      var enumerator = node.GetChildEnumerator();
      try {
        while (enumerator.MoveNext()) {
          var current = (XmlElementWrapper)enumerator.Current;
          // Each factory matches names through a mix of GetTagName, GetNodeName, GetName and
          // ElementName. Changing which accessor a test uses can change which children match.
          if (current.GetTagName() == "&location=") {
            // Enum.Parse is case-sensitive and accepts a member name or a numeric string. Any
            // other text throws ArgumentException, which leaves the method and discards the partly
            // filled LayerSpec. The finally block still disposes the enumerator.
            equalsTo.Bounds = (PrimaryMode)System.Enum.Parse(typeof(PrimaryMode), current.ReadSelfText());
          }
          else if (current.GetNodeName() == "Failed to find an installed mod with the name '{0}'") {
            equalsTo.Format = (SecondaryMode)System.Enum.Parse(typeof(SecondaryMode), current.ReadSelfText());
          }
          else if (current.GetName() == "Empty Texture") {
            equalsTo.Quality = (EnabledState)System.Enum.Parse(typeof(EnabledState), current.ReadSelfText());
          }
          else {
            // An unrecognised child only produces a log line made of its name, a fixed string and
            // its outer XML, so unknown elements never stop the parse.
            UnityEngine.Debug.Log(current.ElementName + "All tiles loaded" + current.OuterXml);
          }
        }
      }
      finally {
        // This does by hand what foreach does: it disposes the enumerator only when it implements
        // IDisposable, and it does so even after a parse or cast exception.
        var disposable = enumerator as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
      // Fields that no child matched keep whatever value new LayerSpec() gives them.
      return equalsTo;
    }

    /// <summary>
    /// Same pattern, but the Format and Quality children are read with ReadSelfValue rather than
    /// ReadSelfText. A child whose value and text differ therefore parses differently here.
    /// </summary>
    public static LayerSpec FromMarkerParameters(XmlElementWrapper node) {
      LayerSpec equalsTo = new LayerSpec();
      var enumerator = node.GetChildEnumerator();
      try {
        while (enumerator.MoveNext()) {
          // The explicit cast throws InvalidCastException if the enumerator yields anything that
          // is not an XmlElementWrapper. This holds for every factory here.
          var current = (XmlElementWrapper)enumerator.Current;
          if (current.GetTagName() == ",") {
            equalsTo.Bounds = (PrimaryMode)System.Enum.Parse(typeof(PrimaryMode), current.ReadSelfText());
          }
          else if (current.ElementName == "markers3D") {
            equalsTo.Format = (SecondaryMode)System.Enum.Parse(typeof(SecondaryMode), current.ReadSelfValue());
          }
          else if (current.GetNodeName() == "&raduis=") {
            equalsTo.Quality = (EnabledState)System.Enum.Parse(typeof(EnabledState), current.ReadSelfValue());
          }
          else {
            UnityEngine.Debug.Log(current.GetNodeName() + "tile" + current.OuterXml);
          }
        }
      }
      finally {
        var disposable = enumerator as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
      return equalsTo;
    }

    /// <summary>
    /// Same pattern, but it walks children through GetChildrenIterator. Every field is read with
    /// ReadSelfText, and the Format and Quality tests compare ElementName.
    /// </summary>
    public static LayerSpec FromNearbySearch(XmlElementWrapper node) {
      LayerSpec equalsTo = new LayerSpec();
      var enumerator = node.GetChildrenIterator();
      try {
        while (enumerator.MoveNext()) {
          var current = (XmlElementWrapper)enumerator.Current;
          if (current.GetTagName() == "_OverlayFrontTex") {
            equalsTo.Bounds = (PrimaryMode)System.Enum.Parse(typeof(PrimaryMode), current.ReadSelfText());
          }
          else if (current.ElementName == "&extensions=") {
            equalsTo.Format = (SecondaryMode)System.Enum.Parse(typeof(SecondaryMode), current.ReadSelfText());
          }
          else if (current.ElementName == "https://tile.openweathermap.org/map/{variant}/{z}/{x}/{y}.png?appid={apikey}") {
            equalsTo.Quality = (EnabledState)System.Enum.Parse(typeof(EnabledState), current.ReadSelfText());
          }
          else {
            UnityEngine.Debug.Log(current.GetNodeName() + "nearbysearch" + current.OuterXml);
          }
        }
      }
      finally {
        var disposable = enumerator as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
      return equalsTo;
    }

    /// <summary>
    /// Unlike the other factories, this one enumerates node itself with foreach, so node must be
    /// enumerable. The compiler-generated loop casts each item to XmlElementWrapper and disposes
    /// the enumerator.
    /// </summary>
    public static LayerSpec FromTransitModes(XmlElementWrapper node) {
      LayerSpec equalsTo = new LayerSpec();
      foreach (XmlElementWrapper current in node) {
        // All three tests compare ElementName and read ReadSelfValue. Matching is exact and
        // case-sensitive string equality.
        if (current.ElementName == "Type") {
          equalsTo.Bounds = (PrimaryMode)System.Enum.Parse(typeof(PrimaryMode), current.ReadSelfValue());
        }
        else if (current.ElementName == "TransportModes") {
          equalsTo.Format =
            (SecondaryMode)System.Enum.Parse(typeof(SecondaryMode), current.ReadSelfValue());
        }
        else if (current.ElementName == "TrafficMode") {
          equalsTo.Quality = (EnabledState)System.Enum.Parse(typeof(EnabledState), current.ReadSelfValue());
        }
        else {
          // The log line joins the element name and its outer XML with a newline.
          UnityEngine.Debug.Log(current.ElementName + "\n" + current.OuterXml);
        }
      }
      return equalsTo;
    }

    /// <summary>
    /// Example: if Bounds and Format print as A and B and Quality is not unknown, the builder gains
    /// the prefix, A, the separator, B, the Quality label and Quality's member name. When Quality
    /// is unknown, the fixed substitute string takes the place of the member name.
    /// </summary>
    public void AppendTimeSegment(StringBuilder builder) {
      // StringBuilder.Append(object) writes an enum's member name, or its number when the value is
      // not a defined member.
      builder.Append("time").Append(Bounds).Append("USGSTopo").Append(Format);
      if (Quality != null) {
        builder.Append("SSGI Quality").Append(Quality != EnabledState.unknown ? Quality.ToString() : "marker1");
      }
      // Extras is optional. When it is null, nothing more is appended after the Quality part.
      if (Extras != null) {
        Extras.AppendComponentParams(builder);
      }
    }

    /// <summary>
    /// Same pattern, with children from GetChildNodeEnumerator. Bounds is read with ReadSelfValue,
    /// and Format and Quality with ReadSelfText.
    /// </summary>
    public static LayerSpec FromPlaceDetails(XmlElementWrapper node) {
      LayerSpec equalsTo = new LayerSpec();
      var enumerator = node.GetChildNodeEnumerator();
      try {
        while (enumerator.MoveNext()) {
          var current = (XmlElementWrapper)enumerator.Current;
          if (current.ElementName == "Graphic Preset") {
            equalsTo.Bounds = (PrimaryMode)System.Enum.Parse(typeof(PrimaryMode), current.ReadSelfValue());
          }
          else if (current.GetNodeName() == "Complete") {
            equalsTo.Format = (SecondaryMode)System.Enum.Parse(typeof(SecondaryMode), current.ReadSelfText());
          }
          else if (current.GetTagName() == "&placeId=") {
            equalsTo.Quality = (EnabledState)System.Enum.Parse(typeof(EnabledState), current.ReadSelfText());
          }
          else {
            UnityEngine.Debug.Log(current.GetNodeName() + "&key=" + current.OuterXml);
          }
        }
      }
      finally {
        var disposable = enumerator as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
      return equalsTo;
    }

    /// <summary>
    /// Same pattern over GetChildEnumerator. Only Format is read with ReadSelfValue.
    /// </summary>
    public static LayerSpec FromCoordinates(XmlElementWrapper node) {
      LayerSpec equalsTo = new LayerSpec();
      var enumerator = node.GetChildEnumerator();
      try {
        while (enumerator.MoveNext()) {
          var current = (XmlElementWrapper)enumerator.Current;
          if (current.GetNodeName() == "X2") {
            equalsTo.Bounds = (PrimaryMode)System.Enum.Parse(typeof(PrimaryMode), current.ReadSelfText());
          }
          else if (current.ElementName == ", ") {
            equalsTo.Format = (SecondaryMode)System.Enum.Parse(typeof(SecondaryMode), current.ReadSelfValue());
          }
          else if (current.ElementName == "_ZTestDepthEqualForOpaque") {
            equalsTo.Quality = (EnabledState)System.Enum.Parse(typeof(EnabledState), current.ReadSelfText());
          }
          else {
            UnityEngine.Debug.Log(current.ElementName + "Y" + current.OuterXml);
          }
        }
      }
      finally {
        var disposable = enumerator as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
      return equalsTo;
    }

    /// <summary>
    /// Same pattern. All three tests use GetTagName and all three reads use ReadSelfValue.
    /// </summary>
    public static LayerSpec FromTextSearch(XmlElementWrapper node) {
      LayerSpec equalsTo = new LayerSpec();
      var enumerator = node.GetChildrenIterator();
      try {
        while (enumerator.MoveNext()) {
          var current = (XmlElementWrapper)enumerator.Current;
          if (current.GetTagName() == "textsearch") {
            equalsTo.Bounds = (PrimaryMode)System.Enum.Parse(typeof(PrimaryMode), current.ReadSelfValue());
          }
          else if (current.GetTagName() == "_DistortionDstBlend") {
            equalsTo.Format = (SecondaryMode)System.Enum.Parse(typeof(SecondaryMode), current.ReadSelfValue());
          }
          else if (current.GetTagName() == "key=") {
            equalsTo.Quality = (EnabledState)System.Enum.Parse(typeof(EnabledState), current.ReadSelfValue());
          }
          else {
            UnityEngine.Debug.Log(current.GetNodeName() + "vdop" + current.OuterXml);
          }
        }
      }
      finally {
        var disposable = enumerator as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
      return equalsTo;
    }

    /// <summary>
    /// Example: with Bounds and Format printing as A and B, a Quality of enabled yields
    /// "&amp;mode=A;B;traffic:enabled". A Quality of defaults yields
    /// "&amp;mode=A;B;traffic:default", because the literal drops the member name's trailing s.
    /// After that, Extras adds its road-type parameters.
    /// </summary>
    public void AppendModeQuery(StringBuilder builder) {
      builder.Append("&mode=").Append(Bounds).Append(";").Append(Format);
      if (Quality != null) {
        // Only the defaults member is replaced. Every other Quality value, including unknown, is
        // written under its own name.
        builder.Append(";traffic:").Append(Quality != EnabledState.defaults ? Quality.ToString() : "default");
      }
      if (Extras != null) {
        Extras.AppendRoadTypeParams(builder);
      }
    }

    /// <summary>
    /// Writes the composite fragment. Here the disabled member is the one replaced by a substitute
    /// string, and Extras appends its tile URL parts.
    /// </summary>
    public void AppendCompositeQuery(StringBuilder builder) {
      builder.Append("W").Append(Bounds).Append("Hidden/Shader/Compose").Append(Format);
      if (Quality != null) {
        builder.Append("Open File Multiple").Append(Quality != EnabledState.disabled ? Quality.ToString() : "Color Copy2");
      }
      if (Extras != null) {
        Extras.AppendTileUrlParts(builder);
      }
    }

    /// <summary>
    /// Same pattern over GetChildEnumerator. Bounds and Quality come from ReadSelfValue, and Format
    /// comes from ReadSelfText.
    /// </summary>
    public static LayerSpec FromBounds(XmlElementWrapper node) {
      LayerSpec equalsTo = new LayerSpec();
      var enumerator = node.GetChildEnumerator();
      try {
        while (enumerator.MoveNext()) {
          var current = (XmlElementWrapper)enumerator.Current;
          if (current.GetNodeName() == "Chicago") {
            equalsTo.Bounds = (PrimaryMode)System.Enum.Parse(typeof(PrimaryMode), current.ReadSelfValue());
          }
          else if (current.GetName() == "Parse") {
            equalsTo.Format = (SecondaryMode)System.Enum.Parse(typeof(SecondaryMode), current.ReadSelfText());
          }
          else if (current.GetName() == "bounds") {
            equalsTo.Quality = (EnabledState)System.Enum.Parse(typeof(EnabledState), current.ReadSelfValue());
          }
          else {
            UnityEngine.Debug.Log(current.ElementName + "FrostFX/Frost" + current.OuterXml);
          }
        }
      }
      finally {
        var disposable = enumerator as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
      return equalsTo;
    }

    /// <summary>
    /// The brace placeholders in the leading template are copied literally. Nothing here fills them
    /// in, and Bounds and Format are appended directly after the template text.
    /// </summary>
    public void AppendTileUrl(StringBuilder builder) {
      builder.Append("https://a.tiles.mapbox.com/v4/{variant}/{zoom}/{x}/{y}.png?access_token={accesstoken}").Append(Bounds).Append("Dotted Line").Append(Format);
      if (Quality != null) {
        // In this writer the enabled member is the one swapped for a substitute string.
        builder.Append("dat").Append(Quality != EnabledState.enabled ? Quality.ToString() : "normal.day.transit.mobile");
      }
      if (Extras != null) {
        Extras.AppendSettingKeys(builder);
      }
    }

    /// <summary>
    /// Same pattern over GetChildrenIterator. Quality is the only field read with ReadSelfValue,
    /// and unmatched children are logged using GetName.
    /// </summary>
    public static LayerSpec FromAvoidAreas(XmlElementWrapper node) {
      LayerSpec equalsTo = new LayerSpec();
      var enumerator = node.GetChildrenIterator();
      try {
        while (enumerator.MoveNext()) {
          var current = (XmlElementWrapper)enumerator.Current;
          if (current.GetName() == "") {
            equalsTo.Bounds = (PrimaryMode)System.Enum.Parse(typeof(PrimaryMode), current.ReadSelfText());
          }
          else if (current.GetNodeName() == "&avoidAreas=") {
            equalsTo.Format = (SecondaryMode)System.Enum.Parse(typeof(SecondaryMode), current.ReadSelfText());
          }
          else if (current.GetTagName() == "′") {
            equalsTo.Quality = (EnabledState)System.Enum.Parse(typeof(EnabledState), current.ReadSelfValue());
          }
          else {
            UnityEngine.Debug.Log(current.GetName() + "Can not unload a negative number of items. Check memoryCacheUnloadRate." + current.OuterXml);
          }
        }
      }
      finally {
        var disposable = enumerator as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
      return equalsTo;
    }

    /// <summary>
    /// Same pattern over GetChildNodeEnumerator, with every field read as text. A child that
    /// matches none of the three name tests only produces a log entry.
    /// </summary>
    public static LayerSpec FromLatLngNodes(XmlElementWrapper node) {
      LayerSpec equalsTo = new LayerSpec();
      var enumerator = node.GetChildNodeEnumerator();
      try {
        while (enumerator.MoveNext()) {
          var current = (XmlElementWrapper)enumerator.Current;
          if (current.ElementName == "&location=") {
            equalsTo.Bounds = (PrimaryMode)System.Enum.Parse(typeof(PrimaryMode), current.ReadSelfText());
          }
          else if (current.GetName() == "\n") {
            equalsTo.Format = (SecondaryMode)System.Enum.Parse(typeof(SecondaryMode), current.ReadSelfText());
          }
          else if (current.ElementName == "Online Maps - is a mapping solution and does not contain the physics of flight.\nIt is just an example of how to make the flight emulation.") {
            equalsTo.Quality = (EnabledState)System.Enum.Parse(typeof(EnabledState), current.ReadSelfText());
          }
          else {
            UnityEngine.Debug.Log(current.GetNodeName() + "&latlng=" + current.OuterXml);
          }
        }
      }
      finally {
        var disposable = enumerator as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
      return equalsTo;
    }

    /// <summary>
    /// Writes the fragment with unknown as the substituted Quality member, then lets Extras append
    /// its path segments.
    /// </summary>
    public void AppendDistortionQuery(StringBuilder builder) {
      builder.Append("x").Append(Bounds).Append("Open File").Append(Format);
      if (Quality != null) {
        builder.Append("_DistortionDstBlend").Append(Quality != EnabledState.unknown ? Quality.ToString() : "RTH_Hand");
      }
      if (Extras != null) {
        Extras.AppendPathSegments(builder);
      }
    }

    /// <summary>
    /// Same pattern over GetChildrenIterator. Only Bounds is read with ReadSelfValue, and the log
    /// line uses the tag name.
    /// </summary>
    public static LayerSpec FromPolylineGeometry(XmlElementWrapper node) {
      LayerSpec equalsTo = new LayerSpec();
      var enumerator = node.GetChildrenIterator();
      try {
        while (enumerator.MoveNext()) {
          var current = (XmlElementWrapper)enumerator.Current;
          if (current.GetTagName() == ": ") {
            equalsTo.Bounds = (PrimaryMode)System.Enum.Parse(typeof(PrimaryMode), current.ReadSelfValue());
          }
          else if (current.ElementName == "Los Angeles") {
            equalsTo.Format = (SecondaryMode)System.Enum.Parse(typeof(SecondaryMode), current.ReadSelfText());
          }
          else if (current.GetTagName() == ",\"geometry_simplify\":\"true\"") {
            equalsTo.Quality = (EnabledState)System.Enum.Parse(typeof(EnabledState), current.ReadSelfText());
          }
          else {
            UnityEngine.Debug.Log(current.GetTagName() + "Polyline" + current.OuterXml);
          }
        }
      }
      finally {
        var disposable = enumerator as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
      return equalsTo;
    }

    /// <summary>
    /// The Format value follows directly after the URL template. Extras contributes its own
    /// parameters after the Quality part.
    /// </summary>
    public void AppendTonerTileUrl(StringBuilder builder) {
      builder.Append("Toner").Append(Bounds).Append("https://a.tiles.mapbox.com/v4/digitalglobe.{variant}/{zoom}/{x}/{y}.jpg?access_token={accesstoken}").Append(Format);
      if (Quality != null) {
        // When Quality is unknown, the fixed character string is appended in its place.
        builder.Append("Downloading").Append(Quality != EnabledState.unknown ? Quality.ToString() : "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_-");
      }
      if (Extras != null) {
        Extras.AppendSatelliteParams(builder);
      }
    }

    /// <summary>
    /// Bounds and Format are separated by ": ". Enabled is the substituted Quality member, and
    /// Extras appends its year markers.
    /// </summary>
    public void AppendJoinQuery(StringBuilder builder) {
      builder.Append("Only RealWorldTerrainJsonObject is allowed to be combined.").Append(Bounds).Append(": ").Append(Format);
      if (Quality != null) {
        builder.Append("True").Append(Quality != EnabledState.enabled ? Quality.ToString() : "2D");
      }
      if (Extras != null) {
        Extras.AppendYearMarkers(builder);
      }
    }

    /// <summary>
    /// Same pattern over GetChildNodeEnumerator. Quality alone is read with ReadSelfValue.
    /// </summary>
    public static LayerSpec FromBoundaryCircle(XmlElementWrapper node) {
      LayerSpec equalsTo = new LayerSpec();
      var enumerator = node.GetChildNodeEnumerator();
      try {
        while (enumerator.MoveNext()) {
          var current = (XmlElementWrapper)enumerator.Current;
          if (current.ElementName == "Map") {
            equalsTo.Bounds = (PrimaryMode)System.Enum.Parse(typeof(PrimaryMode), current.ReadSelfText());
          }
          else if (current.GetTagName() == "&boundary.circle.radius=") {
            equalsTo.Format = (SecondaryMode)System.Enum.Parse(typeof(SecondaryMode), current.ReadSelfText());
          }
          else if (current.GetName() == "HTTP") {
            equalsTo.Quality = (EnabledState)System.Enum.Parse(typeof(EnabledState), current.ReadSelfValue());
          }
          else {
            UnityEngine.Debug.Log(current.GetTagName() + "Snow" + current.OuterXml);
          }
        }
      }
      finally {
        var disposable = enumerator as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
      return equalsTo;
    }

    /// <summary>
    /// Writes the markers fragment with disabled as the substituted Quality member, then lets
    /// Extras append its waypoint parameters.
    /// </summary>
    public void AppendMarkersQuery(StringBuilder builder) {
      builder.Append("Open Folder Directory").Append(Bounds).Append("Failed to load the mod").Append(Format);
      if (Quality != null) {
        builder.Append("Markers").Append(Quality != EnabledState.disabled ? Quality.ToString() : "&focus.point.lat=");
      }
      if (Extras != null) {
        Extras.AppendWaypointParams(builder);
      }
    }

    /// <summary>
    /// Same pattern over GetChildNodeEnumerator. Bounds is read with ReadSelfValue, while Format
    /// and Quality are read with ReadSelfText.
    /// </summary>
    public static LayerSpec FromLatLngFormat(XmlElementWrapper node) {
      LayerSpec equalsTo = new LayerSpec();
      var enumerator = node.GetChildNodeEnumerator();
      try {
        while (enumerator.MoveNext()) {
          var current = (XmlElementWrapper)enumerator.Current;
          if (current.ElementName == "deg+min+sec") {
            equalsTo.Bounds = (PrimaryMode)System.Enum.Parse(typeof(PrimaryMode), current.ReadSelfValue());
          }
          else if (current.GetTagName() == "_SmoothnessValue") {
            equalsTo.Format = (SecondaryMode)System.Enum.Parse(typeof(SecondaryMode), current.ReadSelfText());
          }
          else if (current.GetNodeName() == "&latlng=") {
            equalsTo.Quality = (EnabledState)System.Enum.Parse(typeof(EnabledState), current.ReadSelfText());
          }
          else {
            UnityEngine.Debug.Log(current.GetName() + "Title" + current.OuterXml);
          }
        }
      }
      finally {
        var disposable = enumerator as System.IDisposable;
        if (disposable != null) {
          disposable.Dispose();
        }
      }
      // If node has no children, the loop never runs and the new LayerSpec is returned unchanged.
      return equalsTo;
    }
  }
}
