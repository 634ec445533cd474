// Stand-in for the UMod host (UMod runtime): one scene of a mod's bundle, loaded through the engine's SceneManager.
using UnityEngine.SceneManagement;

namespace UMod
{
    internal sealed class ModScene : ModAssetInfo, IModScene
    {
        private readonly ModHost host;

        public ModScene(ModHost host, int assetID, string fullName) : base(assetID, fullName) { this.host = host; }

        public override bool IsLoaded => SceneManager.GetActiveScene().name == Name;
        public override bool IsAlive => host.IsModLoaded;

        public void Load(bool aditive = false)
        {
            if (host.Security.CanLoadScenes) SceneManager.LoadScene(Name, aditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
        }

        public ModAsyncOperation LoadAsync(bool additive = false)
        {
            if (!host.Security.CanLoadScenes) return ModAsyncOperation.Error("The host does not let mods load scenes");
            return host.RunAsync(SceneManager.LoadSceneAsync(Name, additive ? LoadSceneMode.Additive : LoadSceneMode.Single));
        }
    }
}
