using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using WelmeTor.FileStream;

namespace WelmeTor.UnityApp.LiveLink
{
    /// <summary>
    /// The live link's renderers: one GameObject per mesh instance under the option's renderer root, with the
    /// instance's mesh and material. Changes are collected from the batches; Build applies them on the main thread
    /// (new instances built, deleted ones destroyed, updated materials recoloured and textured).
    /// </summary>
    public class Renderers
    {
        private readonly Builder _builder;
        private readonly ConcurrentDictionary<Guid, bool> _toBuild = new ConcurrentDictionary<Guid, bool>();
        private readonly ConcurrentDictionary<Guid, bool> _toRemove = new ConcurrentDictionary<Guid, bool>();
        private readonly ConcurrentDictionary<Guid, bool> _materialsToUpdate = new ConcurrentDictionary<Guid, bool>();
        private readonly ConcurrentDictionary<Guid, GameObject> _built = new ConcurrentDictionary<Guid, GameObject>();
        private readonly Dictionary<Guid, UnityEngine.Mesh> _meshes = new Dictionary<Guid, UnityEngine.Mesh>();
        private readonly Dictionary<Guid, UnityEngine.Material> _materials = new Dictionary<Guid, UnityEngine.Material>();

        public Renderers(Builder builder)
        {
            _builder = builder;
        }

        public IReadOnlyDictionary<Guid, GameObject> GameObjects => _built;

        public bool TryAdd(TriangleMeshInstance instance)
        {
            if (!_builder.Transport.TryGet(instance.MeshId, out TriangleMeshEntry _, false, false)) return false;
            _toRemove.TryRemove(instance.Id, out _);
            _toBuild[instance.Id] = true;
            return true;
        }

        public bool TryDelete(TriangleMeshInstance instance) => TryDelete(instance.Id);

        public bool TryDelete(Guid id)
        {
            var pending = _toBuild.TryRemove(id, out _);
            if (_built.ContainsKey(id))
            {
                _toRemove[id] = true;
                return true;
            }
            return pending;
        }

        public void UpdateMaterial(Guid materialId) => _materialsToUpdate[materialId] = true;

        public Task Build()
        {
            return Task.Factory.StartNew(BuildOnMainThread, CancellationToken.None, TaskCreationOptions.None, Dispatcher.MainQueueTaskScheduler());
        }

        private void BuildOnMainThread()
        {
            foreach (var id in _toRemove.Keys.ToList())
            {
                _toRemove.TryRemove(id, out _);
                if (_built.TryRemove(id, out var go) && go != null) UnityEngine.Object.Destroy(go);
            }

            foreach (var materialId in _materialsToUpdate.Keys.ToList())
            {
                _materialsToUpdate.TryRemove(materialId, out _);
                if (_materials.TryGetValue(materialId, out var material) && _builder.Transport.TryGet(materialId, out WelmeTor.FileStream.Material source))
                    Apply(source, material);
            }

            var built = 0;
            foreach (var id in _toBuild.Keys.ToList())
            {
                _toBuild.TryRemove(id, out _);
                if (!_builder.Transport.TryGet(id, out TriangleMeshInstance instance, false, false) ||
                    !_builder.Transport.TryGet(instance.MeshId, out TriangleMesh mesh, false, false))
                    continue;
                if (_built.TryRemove(id, out var old) && old != null) UnityEngine.Object.Destroy(old);
                _built[id] = CreateGameObject(instance, mesh);
                built++;
            }
            UnityEngine.Debug.Log("[Builder][Renderers] " + built + " renderers built, " + _built.Count + " in the scene");
        }

        private GameObject CreateGameObject(TriangleMeshInstance instance, TriangleMesh mesh)
        {
            var holder = new GameObject(instance.Id.ToString());
            if (_builder.Option.RendererRoot != null) holder.transform.SetParent(_builder.Option.RendererRoot.transform, false);
            holder.transform.localPosition = instance.Transform.GetPosition().ToU3DV3();
            holder.transform.localRotation = Quaternion.LookRotation(instance.Transform.GetForward().ToU3DV3(), instance.Transform.GetUpwards().ToU3DV3());
            holder.transform.localScale = instance.Transform.GetScale().ToU3DV3();
            holder.AddComponent<MeshFilter>().sharedMesh = GetUnityMesh(mesh);
            holder.AddComponent<MeshRenderer>().sharedMaterial = GetUnityMaterial(instance.MaterialId);
            return holder;
        }

        private UnityEngine.Mesh GetUnityMesh(TriangleMesh mesh)
        {
            if (_meshes.TryGetValue(mesh.Id, out var unityMesh)) return unityMesh;
            unityMesh = new UnityEngine.Mesh
            {
                name = mesh.Id.ToString(),
                indexFormat = mesh.Vertices.Count > PhysicsBuilder.MaxVerticesCount ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16,
                vertices = mesh.Vertices.Select(v => v.ToU3DV3()).ToArray(),
                triangles = mesh.Indices.ToArray()
            };
            if (mesh.UV.Count == mesh.Vertices.Count) unityMesh.uv = mesh.UV.Select(v => new UnityEngine.Vector2(v.x, v.y)).ToArray();
            if (mesh.Normals.Count == mesh.Vertices.Count) unityMesh.normals = mesh.Normals.Select(v => v.ToU3DV3()).ToArray();
            else unityMesh.RecalculateNormals();
            unityMesh.RecalculateBounds();
            return _meshes[mesh.Id] = unityMesh;
        }

        private UnityEngine.Material GetUnityMaterial(Guid materialId)
        {
            if (_materials.TryGetValue(materialId, out var material)) return material;
            material = _builder.Option.DefaultMaterial != null ? new UnityEngine.Material(_builder.Option.DefaultMaterial) : new UnityEngine.Material(Shader.Find("Standard"));
            if (_builder.Transport.TryGet(materialId, out WelmeTor.FileStream.Material source)) Apply(source, material);
            return _materials[materialId] = material;
        }

        private void Apply(WelmeTor.FileStream.Material source, UnityEngine.Material material)
        {
            material.name = source.Name;
            var color = source.Color.ToU3DColor();
            color.a = source.Opacity;
            material.color = color;
            // the texture, from the folder's assets, as the BuilderFactory reads it
            if (source.MainTex != null && _builder.Transport.TryGet(source.MainTex.TextureFileName, out Asset asset))
                material.mainTexture = TextureSupport.GetTexture(source, source.MainTex, new TextureData(asset.Name, TextureData.GetFileTypeFromExtension(System.IO.Path.GetExtension(asset.Name)), asset.Data), out _);
        }
    }
}
