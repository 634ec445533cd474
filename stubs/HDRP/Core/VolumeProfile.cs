// Stand-in for SRP core's VolumeProfile: the components of a volume, found by type.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public partial class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }

        public T Add<T>() where T : VolumeComponent
        {
            T component = ScriptableObject.CreateInstance<T>();
            components.Add(component);
            return component;
        }
    }
}

namespace UnityEngine.Rendering
{
    // For 005's Beautify settings: whether the profile holds a component of a type.
    public partial class VolumeProfile
    {
        public bool Has<T>() where T : VolumeComponent => components.Exists(c => c is T);
    }
}
