using System;
using UnityEngine;

namespace BrisaFen.Rendering
{
    /// <summary>
    /// Draws the instances of one detail mesh: detail layers (whole, or one tile x, z of them) are added and removed,
    /// and Render issues the draw calls for a camera.
    /// </summary>
    public interface IInstanceRenderer : IDisposable
    {
        event EventHandler<IInstanceRenderer> Disposed;
        event EventHandler<InstanceBuffer> Finalize;

        InstanceData Source { get; }
        RenderSettings RenderSettings { get; }

        void Refresh(InstanceData instanceData);
        void SetFrame(uint frame);
        void SetDirty();
        void Add(Nature.DetailLayer detailLayer);
        void Add(Nature.DetailLayer detailLayer, int x, int z);
        void Remove(Nature.DetailLayer detailLayer);
        void Remove(Nature.DetailLayer detailLayer, int x, int z);
        void Render(Camera camera, Plane[] planes, float cullDistance, bool useCache, out int instancesRendered, out int instancesCulled, out int batchesRendered);
    }
}
