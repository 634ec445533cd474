// Stand-in for the UMod host (UMod runtime): IModSecurity, what the game lets its mods load.
namespace UMod
{
    internal sealed class ModSecurity : IModSecurity
    {
        public ModSecurity(bool canLoadAssets, bool canLoadScenes)
        {
            CanLoadAssets = canLoadAssets;
            CanLoadScenes = canLoadScenes;
        }

        public bool CanLoadAssets { get; }
        public bool CanLoadScenes { get; }
    }
}
