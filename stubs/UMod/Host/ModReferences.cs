// Stand-in for the UMod host (UMod runtime): IModReferences, the loaded mods that a mod references (the first is its primary one).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UMod
{
    internal sealed class ModReferences : IModReferences
    {
        private readonly List<ModHost> hosts;

        public ModReferences(IEnumerable<ModHost> hosts) { this.hosts = hosts.ToList(); }

        public bool HasReferences => hosts.Count > 0;
        public int ReferenceCount => hosts.Count;
        public bool Exists(string referenceName) => Find(referenceName) != null;
        public IModNameInfo[] FindAllNames() => hosts.Select(h => h.CurrentMod.NameInfo).ToArray();
        public IModReference[] FindAll() => hosts.Select(h => (IModReference)new ModReference(h)).ToArray();
        public IModReference Find(string referenceName) =>
            hosts.Where(h => string.Equals(h.CurrentMod.NameInfo.ModName, referenceName, StringComparison.OrdinalIgnoreCase)).Select(h => new ModReference(h)).FirstOrDefault();
        public IModReference FindPrimary() => hosts.Count > 0 ? new ModReference(hosts[0]) : null;
    }
}
