// Stand-in for the UMod runtime's installed-mod info: read from a mod folder's mod.info, which holds the name and
// version (015's ModNameInfo) and, after them, the author, the description and the UMod version it was built with.
using System.IO;
using UMod.Shared;

namespace UMod
{
    internal sealed class ModInfo : IModInfo
    {
        private ModInfo(IModNameInfo nameInfo, string author, string description, string coreVersion)
        {
            NameInfo = nameInfo;
            ModAuthor = author;
            ModDescription = description;
            ModCoreVersion = coreVersion;
        }

        public IModNameInfo NameInfo { get; }
        public string ModAuthor { get; }
        public string ModDescription { get; }
        public string ModCoreVersion { get; }

        public static ModInfo Read(string infoFile)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(infoFile)))
            {
                ModNameInfo nameInfo = new ModNameInfo();
                nameInfo.OnModDeserialize(reader);
                string Next() => reader.BaseStream.Position < reader.BaseStream.Length ? reader.ReadString() : string.Empty;
                string author = Next(), description = Next(), coreVersion = Next();
                return new ModInfo(nameInfo, author, description, coreVersion);
            }
        }
    }
}
