// Stand-in for GPU Instancer's prefab prototype.
namespace GPUInstancer
{
    public class GPUInstancerPrefabPrototype : GPUInstancerPrototype
    {
        public bool enableRuntimeModifications;
        public bool autoUpdateTransformData;
        public bool addRemoveInstancesAtRuntime;
        public bool addRuntimeHandlerScript;
    }
}
