/*
 * Turns the optional fields of a text-search query into text fragments and exposes its coordinate
 * pair as a Vector2. Each Write…Params method takes the same ten steps in the same order: the
 * coordinate pair, Radius, Suffix, PrimaryText, Channel, EllipsoidId, Code, Enabled, PageToken,
 * IsHidden. For each field that is set, it appends a fixed literal followed by the value to a
 * caller-supplied StringBuilder. The writers differ only in their literals and in which
 * WebResourceLoader escape routine handles PrimaryText. Every Vector2 getter and setter, and the
 * Position property, reads or writes CoordinateX and CoordinateY, so a write through any setter is
 * seen by every getter and by the coordinate step of every writer. The getters need both
 * coordinates set beforehand; the writers do not.
 */
using UnityEngine;
using System.Text;
using System;
public partial class GeocodeResource : RequestBase
{
    public partial class TextSearchOptions : GeocodeResource.IPlacesQuery
    {
        /// <summary>
        /// Appends after whatever the builder already holds and never clears it, so calling it
        /// twice on one builder repeats every fragment. A null field, or a null or empty string,
        /// adds nothing, and with every field unset the builder is left unchanged.
        /// </summary>
        public virtual void WriteShaderParams(StringBuilder builder)
        {
            // The pair is written only when both halves are set; if only one is set, the whole
            // step is skipped. Y goes before X, so CoordinateY 35.5 and CoordinateX 139.25 end in
            // 35.5,139.25. StringBuilder.Append formats numbers with the current culture, so the
            // decimal separator can differ from a dot.
            if (CoordinateY.HasValue && CoordinateX.HasValue)
            {
                builder.Append("Hidden/CTAA_Enhance_PC").Append(CoordinateY.Value).Append(",").Append(CoordinateX.Value);
            }
            if (Radius.HasValue)
            {
                builder.Append("rx").Append(Radius.Value);
            }
            if (!String.IsNullOrEmpty(Suffix))
            {
                builder.Append("_ProjectionExtents").Append(Suffix);
            }
            if (!String.IsNullOrEmpty(PrimaryText))
            {
                // PrimaryText is the only field passed through an escape routine, here
                // EscapeUrlSegment; Suffix, Channel and PageToken are appended exactly as stored.
                builder.Append("Marker 1").Append(WebResourceLoader.EscapeUrlSegment(PrimaryText));
            }
            if (!String.IsNullOrEmpty(Channel))
            {
                builder.Append("Tokyo").Append(Channel);
            }
            if (EllipsoidId.HasValue)
            {
                builder.Append("BEAUTIFY_LUT").Append(EllipsoidId.Value);
            }
            if (Code.HasValue)
            {
                builder.Append("Zoom offset should be positive.").Append(Code.Value);
            }
            // Enabled and IsHidden add only a fixed literal, and only when they hold true; null
            // and false both add nothing.
            if (Enabled.HasValue && Enabled.Value)
            {
                builder.Append("Parse");
            }
            if (!String.IsNullOrEmpty(PageToken))
            {
                builder.Append("https://t{rnd0-4}.ssl.ak.dynamic.tiles.virtualearth.net/comp/ch/{quad}?mkt={lng}&it=A,G,L,LA&og=30&n=z").Append(PageToken);
            }
            if (IsHidden.HasValue && IsHidden.Value)
            {
                builder.Append("Coordinates cannot be null.");
            }
        }

        /// <summary>
        /// Returns a constant and reads no field, so the result does not depend on the query's
        /// state.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetTextureName()
        {
            return "_Motion0";
        }

