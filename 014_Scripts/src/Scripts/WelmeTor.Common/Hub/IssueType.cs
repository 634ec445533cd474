using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.Hub
{
    /// <summary>
    /// Information about a type of Issue that's suggested on the starting screen of WelmeTor
    /// </summary>
    public class IssueType
    {
        /// <summary>
        /// Unique ID of the issue type
        /// </summary>
        public string ID;

        /// <summary>
        /// Name of the type of the issue
        /// </summary>
        public string Name;

        /// <summary>
        /// Display order indicating how to order the "types" on starting screen (WelmeTor)
        /// </summary>
        public int OrderIndex;

        /// <summary>
        /// String hecnumeric with the html color #XX#XX#XX (RGB) modifier used to display a color around the chosen type
        /// </summary>
        public string ColorCode;

        /// <summary>
        /// Maintain false for rare issue types and Keep true for normal or common
        /// </summary>
        public bool IsAllowed;

        /// <summary>
        /// Unlike IssueComment and Viewport, this field has no initializer, so it is null unless
        /// the JSON supplies it; check it before reading.
        /// </summary>
        public JObject Extensions;
    }
}
