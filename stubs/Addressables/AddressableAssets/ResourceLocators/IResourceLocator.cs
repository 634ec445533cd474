// Stand-in for Addressables' IResourceLocator: the keys of the catalogue.
using System.Collections.Generic;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        IEnumerable<object> Keys { get; }
    }
}
