/*
 * Contract for types that can turn themselves into a JsonNode.
 */
namespace WelmeTor.Json
{
    public interface IJsonNode
    {
        JsonNode ToJsonNode();
    }
}
