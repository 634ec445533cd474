// Stand-in for SRDebugger's options registry: the option containers whose properties the debug panel shows.
using System.Collections.Generic;

namespace SRDebugger.Internal
{
    public class InternalOptionsRegistry
    {
        private readonly List<object> containers = new List<object>();

        public IReadOnlyList<object> Containers => containers;

        public void AddOptionContainer(object obj) { if (!containers.Contains(obj)) containers.Add(obj); }
    }
}
