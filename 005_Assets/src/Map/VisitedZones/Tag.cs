/// <summary>
/// Key/value tag
/// </summary>
public class Tag
{
    /// <summary>
    /// Tag key
    /// </summary>
    public readonly string Key;

    /// <summary>
    /// Tag value
    /// </summary>
    public readonly string Value;

    /// <summary>
    /// Returns a string format {Key}^ -|[WS]${Value}.
    /// </summary>
    public virtual string FormatWithWhitespacePattern()
    {
        // Every Format method joins Key, a fixed text and Value with no escaping. A Value
        // containing that text cannot be split back out, and a null Key or Value is joined as an
        // empty string.
        return Key + "^ -|[WS]$" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}Relief{Value}.
    /// </summary>
    public virtual string FormatRelief()
    {
        return Key + "Relief" + Value;
    }

    public Tag(XmlElementWrapper node)
    {
        // Reads attributes "k" and "v"; both fields are readonly, so a tag never changes after
        // construction.
        Key = node.GetAttribute("k");
        Value = node.GetAttribute("v");
    }

    /// <summary>
    /// Returns a string format {Key}Polyline{Value}.
    /// </summary>
    public virtual string FormatPolyline()
    {
        return Key + "Polyline" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}Moscow{Value}.
    /// </summary>
    public virtual string FormatMoscow()
    {
        return Key + "Moscow" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}X2{Value}.
    /// </summary>
    public virtual string FormatX2()
    {
        return Key + "X2" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}Destination must be string, Vector2 or OnlineMapsVector2d.{Value}.
    /// </summary>
    public virtual string FormatDestinationError()
    {
        return Key + "Destination must be string, Vector2 or OnlineMapsVector2d." + Value;
    }

    /// <summary>
    /// Returns a string format {Key}fix{Value}.
    /// </summary>
    public virtual string FormatFix()
    {
        return Key + "fix" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}'{Value}.
    /// </summary>
    public virtual string FormatQuoted()
    {
        return Key + "'" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}1{Value}.
    /// </summary>
    public virtual string FormatOne()
    {
        return Key + "1" + Value;
    }

    public override string ToString()
    {
        // Example: Key "a" and Value "b" give "a: b".
        return Key + ": " + Value;
    }

    /// <summary>
    /// Returns a string format {Key}Thunderforest{Value}.
    /// </summary>
    public virtual string FormatThunderforest()
    {
        return Key + "Thunderforest" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}&amp;lang={Value}.
    /// </summary>
    public virtual string FormatLangParam()
    {
        // Value is appended as is, with no URL encoding; the same holds for the other
        // parameter-style formats.
        return Key + "&lang=" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}_OverlayFrontTex{Value}.
    /// </summary>
    public virtual string FormatOverlayFrontTex()
    {
        return Key + "_OverlayFrontTex" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}-ml{Value}.
    /// </summary>
    public virtual string FormatMl()
    {
        return Key + "-ml" + Value;
    }

    public Tag(ConfigDocument.ConfigNode node)
    {
        // Reads the same "k" and "v" attributes as the XML constructor.
        Key = node.FindAttribute("k");
        Value = node.FindAttribute("v");
    }

    /// <summary>
    /// Returns a string format {Key}Rain{Value}.
    /// </summary>
    public virtual string FormatRain()
    {
        return Key + "Rain" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}&amp;tunnelCategory={Value}.
    /// </summary>
    public virtual string FormatTunnelCategory()
    {
        return Key + "&tunnelCategory=" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}X{Value}.
    /// </summary>
    public virtual string FormatX()
    {
        return Key + "X" + Value;
    }

    /// <summary>
    /// Returns a string format {Key},"extra_info":[{Value}.
    /// </summary>
    public virtual string FormatExtraInfo()
    {
        return Key + ",\"extra_info\":[" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}rtmask{Value}.
    /// </summary>
    public virtual string FormatRtMask()
    {
        return Key + "rtmask" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}_{Value}.
    /// </summary>
    public virtual string FormatUnderscore()
    {
        return Key + "_" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}|{Value}.
    /// </summary>
    public virtual string FormatPipe()
    {
        // Example: Key "a" with Value "b|c" gives "a|b|c", the same result as Key "a|b" with Value
        // "c".
        return Key + "|" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}//status{Value}.
    /// </summary>
    public virtual string FormatStatus()
    {
        return Key + "//status" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}cache{Value}.
    /// </summary>
    public virtual string FormatCache()
    {
        return Key + "cache" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}Export Video{Value}.
    /// </summary>
    public virtual string FormatExportVideo()
    {
        return Key + "Export Video" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}speedLimits{Value}.
    /// </summary>
    public virtual string FormatSpeedLimits()
    {
        return Key + "speedLimits" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}\n{Value}.
    /// </summary>
    public virtual string FormatNewline()
    {
        // The result spans two lines; a Value with its own line breaks adds more.
        return Key + "\n" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}&amp;sig={Value}.
    /// </summary>
    public virtual string FormatSig()
    {
        return Key + "&sig=" + Value;
    }

    /// <summary>
    /// Returns a string format {Key}Download error{Value}.
    /// </summary>
    public virtual string FormatDownloadError()
    {
        return Key + "Download error" + Value;
    }
}
