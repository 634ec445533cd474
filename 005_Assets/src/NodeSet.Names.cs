// The JSON array's adders under the names the JSON object calls them.
public partial class NodeSet
{
    /// <summary>
    /// Thin aliases that add exactly what AddChild and AppendNodeSet add.
    /// </summary>
    public void AddChildDirect(JsonNode2 node) { AddChild(node); }
    public void MergeNodesDirect(NodeSet other) { AppendNodeSet(other); }
}
