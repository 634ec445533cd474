/*
 * Base class for materials stored as JSON. It carries a name, id, source and version, plus either
 * a standard material block or a free-form data object. Subclasses reuse Serialize and the generic
 * Deserialize.
 */
using Newtonsoft.Json;
using System;
using WelmeTor.LiveLink;
using WelmeTor.Json;

namespace WelmeTor.Format.Resources
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class MaterialJson
    {
        [JsonProperty] public string Name;
        [JsonProperty] public int Id;
        [JsonProperty] public Source Source;
        [JsonProperty] public string Version;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public LiveLink.Material StandardData;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public JsonObject Data;

        protected MaterialJson()
        {
            Name = "";
            Id = 0;
            Source = new Source();
            Source.Type = Source.Types.Generic;
            
            // Version defaults to the version of the assembly running this code. Deserialized JSON
            // that has a Version key overwrites it.
            Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
       
        public string Serialize() => JsonConvert.SerializeObject(this, Formatting.Indented);
 
        
        public static T Deserialize<T>(string content) where T : MaterialJson => JsonConvert.DeserializeObject<T>(content);
    }
}
