/*
 * Holds a mod's name and version and writes them to a binary stream as two strings, name first.
 * OnModDeserialize reads them back in the same order.
 */
using System.IO;

namespace UMod.Shared
{
    internal sealed class ModNameInfo : IModNameInfo, IModSerialize
    {
        private string modName = string.Empty;
        /// <summary>
        /// The version defaults to 1.0.0 until it is set or deserialized.
        /// </summary>
        private string modVersion = "1.0.0";

        public string ModName { get { return modName; } set { modName = value; } }
        public string ModVersion { get { return modVersion; } set { modVersion = value; } }

        public void OnModSerialize(BinaryWriter stream)
        {
            stream.Write(modName);
            stream.Write(modVersion);
        }

        public void OnModDeserialize(BinaryReader stream)
        {
            modName = stream.ReadString();
            modVersion = stream.ReadString();
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}", modName, modVersion);
        }
    }
}
