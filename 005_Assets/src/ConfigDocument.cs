using System.Collections.Generic;

public partial class ConfigDocument : LoadOperation
{
    /// <summary>
    /// Overpass API endpoint. Query text is appended directly after "data=", so it must be
    /// URL-encoded, or characters like '&amp;', '#' or spaces will split or truncate the parameter.
    /// </summary>
    private static string OverpassUrl = "https://overpass-api.de/api/interpreter?data=";

    public partial class ConfigNode
    {
        /// <summary>
        /// Node name. (E.g: &lt;div class="foo" id="bar"&gt; is the Xml node, which's Name value will be "div" since it's a &lt;div&gt;, and will have two Attributes, one "class" and one "id".
        /// </summary>
        public string TagName;

        /// <summary>
        /// Children inside this node. Can be null.
        /// </summary>
        public List<ConfigDocument.ConfigNode> Children;

        /// <summary>
        /// The attributes of this node.
        /// </summary>
        public string[] Keys;

        /// <summary>
        /// The value of each attribute in <see cref="Keys"/> matching by its index.
        /// </summary>
        public string[] Values;

        public string Name;

        private int textLength;
        private int pairCount;
        private int PairIndex;
    }
}
