namespace WelmeTor.Json
{
    /// <summary>
    /// Used in case of serialization
    /// </summary>
    public interface IJsonNode
    {
        /// <summary>
        /// Gets the json node
        /// </summary>
        JsonNode ToJsonNode();
    }
}
