// Stand-in for Unity's ReflectionProbe.
namespace UnityEngine
{
    public class ReflectionProbe : Behaviour
    {
        public int RenderProbe() => 0;
    }
}
