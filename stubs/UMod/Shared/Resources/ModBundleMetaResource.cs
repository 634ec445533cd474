// Stand-in for UMod's runtime library (UMod.Shared.Resources.ModBundleMetaResource): what a mod's asset bundle holds
// (its name, asset names and scene paths), kept beside the bundle in the archive so the host can index it unloaded.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UMod.Shared.Resources
{
    public sealed class ModBundleMetaResource : ModArchiveResource
    {
        public string BundleName { get; set; } = string.Empty;
        public List<string> AssetNames { get; } = new List<string>();
        public List<string> ScenePaths { get; } = new List<string>();

        public override IEnumerator ModWriteToArchive(Stream stream, ModArchiveOperation operation)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(BundleName);
            foreach (List<string> names in new[] { AssetNames, ScenePaths })
            {
                writer.Write(names.Count);
                foreach (string name in names) writer.Write(name);
            }
            yield break;
        }

        public override IEnumerator ModReadFromArchive(Stream stream, ModArchiveOperation operation)
        {
            BinaryReader reader = new BinaryReader(stream);
            BundleName = reader.ReadString();
            foreach (List<string> names in new[] { AssetNames, ScenePaths })
            {
                names.Clear();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++) names.Add(reader.ReadString());
            }
            MarkAsLoaded();
            yield break;
        }
    }
}
