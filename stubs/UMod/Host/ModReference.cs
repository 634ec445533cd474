// Stand-in for the UMod host (UMod runtime): IModReference, another loaded mod that a mod names as a reference.
namespace UMod
{
    internal sealed class ModReference : IModReference
    {
        private readonly ModHost host;

        public ModReference(ModHost host) { this.host = host; }

        public IModNameInfo NameInfo => host.CurrentMod.NameInfo;
        public IModAssets ReferenceAssets => host.Assets;
        public IModScenes ReferenceScenes => host.Scenes;
    }
}
