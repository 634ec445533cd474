// Stand-in for UnityEngine.ResourceRequest: a resource loaded asynchronously (here at once).
namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
