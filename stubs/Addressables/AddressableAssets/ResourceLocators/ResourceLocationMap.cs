// Stand-in for Addressables' ResourceLocationMap: the catalogue's keys.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public class ResourceLocationMap : IResourceLocator
    {
        private readonly List<object> keys;

        public ResourceLocationMap(IEnumerable<string> keys) { this.keys = keys.Distinct().Cast<object>().ToList(); }

        public IEnumerable<object> Keys => keys;
    }
}
