// Stand-in for UnityEngine.TreePrototype: the prefab of one kind of tree on a terrain.
namespace UnityEngine
{
    public sealed class TreePrototype
    {
        public GameObject prefab { get; set; }
    }
}