        /// <summary>
        /// Follows the same ten steps as WriteShaderParams with its own literals; PrimaryText is
        /// escaped with EscapeUrlText here.
        /// </summary>
        public virtual void WritePolylineParams(StringBuilder builder)
        {
            if (CoordinateY.HasValue && CoordinateX.HasValue)
            {
                // With CoordinateY 10 and CoordinateX 20 this step appends Polyline10|20, with the
                // pipe between Y and X.
                builder.Append("Polyline").Append(CoordinateY.Value).Append("|").Append(CoordinateX.Value);
            }
            if (Radius.HasValue)
            {
                builder.Append("normal.day.mobile").Append(Radius.Value);
            }
            if (!String.IsNullOrEmpty(Suffix))
            {
                builder.Append("x").Append(Suffix);
            }
            if (!String.IsNullOrEmpty(PrimaryText))
            {
                // The prefix is empty, so the escaped text joins directly onto whatever the
                // previous step wrote.
                builder.Append("").Append(WebResourceLoader.EscapeUrlText(PrimaryText));
            }
            if (!String.IsNullOrEmpty(Channel))
            {
                builder.Append("Y").Append(Channel);
            }
            if (EllipsoidId.HasValue)
            {
                builder.Append("Travel").Append(EllipsoidId.Value);
            }
            if (Code.HasValue)
            {
                builder.Append("markers3D").Append(Code.Value);
            }
            if (Enabled.HasValue && Enabled.Value)
            {
                builder.Append("[");
            }
            if (!String.IsNullOrEmpty(PageToken))
            {
                builder.Append("https://dev.virtualearth.net/REST/v1/Elevation/").Append(PageToken);
            }
            if (IsHidden.HasValue && IsHidden.Value)
            {
                builder.Append("Distance: ");
            }
        }

        /// <summary>
        /// Constant name, independent of every field.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetSkyName()
        {
            return "Horizon";
        }

        /// <summary>
        /// Same ten steps again; PrimaryText is escaped with EscapeQueryValue, which
        /// WriteDataParams also uses.
        /// </summary>
        public virtual void WriteTileUrlParams(StringBuilder builder)
        {
            if (CoordinateY.HasValue && CoordinateX.HasValue)
            {
                // The braced placeholders inside the prefix are appended literally; Append
                // performs no substitution, so they stay in the output as written.
                builder.Append("https://mt{rnd0-3}.googleapis.com/vt/lyrs=y&hl={lng}&x={x}&y={y}&z={zoom}").Append(CoordinateY.Value).Append("BackgroundCam").Append(CoordinateX.Value);
            }
            if (Radius.HasValue)
            {
                // Radius follows a bare comma, so Radius 500 appends ,500 right after the
                // coordinate step or earlier content.
                builder.Append(",").Append(Radius.Value);
            }
            if (!String.IsNullOrEmpty(Suffix))
            {
                builder.Append("CartoDB").Append(Suffix);
            }
            if (!String.IsNullOrEmpty(PrimaryText))
            {
                builder.Append("&waypoints=optimize:true|").Append(WebResourceLoader.EscapeQueryValue(PrimaryText));
            }
            if (!String.IsNullOrEmpty(Channel))
            {
                builder.Append("markers3D").Append(Channel);
            }
            if (EllipsoidId.HasValue)
            {
                // The empty prefix makes EllipsoidId run straight into the previous fragment, e.g.
                // a Channel of ab followed by EllipsoidId 7 reads ab7.
                builder.Append("").Append(EllipsoidId.Value);
            }
            if (Code.HasValue)
            {
                builder.Append("&addr=").Append(Code.Value);
            }
            if (Enabled.HasValue && Enabled.Value)
            {
                builder.Append("text");
            }
            if (!String.IsNullOrEmpty(PageToken))
            {
                builder.Append("https").Append(PageToken);
            }
            if (IsHidden.HasValue && IsHidden.Value)
            {
                builder.Append("False");
            }
        }

