// Stand-in for FloatParameter: an effect's float setting.
namespace UnityEngine.Rendering.PostProcessing
{
    [System.Serializable]
    public class FloatParameter
    {
        public float value;
        public bool overrideState;
    }
}
