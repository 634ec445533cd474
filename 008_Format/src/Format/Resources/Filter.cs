/*
 * Holds a filter's settings as JSON and as a database row. Only the fields marked for JSON are
 * written out. The display settings below them come back on load only because Deserialize pulls
 * them out of the free-form Data object. ToFilterTable puts the whole indented JSON text in the
 * row's Data column, next to Id and Name.
 */
using Newtonsoft.Json;
using WelmeTor.LiveLink;
using WelmeTor.Format.Resources.Geometry;
using WelmeTor.Json;
using System;
using System.Collections.Generic;
using WelmeTor.Format.Formatter;

namespace WelmeTor.Format.Resources
{
    public class FilterTable
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// With opt-in serialization only members marked JsonProperty reach the JSON text.
    /// IsFilterVisible, AreFilterElementsVisible, Transparency, ForegroundColor and ElementIds
    /// survive a round trip only if Data carries them under those same key names.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Filter
    {
        [JsonProperty] public string Name;
        [JsonProperty] public int Id;
        [JsonProperty] public Source Source;
        [JsonProperty] public string Version;
        /// <summary>
        /// This is skipped when null on write, so a filter without Data produces JSON with no Data
        /// key. Deserialize then keeps the constructor defaults for every display setting.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public JsonObject Data; 
        
        //Extended data object to unfold itself
        public bool IsFilterVisible;
        public bool AreFilterElementsVisible;
        public float Transparency;
        public Color ForegroundColor;
        public List<int> ElementIds = new List<int>();
        
        /// <summary>
        /// Newtonsoft runs this constructor before it applies JSON values, so these are the values
        /// a filter keeps for anything the JSON does not set.
        /// </summary>
        public Filter()
        {
            IsFilterVisible = AreFilterElementsVisible = false;
            ElementIds = new List<int>();
            Id = -1;
            Name = "None";
            Source = new Source { Type = Source.Types.Generic, Version = "None" };
            ForegroundColor = Color.white;
            Transparency = 0f;
        }
        
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public FilterTable ToFilterTable()
        {
            return new FilterTable
            {
                Id = Id,
                Name = Name,
                Data = Serialize()
            };
        }
    
        public static Filter Deserialize(string content)
        {
            // If content is the JSON literal null, this returns null, and the check below passes
            // that null straight back to the caller.
            Filter filter = JsonConvert.DeserializeObject<Filter>(content);
            
            if (filter != null && filter.Data != null)
            {
                // Each key is copied only when IsNullOrEmpty reports it present and non-empty, so
                // an absent key leaves the constructor default in place.
                if (!filter.Data.IsNullOrEmpty("IsFilterVisible"))
                    filter.IsFilterVisible = filter.Data["IsFilterVisible"].AsBoolValue;
                if (!filter.Data.IsNullOrEmpty("AreFilterElementsVisible"))
                    filter.AreFilterElementsVisible = filter.Data["AreFilterElementsVisible"].AsBoolValue;
                if (!filter.Data.IsNullOrEmpty("Transparency"))
                    filter.Transparency = filter.Data["Transparency"].AsFloatValue;
                if (!filter.Data.IsNullOrEmpty("ForegroundColor"))
                {
                    JsonArray data = filter.Data["ForegroundColor"].AsArray;
                    // Only a three-element array is used, read as red, green and blue, with alpha
                    // always set to 1. For example, [1, 0.5, 0] gives an opaque color with those
                    // channels. Any other length leaves ForegroundColor unchanged.
                    if (data.Count == 3)
                    {
                        Geometry.Vector3 rgb = data.AsVector3;
                        filter.ForegroundColor = new Color(rgb.X, rgb.Y, rgb.Z, 1);
                    }
                }
                if (!filter.Data.IsNullOrEmpty("ElementIds"))
                {
                    JsonArray jArray = filter.Data["ElementIds"].AsArray;
                    // ElementIds is not a JSON property, so the list starts empty from the
                    // constructor and holds only the ids appended here.
                    for(int i = 0; i < jArray.Count; i++)
                    {
                        // An exception while converting one entry is swallowed and that entry is
                        // left out, so the rest of the array still loads.
                        try
                        {
                            filter.ElementIds.Add(jArray[i].AsIntValue);
                        }
                        catch
                        {
                            //not supposed to happen
                        }
                    }
                }
            }
            return filter;
        }
    }
}
