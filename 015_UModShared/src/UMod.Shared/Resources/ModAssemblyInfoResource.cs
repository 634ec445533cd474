/*
 * Stores the assembly entries of a mod archive and writes or reads them as a count followed by
 * each entry's own binary form. Both directions are coroutines that yield once per entry, so long
 * lists can be spread over several steps. Reading clears the list first, so a read replaces the
 * entries rather than appending to them.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UMod.Shared.Resources
{
    internal sealed class ModAssemblyInfoResource : ModArchiveResource
    {
        private List<ModAssemblyEntry>    assemblies          = new List<ModAssemblyEntry>();

        /// <summary>
        /// Read-only view over the live list: callers see later additions but can only add through
        /// AddRequirement.
        /// </summary>
        public IList<ModAssemblyEntry> Assemblies { get => assemblies.AsReadOnly(); }

        public ModAssemblyInfoResource() : base() { }

        /// <summary>
        /// Add an assembly entry into this assemblyInfo resource.
        /// </summary>
        public void AddRequirement(ModAssemblyEntry entry)
        {
            assemblies.Add(entry);
        }

        /// <summary>
        /// Write the current imformation into the provided archive.
        /// </summary>
        public override IEnumerator ModWriteToArchive(Stream stream, ModArchiveOperation operation)
        {
            // The writer is not disposed, which leaves the archive stream open for the caller.
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(assemblies.Count);
            for (int i = 0; i < assemblies.Count; i++)
            {
                assemblies[i].OnModSerialize(writer);
                yield return null;
            }
        }

        /// <summary>
        /// Read information from the specified archive.
        /// </summary>
        public override IEnumerator ModReadFromArchive(Stream stream, ModArchiveOperation operation)
        {
            assemblies.Clear();

            BinaryReader reader = new BinaryReader(stream);
            int size = reader.ReadInt32();

            for(int i = 0; i < size; i++)
            {
                ModAssemblyEntry entry = new ModAssemblyEntry();
                entry.OnModDeserialize(reader);
                AddRequirement(entry);
                yield return null;
            }
        }
    }
}
