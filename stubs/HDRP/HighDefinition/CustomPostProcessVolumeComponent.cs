// Stand-in for HDRP's CustomPostProcessVolumeComponent: a volume component whose Render the pipeline calls each
// frame (after Setup once), from its source target into its destination; Cleanup when it is released.
namespace UnityEngine.Rendering.HighDefinition
{
    public abstract class CustomPostProcessVolumeComponent : VolumeComponent
    {
        public virtual CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.AfterPostProcess;

        public virtual void Setup() { }

        public abstract void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination);

        public virtual void Cleanup() { }
    }
}
