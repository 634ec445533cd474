// Stand-in for the UMod host (UMod runtime): IModScenes over the scenes of a mod's bundle.
namespace UMod
{
    internal sealed class ModScenes : ModAssetIndex<IModScene>, IModScenes
    {
        private readonly ModHost host;

        public ModScenes(ModHost host)
        {
            this.host = host;
            if (host.Bundle == null) return;
            foreach (string path in host.Bundle.GetAllScenePaths()) items.Add(new ModScene(host, items.Count, path));
        }

        public bool CanLoadScenes => host.Security.CanLoadScenes;
        public int SceneCount => items.Count;
        public IModScene DefaultScene => items.Count > 0 ? items[0] : null;

        public void Load(string nameOrPath, bool additive = false) => Find(nameOrPath)?.Load(additive);
        public void Load(int sceneID, bool additive = false) => Find(sceneID)?.Load(additive);
        public ModAsyncOperation LoadAsync(string nameOrPath, bool additive = false) => Find(nameOrPath)?.LoadAsync(additive) ?? ModAsyncOperation.Error("No scene '" + nameOrPath + "' in the mod");
        public ModAsyncOperation LoadAsync(int sceneID, bool additive = false) => Find(sceneID)?.LoadAsync(additive) ?? ModAsyncOperation.Error("No scene " + sceneID + " in the mod");
    }
}
