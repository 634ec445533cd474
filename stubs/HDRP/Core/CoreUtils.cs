// Stand-in for SRP core's CoreUtils: the helpers the effects call.
namespace UnityEngine.Rendering
{
    public static class CoreUtils
    {
        public static void Destroy(Object obj)
        {
            if (obj != null) Object.Destroy(obj);
        }
    }
}
