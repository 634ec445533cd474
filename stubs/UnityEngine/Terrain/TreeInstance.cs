// Stand-in for UnityEngine.TreeInstance: one tree on a terrain (position normalized to the terrain, its scales and kind).
namespace UnityEngine
{
    public struct TreeInstance
    {
        public Vector3 position;
        public float widthScale;
        public float heightScale;
        public int prototypeIndex;
    }
}
