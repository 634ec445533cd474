/*
 * Names the application a manifest came from and that application's version. Json.NET writes the
 * type as its enum name and leaves the version out when it is null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelmeTor.Format
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Source
    {
        public enum Types
        {
            Generic, Revit, SketchUp, ArchiCAD, Navisworks, Rhino, Obj, FBX, Standard, IFC, BIM360, NONE
        }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public Types Type;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Version;

        public Source()
        {
            // Generic is also what GetSourceType returns for names it does not know, so a default
            // Source and an unknown name look the same.
            Type = Types.Generic;
            Version = null;
        }

        /// <summary>
        /// Matches enum names exactly and by case. Any other string, including null, "Generic" and
        /// "NONE", gives Generic.
        /// </summary>
        public static Types GetSourceType(string str) {
            switch (str)
            {
                case "ArchiCAD":
                    return Types.ArchiCAD;
                case "FBX":
                    return Types.FBX;
                case "Navisworks":
                    return Types.Navisworks;
                case "SketchUp":
                    return Types.SketchUp;
                case "Rhino":
                    return Types.Rhino;
                case "Revit":
                    return Types.Revit;
                case "Obj":
                    return Types.Obj;
                case "BIM360":
                    return Types.BIM360;
                case "Standard":
                    return Types.Standard;
                case "IFC":
                    return Types.IFC;
                default:
                    return Types.Generic;
            }
        }
    }
}
