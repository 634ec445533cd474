/*
 * Keeps one instance renderer per mesh hash, reusing and refreshing an existing one or creating a
 * new one on demand. GetRenderer picks the compute-based InstanceIndirectRenderer only when the
 * platform, the detail and EnableComputeShaders all allow it, and otherwise an InstanceRenderer.
 * It raises RendererCreated for new ones. Dispose removes a renderer at once but queues its
 * Dispose call, which runs on the next Update. The exception types below carry fixed messages for
 * invalid detail setups.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Profiling;
using BrisaFen.Memory;
using BrisaFen.Nature;
using BrisaFen.Threading;

namespace BrisaFen.Rendering.Nature
{
#pragma warning disable 1591
    public class RendererFactory
    {
        /// <summary>
        /// A live view of the dictionary's values, not a copy, and it is read without the lock;
        /// GetRenderers gives a snapshot taken under the lock.
        /// </summary>
        public Dictionary<int, IInstanceRenderer>.ValueCollection Renderers => _rendererCollection.Values;
        private readonly Dictionary<int, IInstanceRenderer> _rendererCollection;
        private readonly bool _platformSupportsComputeShaders;
        private readonly RenderSettings _renderSettings;
        public bool EnableComputeShaders { get; set; }

        /// <summary>
        /// Queued Dispose calls, run and emptied by Update under _lockObject.
        /// </summary>
        private readonly Queue<Action> _deferredActions = new Queue<Action>();
        private readonly object _lockObject = new object();


        #region Events

        public event EventHandler<IInstanceRenderer> RendererCreated;

        #endregion

        public RendererFactory(RenderSettings renderSettings)
        {
            _renderSettings = renderSettings ?? throw new ArgumentNullException(nameof(renderSettings));
            _rendererCollection = new Dictionary<int, IInstanceRenderer>();

            // Read once here, so platform support is never checked again; EnableComputeShaders can
            // still be changed later.
            _platformSupportsComputeShaders = UnityEngine.SystemInfo.supportsComputeShaders;
        }

        /// <summary>
        /// Clears the caller's list first, so it ends up holding only the current non-null
        /// renderers.
        /// </summary>
        public void GetRenderers(List<IInstanceRenderer> renderers)
        {
            renderers.Clear();
            using (var l = new Lock(_lockObject))
                foreach (var renderer in _rendererCollection)
                    if (renderer.Value != null)
                        renderers.Add(renderer.Value);
        }

        /// <summary>
        /// Runs the queued actions in order; an exception is logged and the loop moves on to the
        /// next action.
        /// </summary>
        public void Update()
        {
            using (var l = new Lock(_lockObject))
                while (_deferredActions.Count > 0)
                {
                    try
                    {
                        _deferredActions.Dequeue()();
                    }
                    catch (Exception ex)
                    {
                        UnityEngine.Debug.LogException(ex);
                    }
                }
        }
        /// <summary>
        /// Removes only the first entry holding this renderer; the break is needed because removing
        /// during enumeration invalidates the enumerator. The Dispose call is queued even if the
        /// renderer was not found.
        /// </summary>
        public void Dispose(IInstanceRenderer renderer)
        {
            using (var l = new Lock(_lockObject))
            {
                foreach (var item in _rendererCollection)
                    if (item.Value == renderer)
                    {
                        _rendererCollection.Remove(item.Key);
                        break;
                    }

                _deferredActions.Enqueue(renderer.Dispose);
            }
        }

        public IInstanceRenderer TryGetRenderer(TerrainDetailMesh mesh)
        {
            using (var l = new Lock(_lockObject))
            {
                if (_rendererCollection.TryGetValue(mesh.Hash, out var renderer))
                    return renderer;
                else
                    return null;
            }
        }

        public IInstanceRenderer GetRenderer(TerrainDetail detail, TerrainDetailLod lod, TerrainDetailMesh mesh, bool detailUsesComputeShaders)
        {
            IInstanceRenderer renderer = null;
            using (var l = new Lock(_lockObject))
            {
                // A stored null entry counts as missing and is replaced below. A reused renderer
                // is refreshed with new instance data and does not raise RendererCreated.
                if (_rendererCollection.TryGetValue(mesh.Hash, out renderer) && renderer != null)
                {
                    renderer.Refresh(mesh.ToInstanceData(detail,
                                                         lod));
                    return renderer;
                }

                if (_platformSupportsComputeShaders && detailUsesComputeShaders && EnableComputeShaders)
                    renderer = new InstanceIndirectRenderer(detail.Index,
                                                            mesh.ToInstanceData(detail,
                                                                                lod),
                                                            _renderSettings);
                else
                    renderer = new InstanceRenderer(mesh.ToInstanceData(detail,
                                                                        lod),
                                                    _renderSettings);

                _rendererCollection[mesh.Hash] = renderer;
            }

            try
            {
                // Raised outside the lock; a handler's exception is logged, and the renderer is
                // still returned.
                RendererCreated?.Invoke(this, renderer);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }

            return renderer;
        }
    }

    public class InvalidRendererTypeException : NullReferenceException
    {
        private readonly string _renderer;
        public InvalidRendererTypeException(string renderer)
        {
            _renderer = renderer;
        }
        /// <summary>
        /// The message is the given text followed by a fixed explanation, for example "Rocks -&gt;
        /// Renderer is not of type Mesh Renderer...".
        /// </summary>
        public override string Message => _renderer + " -> Renderer is not of type Mesh Renderer. Only Mesh Renderers are supported for terrain details.";
    }

    public class MeshFilterNullException : NullReferenceException
    {
        public override string Message => "No Mesh Filter is attached to Mesh Renderer. Make sure that each Mesh Renderer has a Mesh Filter on the same Game Object.";
    }

    public class MeshNullException : NullReferenceException
    {
        public override string Message => "No mesh is assigned to the Mesh Filter component.";
    }

    public class MixedColorMethodException : Exception
    {
        public override string Message => "Mesh contains multiple sub-meshes with different coloring methods. Ensure that each sub-mesh uses the same coloring method.";
    }

    public class NoRendererInLodException : Exception
    {
        public override string Message => "LOD does not contain any renderers. Make sure that each level has at least 1 renderer.";
    }

    public class PrefabNullException : NullReferenceException
    {
        public override string Message => "No prefab or grass texture is selected";
    }

    public class RendererNullException : NullReferenceException
    {
        public override string Message => "Renderer in LOD Group is null";
    }

#pragma warning restore 1591
}