        /// <summary>
        /// Reads both coordinates through .Value, so it throws InvalidOperationException when
        /// either is null; set them through a setter or Position first. Returns (X, Y), each cast
        /// to float.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public UnityEngine.Vector2 GetOrigin2()
        {
            return new UnityEngine.Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        /// <summary>
        /// Returns a constant message and reads no field.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetNullMessage()
        {
            return "Coordinates cannot be null.";
        }

        /// <summary>
        /// Builds the same (X, Y) vector as GetOrigin2, so both always return equal results for one
        /// state.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public UnityEngine.Vector2 GetOffset()
        {
            return new UnityEngine.Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        /// <summary>
        /// Overwrites both coordinates together, so every getter and the coordinate step of each
        /// writer see the new pair; no other field changes.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetOrigin(UnityEngine.Vector2 value)
        {
            CoordinateX = value.x;
            CoordinateY = value.y;
        }

        /// <summary>
        /// Same (X, Y) read as the other getters, including the exception when either coordinate is
        /// null.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public UnityEngine.Vector2 GetScale()
        {
            return new UnityEngine.Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetParseToken()
        {
            return "Parse";
        }

        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetTrackPointName()
        {
            return "trkpt";
        }

        /// <summary>
        /// Same ten steps; PrimaryText is escaped with EscapeUrlKey in this variant.
        /// </summary>
        public virtual void WriteBeijingParams(StringBuilder builder)
        {
            if (CoordinateY.HasValue && CoordinateX.HasValue)
            {
                // Y, then the literal separator, then X; with Y 1 and X 2 this appends
                // Beijing1&building=2.
                builder.Append("Beijing").Append(CoordinateY.Value).Append("&building=").Append(CoordinateX.Value);
            }
            if (Radius.HasValue)
            {
                builder.Append("vdop").Append(Radius.Value);
            }
            if (!String.IsNullOrEmpty(Suffix))
            {
                builder.Append("creator").Append(Suffix);
            }
            if (!String.IsNullOrEmpty(PrimaryText))
            {
                builder.Append("Mods will be loaded in: ").Append(WebResourceLoader.EscapeUrlKey(PrimaryText));
            }
            if (!String.IsNullOrEmpty(Channel))
            {
                builder.Append("_StencilRefDepth").Append(Channel);
            }
            if (EllipsoidId.HasValue)
            {
                builder.Append("f73d").Append(EllipsoidId.Value);
            }
            if (Code.HasValue)
            {
                builder.Append("]").Append(Code.Value);
            }
            if (Enabled.HasValue && Enabled.Value)
            {
                builder.Append("f857");
            }
            if (!String.IsNullOrEmpty(PageToken))
            {
                builder.Append(":").Append(PageToken);
            }
            if (IsHidden.HasValue && IsHidden.Value)
            {
                builder.Append("No camera available");
            }
        }

        /// <summary>
        /// Another view of the shared pair; it throws when either coordinate is null.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public UnityEngine.Vector2 GetAnchor()
        {
            return new UnityEngine.Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        /// <summary>
        /// Returns the same vector as GetAnchor and the other getters.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public UnityEngine.Vector2 GetCenter()
        {
            return new UnityEngine.Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        /// <summary>
        /// Same ten steps; PrimaryText is escaped with EscapeUrlPath, as in WriteArcgisParams.
        /// </summary>
        public virtual void WriteLinkParams(StringBuilder builder)
        {
            if (CoordinateY.HasValue && CoordinateX.HasValue)
            {
                // Y is written first and X after the literal separator, matching the Y-then-X
                // order of every writer.
                builder.Append("link").Append(CoordinateY.Value).Append("HH:mm").Append(CoordinateX.Value);
            }
            if (Radius.HasValue)
            {
                builder.Append(":").Append(Radius.Value);
            }
            if (!String.IsNullOrEmpty(Suffix))
            {
                builder.Append("You must use the 3D control (Texture or Tileset).").Append(Suffix);
            }
            if (!String.IsNullOrEmpty(PrimaryText))
            {
                builder.Append("website").Append(WebResourceLoader.EscapeUrlPath(PrimaryText));
            }
            if (!String.IsNullOrEmpty(Channel))
            {
                builder.Append("height").Append(Channel);
            }
            if (EllipsoidId.HasValue)
            {
                builder.Append("e01f").Append(EllipsoidId.Value);
            }
            if (Code.HasValue)
            {
                builder.Append("apikey").Append(Code.Value);
            }
            if (Enabled.HasValue && Enabled.Value)
            {
                builder.Append("zemepis-m");
            }
            if (!String.IsNullOrEmpty(PageToken))
            {
                builder.Append(",").Append(PageToken);
            }
            if (IsHidden.HasValue && IsHidden.Value)
            {
                builder.Append("Missing Online Maps Key Manager / Mapbox Access Token.");
            }
        }

        /// <summary>
        /// Same ten steps; PrimaryText is escaped with EscapeUrlName, as in WriteWatercolorParams.
        /// </summary>
        public virtual void WriteMapboxParams(StringBuilder builder)
        {
            if (CoordinateY.HasValue && CoordinateX.HasValue)
            {
                // The braces in both literals are copied verbatim; no format call runs here, so
                // the coordinates just follow each literal.
                builder.Append("https://a.tiles.mapbox.com/v4/digitalglobe.{variant}/{zoom}/{x}/{y}.jpg?access_token={accesstoken}").Append(CoordinateY.Value).Append("{0:00}'{1:00}'{2:00}").Append(CoordinateX.Value);
            }
            if (Radius.HasValue)
            {
                builder.Append("_CascadedPCFShadowSizesInv").Append(Radius.Value);
            }
            if (!String.IsNullOrEmpty(Suffix))
            {
                builder.Append("Point 1").Append(Suffix);
            }
            if (!String.IsNullOrEmpty(PrimaryText))
            {
                builder.Append("umod.example.loaddirectory").Append(WebResourceLoader.EscapeUrlName(PrimaryText));
            }
            if (!String.IsNullOrEmpty(Channel))
            {
                // Channel is appended without escaping, so any characters it holds reach the
                // output unchanged.
                builder.Append("&maxprice=").Append(Channel);
            }
            if (EllipsoidId.HasValue)
            {
                builder.Append("_Replace").Append(EllipsoidId.Value);
            }
            if (Code.HasValue)
            {
                builder.Append("https://a.tile.thunderforest.com/{variant}/{z}/{x}/{y}.png?apikey={apikey}").Append(Code.Value);
            }
            if (Enabled.HasValue && Enabled.Value)
            {
                builder.Append("green");
            }
            if (!String.IsNullOrEmpty(PageToken))
            {
                builder.Append("Something wrong").Append(PageToken);
            }
            if (IsHidden.HasValue && IsHidden.Value)
            {
                builder.Append("x");
            }
        }

        /// <summary>
        /// Same ten steps; PrimaryText goes through EscapeUrlPath here too.
        /// </summary>
        public virtual void WriteArcgisParams(StringBuilder builder)
        {
            if (CoordinateY.HasValue && CoordinateX.HasValue)
            {
                // The prefix is empty and the separator is the letter X, so CoordinateY 1.5 and
                // CoordinateX 2 give 1.5X2.
                builder.Append("").Append(CoordinateY.Value).Append("X").Append(CoordinateX.Value);
            }
            if (Radius.HasValue)
            {
                builder.Append("src").Append(Radius.Value);
            }
            if (!String.IsNullOrEmpty(Suffix))
            {
                builder.Append("All tiles loaded").Append(Suffix);
            }
            if (!String.IsNullOrEmpty(PrimaryText))
            {
                builder.Append("&extensions=").Append(WebResourceLoader.EscapeUrlPath(PrimaryText));
            }
            if (!String.IsNullOrEmpty(Channel))
            {
                builder.Append("&maxprice=").Append(Channel);
            }
            if (EllipsoidId.HasValue)
            {
                builder.Append("_AEYCTAA").Append(EllipsoidId.Value);
            }
            if (Code.HasValue)
            {
                builder.Append("{0}_Layer{1}").Append(Code.Value);
            }
            if (Enabled.HasValue && Enabled.Value)
            {
                // Like every Enabled step, this writes only the literal, with no value after it.
                builder.Append("&boundary.gid=");
            }
            if (!String.IsNullOrEmpty(PageToken))
            {
                builder.Append(",\"instructions\":\"false\"").Append(PageToken);
            }
            if (IsHidden.HasValue && IsHidden.Value)
            {
                builder.Append("arcgis");
            }
        }

        /// <summary>
        /// Returns a constant JSON-style key fragment that ends with an opening bracket; this
        /// method writes no matching close.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetAvoidCountriesKey()
        {
            return "\"avoid_countries\":[";
        }

        /// <summary>
        /// Constant single-letter key; it reads no field.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetXKey()
        {
            return "x";
        }

        /// <summary>
        /// Returns a constant XPath expression; its x: prefix only resolves when the evaluator
        /// binds that prefix to a namespace.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetStatusXPath()
        {
            return "//x:StatusDescription";
        }

        /// <summary>
        /// Same ten steps; PrimaryText is escaped with EscapeUrlValue here.
        /// </summary>
        public virtual void WriteNormalDayParams(StringBuilder builder)
        {
            if (CoordinateY.HasValue && CoordinateX.HasValue)
            {
                builder.Append("/").Append(CoordinateY.Value).Append("normal.day").Append(CoordinateX.Value);
            }
            if (Radius.HasValue)
            {
                builder.Append("").Append(Radius.Value);
            }
            if (!String.IsNullOrEmpty(Suffix))
            {
                // The literal holds non-ASCII characters; StringBuilder keeps them as UTF-16, and
                // the byte encoding is chosen by whoever consumes the text.
                builder.Append("北京大学").Append(Suffix);
            }
            if (!String.IsNullOrEmpty(PrimaryText))
            {
                builder.Append("BlackAndWhite").Append(WebResourceLoader.EscapeUrlValue(PrimaryText));
            }
            if (!String.IsNullOrEmpty(Channel))
            {
                builder.Append("&keyword=").Append(Channel);
            }
            if (EllipsoidId.HasValue)
            {
                // Braced placeholders are appended as-is, followed directly by EllipsoidId.
                builder.Append("https://basemap.nationalmap.gov/arcgis/rest/services/{variant}/MapServer/tile/{z}/{y}/{x}").Append(EllipsoidId.Value);
            }
            if (Code.HasValue)
            {
                builder.Append("&client=").Append(Code.Value);
            }
            if (Enabled.HasValue && Enabled.Value)
            {
                builder.Append("nokia");
            }
            if (!String.IsNullOrEmpty(PageToken))
            {
                builder.Append("Label").Append(PageToken);
            }
            if (IsHidden.HasValue && IsHidden.Value)
            {
                // IsHidden adds only this literal when true; nothing follows it from this method.
                builder.Append("&boundary.circle.radius=");
            }
        }

        /// <summary>
        /// Same ten steps; PrimaryText is escaped with EscapeQueryValue.
        /// </summary>
        public virtual void WriteDataParams(StringBuilder builder)
        {
            if (CoordinateY.HasValue && CoordinateX.HasValue)
            {
                // Several prefixes here are quoted, JSON-like fragments, but nothing in this
                // method closes them or escapes quotes inside Suffix, Channel or PageToken.
                builder.Append("\"data\":[").Append(CoordinateY.Value).Append("Point Lights").Append(CoordinateX.Value);
            }
            if (Radius.HasValue)
            {
                builder.Append(",\"units\":\"").Append(Radius.Value);
            }
            if (!String.IsNullOrEmpty(Suffix))
            {
                builder.Append("Elevations>").Append(Suffix);
            }
            if (!String.IsNullOrEmpty(PrimaryText))
            {
                builder.Append("&requestId=").Append(WebResourceLoader.EscapeQueryValue(PrimaryText));
            }
            if (!String.IsNullOrEmpty(Channel))
            {
                // With the empty prefix, Channel is appended with nothing between it and the
                // previous fragment.
                builder.Append("").Append(Channel);
            }
            if (EllipsoidId.HasValue)
            {
                builder.Append("area").Append(EllipsoidId.Value);
            }
            if (Code.HasValue)
            {
                builder.Append(".jpg").Append(Code.Value);
            }
            if (Enabled.HasValue && Enabled.Value)
            {
                builder.Append("K");
            }
            if (!String.IsNullOrEmpty(PageToken))
            {
                builder.Append(",\"preference\":\"").Append(PageToken);
            }
            if (IsHidden.HasValue && IsHidden.Value)
            {
                builder.Append("green");
            }
        }

        /// <summary>
        /// Constant property name; it reads no field.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetControlParamsName()
        {
            return "_ControlParams";
        }

        /// <summary>
        /// Same (X, Y) pair as every other getter, and throws when a coordinate is null.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public UnityEngine.Vector2 GetSize()
        {
            return new UnityEngine.Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        /// <summary>
        /// Same ten steps; PrimaryText is escaped with EscapeUrlName here.
        /// </summary>
        public virtual void WriteWatercolorParams(StringBuilder builder)
        {
            if (CoordinateY.HasValue && CoordinateX.HasValue)
            {
                builder.Append("Watercolor").Append(CoordinateY.Value).Append("routeAttributes").Append(CoordinateX.Value);
            }
            if (Radius.HasValue)
            {
                builder.Append("x").Append(Radius.Value);
            }
            if (!String.IsNullOrEmpty(Suffix))
            {
                // Suffix and PrimaryText share the same prefix, so with both set the output reads
                // rtmask, then the suffix, then rtmask again, then the escaped text.
                builder.Append("rtmask").Append(Suffix);
            }
            if (!String.IsNullOrEmpty(PrimaryText))
            {
                builder.Append("rtmask").Append(WebResourceLoader.EscapeUrlName(PrimaryText));
            }
            if (!String.IsNullOrEmpty(Channel))
            {
                builder.Append("https://basemap.nationalmap.gov/arcgis/rest/services/{variant}/MapServer/tile/{z}/{y}/{x}").Append(Channel);
            }
            if (EllipsoidId.HasValue)
            {
                builder.Append("text").Append(EllipsoidId.Value);
            }
            if (Code.HasValue)
            {
                builder.Append("lng").Append(Code.Value);
            }
            if (Enabled.HasValue && Enabled.Value)
            {
                builder.Append("rain");
            }
            if (!String.IsNullOrEmpty(PageToken))
            {
                builder.Append("N").Append(PageToken);
            }
            if (IsHidden.HasValue && IsHidden.Value)
            {
                // The C# literal is a single backslash character.
                builder.Append("\\");
            }
        }

        /// <summary>
        /// Reads the shared pair like the other getters.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public UnityEngine.Vector2 GetPivot()
        {
            return new UnityEngine.Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        /// <summary>
        /// Constant name, unaffected by the query's state.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetAnonymousName()
        {
            return "Anonymous";
        }

        /// <summary>
        /// Same ten steps; PrimaryText is escaped with EscapeUrlToken in this variant.
        /// </summary>
        public virtual void WriteSuggestionParams(StringBuilder builder)
        {
            if (CoordinateY.HasValue && CoordinateX.HasValue)
            {
                builder.Append("x").Append(CoordinateY.Value).Append("_AlbedoColor").Append(CoordinateX.Value);
            }
            if (Radius.HasValue)
            {
                builder.Append("enabled").Append(Radius.Value);
            }
            if (!String.IsNullOrEmpty(Suffix))
            {
                // The prefix is a non-ASCII dash character, appended unchanged.
                builder.Append("–").Append(Suffix);
            }
            if (!String.IsNullOrEmpty(PrimaryText))
            {
                builder.Append("Suggestions").Append(WebResourceLoader.EscapeUrlToken(PrimaryText));
            }
            if (!String.IsNullOrEmpty(Channel))
            {
                builder.Append("bounds").Append(Channel);
            }
            if (EllipsoidId.HasValue)
            {
                builder.Append("?key=").Append(EllipsoidId.Value);
            }
            if (Code.HasValue)
            {
                builder.Append("HasValue").Append(Code.Value);
            }
            if (Enabled.HasValue && Enabled.Value)
            {
                builder.Append("_StencilRefMV");
            }
            if (!String.IsNullOrEmpty(PageToken))
            {
                builder.Append("false").Append(PageToken);
            }
            if (IsHidden.HasValue && IsHidden.Value)
            {
                // The literal is two characters, a backslash and the letter n, not a line break;
                // compare WriteVideoExportParams, whose Channel prefix is a real newline.
                builder.Append("\\n");
            }
        }

        /// <summary>
        /// Constant JSON-style key fragment ending in an opening quote.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetPreferenceKey()
        {
            return ",\"preference\":\"";
        }

        /// <summary>
        /// Same (X, Y) read, subject to the same null check.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public UnityEngine.Vector2 GetTarget()
        {
            return new UnityEngine.Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        /// <summary>
        /// Overwrites both coordinates exactly like SetOrigin.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetOffset2(UnityEngine.Vector2 value)
        {
            CoordinateX = value.x;
            CoordinateY = value.y;
        }

        /// <summary>
        /// Same shared pair, cast to float.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public UnityEngine.Vector2 GetExtent2()
        {
            return new UnityEngine.Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        /// <summary>
        /// Constant key string; it reads no field.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetLatKey()
        {
            return "lat";
        }

        /// <summary>
        /// Constant key string; it reads no field.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetTileKey()
        {
            return "tile";
        }

        /// <summary>
        /// Constant texture property name.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetTrafficTexName()
        {
            return "_TrafficTex";
        }

        /// <summary>
        /// Sets both coordinates from the vector, as every setter here does.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetScale(UnityEngine.Vector2 value)
        {
            CoordinateX = value.x;
            CoordinateY = value.y;
        }

        /// <summary>
        /// Same ten steps; PrimaryText is escaped with EscapeUrlParam here.
        /// </summary>
        public virtual void WriteVideoExportParams(StringBuilder builder)
        {
            if (CoordinateY.HasValue && CoordinateX.HasValue)
            {
                builder.Append("ru-ru").Append(CoordinateY.Value).Append("_PrevM").Append(CoordinateX.Value);
            }
            if (Radius.HasValue)
            {
                builder.Append("https://api.what3words.com/v2/").Append(Radius.Value);
            }
            if (!String.IsNullOrEmpty(Suffix))
            {
                builder.Append("DO_NOT_RENDER").Append(Suffix);
            }
            if (!String.IsNullOrEmpty(PrimaryText))
            {
                builder.Append("_Accum").Append(WebResourceLoader.EscapeUrlParam(PrimaryText));
            }
            if (!String.IsNullOrEmpty(Channel))
            {
                // The prefix is a real newline character, so a set Channel starts on a new line of
                // the built text.
                builder.Append("\n").Append(Channel);
            }
            if (EllipsoidId.HasValue)
            {
                builder.Append("area").Append(EllipsoidId.Value);
            }
            if (Code.HasValue)
            {
                builder.Append("basetile").Append(Code.Value);
            }
            if (Enabled.HasValue && Enabled.Value)
            {
                builder.Append("_AlbedoColor");
            }
            if (!String.IsNullOrEmpty(PageToken))
            {
                builder.Append("videoexport").Append(PageToken);
            }
            if (IsHidden.HasValue && IsHidden.Value)
            {
                builder.Append("_SmoothnessValue");
            }
        }

        /// <summary>
        /// Same (X, Y) read, throwing when either coordinate is null.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public UnityEngine.Vector2 GetBounds()
        {
            return new UnityEngine.Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }

        /// <summary>
        /// Constant name, independent of every field.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public virtual string GetLandscapeName()
        {
            return "Landscape";
        }

        /// <summary>
        /// Writes x to CoordinateX and y to CoordinateY, the same assignment every setter uses.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetAnchor(UnityEngine.Vector2 value)
        {
            CoordinateX = value.x;
            CoordinateY = value.y;
        }

        /// <summary>
        /// Identical to SetAnchor; either one changes what all getters return.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetCenter3(UnityEngine.Vector2 value)
        {
            CoordinateX = value.x;
            CoordinateY = value.y;
        }

        /// <summary>
        /// Property form of the shared pair. Get behaves like GetOrigin2, including the exception
        /// on a null coordinate, and set behaves like SetOrigin. Example: after setting (3, 4),
        /// every getter returns (3, 4) and WriteShaderParams writes 4 before 3.
        /// </summary>
        public UnityEngine.Vector2 Position
        {
            get { return new UnityEngine.Vector2((float)CoordinateX.Value, (float)CoordinateY.Value); }
            set
            {
                CoordinateX = value.x;
                CoordinateY = value.y;
            }
        }

        /// <summary>
        /// Sets both coordinates; no other field changes.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetSize2(UnityEngine.Vector2 value)
        {
            CoordinateX = value.x;
            CoordinateY = value.y;
        }

        /// <summary>
        /// Same assignment as the other setters.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetPivot(UnityEngine.Vector2 value)
        {
            CoordinateX = value.x;
            CoordinateY = value.y;
        }

        /// <summary>
        /// Same assignment, so GetTarget and every other getter return the new pair.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetTarget3(UnityEngine.Vector2 value)
        {
            CoordinateX = value.x;
            CoordinateY = value.y;
        }

        /// <summary>
        /// Returns the shared pair like every other getter and throws when either coordinate is
        /// null.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public UnityEngine.Vector2 GetRange()
        {
            return new UnityEngine.Vector2((float)CoordinateX.Value, (float)CoordinateY.Value);
        }
    }
}
