/*
 * Viewport record linked by IDs to an issue, backend, project and file, with camera, screenshots,
 * AR data and clipping planes. With MemberSerialization.OptOut, Json.NET serializes every public
 * member unless it is marked ignored. Dates are kept as strings, and Extensions starts as an empty
 * JObject.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace WelmeTor.Common.Hub
{
    [JsonObject(MemberSerialization.OptOut)]
    public class Viewport
    {
        public Dictionary<string, string>   AdditionalScreenshots;
        public string                       ID;
        public string                       IssueID;
        public string                       Backend;
        public string                       ProjectID;
        public string                       FileID;
        public string                       Name;
        public PerspectiveCamera            PerspectiveCamera;
        public string                       Screenshot;
        public AR                           AR;
        public string                       CreationDate;
        public string                       ModifiedDate;
        public List<ClippingPlane>          ClippingPlanes;
        public JObject                      Extensions = new JObject();
    }
}
