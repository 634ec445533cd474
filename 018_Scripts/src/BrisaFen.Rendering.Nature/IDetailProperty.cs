using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
    /// <summary>A property of a terrain detail, read from its prototype.</summary>
    public interface IDetailProperty
    {
        bool IsDirty { get; }
        bool RequiresRebuild { get; }
        void Refresh(DetailPrototype prototype, GameObject gameObject);
    }
}
