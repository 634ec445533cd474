/*
 * Holds a vector map style filled from JSON (view settings, sources and a list of layers) and
 * turns a layer's paint data into colors, opacities and flags for a given zoom. Layers are looked
 * up by id, either by exact match or as the nth id containing a substring. A layer's
 * ResolvePaintAlt28 picks a PaintProperty subclass by layer type, and that subclass's constructor
 * walks the paint dictionary and reads each known key through ReadColor, ReadFloat or ReadBool.
 * Those readers accept either a literal value or a dictionary of zoom stops, which ZoomStop parses
 * and brackets around the requested zoom before the reader interpolates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class VectorStyle
{
    public int Version;
    public string StyleName;
    public LayerMetadata Metadata;
    public double[] Center;
    public double Zoom;
    public double Pitch;
    public double Bearing;
    public object Sprite;
    public object Glyphs;
    public string Owner;
    public string Id;
    public object Sources;
    public StyleLayer[] Layers;
    public string Url;
    public string Copyright;
    public string Name;
    public string Language;
    public string Attribution;
    public bool IsLoaded;

    /// <summary>
    /// Exact, case-sensitive match on Id, like FindLayerByName; returns null when no layer has that
    /// id.
    /// </summary>
    public StyleLayer this[string layerName]
    {
        get { return Layers.FirstOrDefault(l => l.Id == layerName); }
    }

    public StyleLayer FindLayerByName(string layerName)
    {
        return Layers.FirstOrDefault(l => l.Id == layerName);
    }

    /// <summary>
    /// Matches layers whose Id contains the given text, keeping Layers order. An index past the end
    /// is clamped to the last match, so three matches and index 5 return the third. No matches
    /// returns null.
    /// </summary>
    public StyleLayer FindNthLayerByName(string layerName, int index)
    {
        StyleLayer[] matches = Layers.Where(l => l.Id.Contains(layerName)).ToArray();
        if (matches.Length == 0)
        {
            return null;
        }
        if (index >= matches.Length)
        {
            return matches[matches.Length - 1];
        }
        return matches[index];
    }

    /// <summary>
    /// Converts HSL with all three inputs in 0..1 to an opaque color. v is the largest channel and
    /// m the smallest, and the hue, scaled into six sextants, picks which channel holds v, which
    /// holds m and which ramps between them. Example: hue 0, saturation 1 and lightness 0.5 give v
    /// 1, m 0, sextant 0 and fract 0, so red (1, 0, 0).
    /// </summary>
    public static Color32 HslToColor(float hue, float saturation, float lightness)
    {
        float r = lightness;
        float g = lightness;
        float b = lightness;
        float v = lightness <= 0.5f ? lightness * (1f + saturation) : lightness + saturation - lightness * saturation;
        // Lightness zero makes v zero, so all channels stay at their starting value of zero, which
        // is black.
        if (v > 0f)
        {
            float m = lightness + lightness - v;
            float sv = (v - m) / v;
            hue *= 6f;
            int sextant = (int)hue;
            // fract is the position within the sextant. mid1 rises from m toward v across it, and
            // mid2 falls from v toward m.
            float fract = hue - sextant;
            float vsf = v * sv * fract;
            float mid1 = m + vsf;
            float mid2 = v - vsf;
            switch (sextant)
            {
                case 0:
                    r = v;
                    g = mid1;
                    b = m;
                    break;
                case 1:
                    r = mid2;
                    g = v;
                    b = m;
                    break;
                case 2:
                    r = m;
                    g = v;
                    b = mid1;
                    break;
                case 3:
                    r = m;
                    g = mid2;
                    b = v;
                    break;
                case 4:
                    r = mid1;
                    g = m;
                    b = v;
                    break;
                case 5:
                    r = v;
                    g = m;
                    b = mid2;
                    break;
            }
        }
        return (Color32)new Color(r, g, b, 1f);
    }

    /// <summary>
    /// Style-level metadata whose fields are read from colon-prefixed keys through JsonAlias.
    /// </summary>
    public class LayerMetadata
    {
        [JsonReader.JsonAlias(new string[] { "mapbox:autocomposite" })]
        public string AutoComposite;
        [JsonReader.JsonAlias(new string[] { "mapbox:type" })]
        public string Type;
        [JsonReader.JsonAlias(new string[] { "mapbox:origin" })]
        public string Origin;
        [JsonReader.JsonAlias(new string[] { "mapbox:groups" })]
        public object Groups;
    }

    /// <summary>
    /// One style layer. Paint resolution reads PaintData, not Paint. SourceLayer is filled from the
    /// hyphenated JSON key.
    /// </summary>
    public class StyleLayer
    {
        public string Id;
        public string Type;
        public object Filter;
        public object Paint;
        public string Source;
        public string[] Tags;
        public object PaintData;
        [JsonReader.JsonAlias(new string[] { "source-layer" })]
        public string SourceLayer;
        public int MinZoom;
        public int MaxZoom;

        /// <summary>
        /// Only "fill" and "background" layers are handled. Any other type is logged and yields
        /// null, so callers must check the result.
        /// </summary>
        public PaintProperty ResolvePaintAlt28(float zoom)
        {
            if (Type == "fill")
            {
                return new PaintProperty.FillPaint(PaintData, zoom);
            }
            if (Type == "background")
            {
                return new PaintProperty.BackgroundPaint(PaintData, zoom);
            }
            Debug.Log("---------------------------------------> " + Type);
            return null;
        }
    }

    /// <summary>
    /// Base for resolved paint. Subclasses read raw property values in their constructors through
    /// these helpers.
    /// </summary>
    public abstract class PaintProperty
    {
        /// <summary>
        /// A string is parsed directly. A dictionary is treated as zoom stops, and the colors of
        /// the two bracketing stops are blended by t. When the zoom lies at or before the first
        /// stop or past the last, only one stop comes back and its color is used as is. Any other
        /// value is logged and gives red.
        /// </summary>
        protected Color ReadColor(object value, float zoom)
        {
            if (value is string)
            {
                return ParseColor((string)value);
            }
            if (value is IDictionary)
            {
                ZoomStop<string> from, to;
                float t;
                if (ZoomStop<string>.InterpolateStops(value, zoom, out from, out to, out t) == 1)
                {
                    return ParseColor(from.Value);
                }
                return Color.Lerp(ParseColor(from.Value), ParseColor(to.Value), t);
            }
            Debug.Log("GetColor error");
            return Color.red;
        }

        /// <summary>
        /// Only strings starting with hsl or rgb (including hsla and rgba) are understood. Anything
        /// else, such as a hex code, is logged and gives red. The input is lowercased first, so the
        /// prefixes match in any case.
        /// </summary>
        private Color ParseColor(string value)
        {
            value = value.ToLower();
            if (value.StartsWith("hsl") || value.StartsWith("rgb"))
            {
                int number = 0;
                int part = 0;
                int divider = 0;
                float[] parts = new float[4];
                Color color;
                // Scans the characters once. Digits accumulate into number, and a comma or closing
                // parenthesis ends a component. Everything else, such as spaces, percent signs and
                // letters, is skipped.
                for (int i = 0; i < value.Length; i++)
                {
                    char c = value[i];
                    if (c == ',' || c == ')')
                    {
                        if (divider > 0)
                        {
                            parts[part] = (float)number / (float)divider;
                        }
                        else
                        {
                            parts[part] = number;
                        }
                        number = divider = 0;
                        part++;
                    }
                    else if (c == '.')
                    {
                        // divider stays zero until a decimal point appears. Each later digit
                        // multiplies it by ten, so "0.5" ends with number 5 and divider 10, giving
                        // 0.5.
                        divider = 1;
                    }
                    else if (c >= '0' && c <= '9')
                    {
                        // 48 is the character code of '0', so this appends the digit's value.
                        number = number * 10 + c - 48;
                        divider *= 10;
                    }
                }
                // hsl components are degrees and percents, so "hsl(120, 50%, 50%)" becomes
                // 120/360, 0.5 and 0.5. rgb components are channels from 0 to 255.
                if (value.StartsWith("hsl"))
                {
                    color = (Color)HslToColor(parts[0] / 360f, parts[1] / 100f, parts[2] / 100f);
                }
                else
                {
                    color = new Color(parts[0] / 255f, parts[1] / 255f, parts[2] / 255f);
                }
                // Alpha is taken only when exactly four components were closed, as in
                // "rgba(255,128,0,0.5)". Otherwise the color keeps the opaque alpha it was built
                // with.
                if (part == 4)
                {
                    color.a = parts[3];
                }
                return color;
            }
            Debug.Log("GetColorFromString error");
            return Color.red;
        }

        /// <summary>
        /// Boolean stops are not blended: the lower bracketing stop, or the single returned stop,
        /// decides. Values that are neither bool nor dictionary give false.
        /// </summary>
        protected bool ReadBool(object value, float zoom)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            if (value is IDictionary)
            {
                ZoomStop<bool> from, to;
                float t;
                ZoomStop<bool>.InterpolateStops(value, zoom, out from, out to, out t);
                return from.Value;
            }
            return false;
        }

        /// <summary>
        /// JSON numbers arrive as double or long, and both are narrowed to float. Stop dictionaries
        /// are interpolated like colors. Any other value falls back to 1.
        /// </summary>
        protected float ReadFloat(object value, float zoom)
        {
            if (value is double)
            {
                return (float)(double)value;
            }
            if (value is long)
            {
                return (long)value;
            }
            if (value is IDictionary)
            {
                ZoomStop<float> from, to;
                float t;
                if (ZoomStop<float>.InterpolateStops(value, zoom, out from, out to, out t) == 1)
                {
                    return from.Value;
                }
                return Mathf.Lerp(from.Value, to.Value, t);
            }
            return 1f;
        }

        /// <summary>
        /// One [zoom, value] pair from a stops array.
        /// </summary>
        private struct ZoomStop<T>
        {
            public float Zoom;
            public T Value;

            /// <summary>
            /// Returns how many stops bracket the zoom. A result of 1 means only from is
            /// meaningful, and 2 means from, to and t describe an interpolation.
            /// </summary>
            public static int InterpolateStops(object data, float zoom, out ZoomStop<T> from, out ZoomStop<T> to, out float t)
            {
                return InterpolateStops(ParseStops(data), zoom, out from, out to, out t);
            }

            private static int InterpolateStops(ZoomStop<T>[] stops, float zoom, out ZoomStop<T> from, out ZoomStop<T> to, out float t)
            {
                to = default(ZoomStop<T>);
                t = 0f;
                // Stops are taken as ordered by ascending zoom. The loop stops at the first stop
                // whose zoom is at or above the query. Example: with stops at 5 and 10 and zoom
                // 7.5, stop 5 is passed and stop 10 matches, giving from 5, to 10 and t 0.5. Zoom
                // 3 matches the first stop and returns 1.
                for (int i = 0; i < stops.Length; i++)
                {
                    if (zoom - stops[i].Zoom < float.Epsilon)
                    {
                        if (i == 0)
                        {
                            from = stops[i];
                            return 1;
                        }
                        from = stops[i - 1];
                        to = stops[i];
                        float range = to.Zoom - from.Zoom;
                        t = (zoom - from.Zoom) / range;
                        return 2;
                    }
                }
                // A zoom beyond every stop keeps the last stop's value.
                from = stops[stops.Length - 1];
                return 1;
            }

            private static ZoomStop<T>[] ParseStops(object data)
            {
                // Expects data to be a dictionary whose "stops" entry is a list of two-element
                // lists.
                List<object> stops = (data as IDictionary)["stops"] as List<object>;
                ZoomStop<T>[] result = new ZoomStop<T>[stops.Count];
                for (int i = 0; i < stops.Count; i++)
                {
                    result[i] = new ZoomStop<T>(stops[i]);
                }
                return result;
            }

            /// <summary>
            /// Zoom accepts a long or a double and defaults to 0 otherwise. The value is converted
            /// to T only from a string, double, long or bool; any other JSON shape gives
            /// default(T).
            /// </summary>
            private ZoomStop(object data)
            {
                List<object> list = data as List<object>;
                if (list[0] is long)
                {
                    Zoom = (long)list[0];
                }
                else if (list[0] is double)
                {
                    Zoom = (float)(double)list[0];
                }
                else
                {
                    Zoom = 0f;
                }
                Type valueType = list[1].GetType();
                if (valueType == typeof(string) || valueType == typeof(double) || valueType == typeof(long) || valueType == typeof(bool))
                {
                    Value = (T)Convert.ChangeType(list[1], typeof(T));
                }
                else
                {
                    Value = default(T);
                }
            }
        }

        public class FillPaint : PaintProperty
        {
            /// <summary>
            /// Nullable, so a property missing from the paint data stays null and can be told apart
            /// from a value that was read.
            /// </summary>
            public Color? FillColor;
            public float? FillOpacity;
            public bool? FillAntialias;

            public FillPaint(object paintData, float zoom)
            {
                foreach (KeyValuePair<string, object> pair in paintData as Dictionary<string, object>)
                {
                    if (pair.Key == "fill-color")
                    {
                        FillColor = ReadColor(pair.Value, zoom);
                    }
                    else if (pair.Key == "fill-opacity")
                    {
                        FillOpacity = ReadFloat(pair.Value, zoom);
                    }
                    else if (pair.Key == "fill-antialias")
                    {
                        FillAntialias = ReadBool(pair.Value, zoom);
                    }
                    else if (pair.Key != "fill-outline-color")
                    {
                        Debug.Log("Paint.Fill: " + pair.Key);
                    }
                }
            }
        }

        public class BackgroundPaint : PaintProperty
        {
            public Color? BackgroundColor;

            /// <summary>
            /// Only background-color is read. Every other key is logged and ignored.
            /// </summary>
            public BackgroundPaint(object paintData, float zoom)
            {
                foreach (KeyValuePair<string, object> pair in paintData as Dictionary<string, object>)
                {
                    if (pair.Key == "background-color")
                    {
                        BackgroundColor = ReadColor(pair.Value, zoom);
                    }
                    else
                    {
                        Debug.Log("Paint.Background: " + pair.Key);
                    }
                }
            }
        }
    }
}
