/*
 * Turns the bridge's meshes, cylinders, materials and textures into Unity objects. AfterEnd walks
 * every bridge mesh group and cylinder through GetUnityGameObjects, which creates one child
 * GameObject per instance, each sharing one generated mesh. Materials come from GetUnityMaterial,
 * which loads albedo maps through GetUnityTexture. Three dictionaries cache results by material
 * id, mesh id and texture file path, so repeated requests return the same Unity object.
 */
using System.Collections.Generic;
using System.Linq;
using WelmeTor.UnityApp.Bridge;
using UnityEngine;
namespace WelmeTor.UnityApp.BridgeVeldeVo
{
	public class VeldeVoCallbackBase : MonoBehaviour
	{
		private readonly Dictionary<int, Material> _materials = new();
		private readonly Dictionary<int, Mesh> _meshes = new();
		/// <summary>
		/// Keyed by file path, so two bridge textures with the same path share one Texture2D.
		/// </summary>
		private readonly Dictionary<string, Texture2D> _textures = new();
		public Material opaqueMaterialTemplate;
		public Material transparentMaterialTemplate;
		public Material fallBackMaterialTemplate;
		public VeldeVo bridgeVeldeVo;
		static readonly int ZFightingVertexOffsetProperty = Shader.PropertyToID("_ZFightingVertexOffset");
		static readonly int AlbedoColorProperty = Shader.PropertyToID("_AlbedoColor");
		static readonly int AlbedoMapProperty = Shader.PropertyToID("_AlbedoMap");
		protected virtual void Awake()
		{
			// Every lookup below reads bridgeVeldeVo, so it must be set here before any of them
			// runs.
			bridgeVeldeVo = GetComponent<VeldeVo>();
		}
		public virtual void BeforeStart()
		{
		}
		public virtual void OnStart()
		{
		}
		public virtual void OnEnd()
		{
		}
		public virtual void AfterEnd()
		{
			// GetUnityGameObjects is a lazy iterator, so ToArray is what makes it create the
			// GameObjects; dropping it would create none.
			foreach (var meshInstance in bridgeVeldeVo.BridgeMeshes)
				_ = GetUnityGameObjects(meshInstance.Value).ToArray();
			foreach (var cylinder in bridgeVeldeVo.BridgeCylinders)
				_ = GetUnityGameObjects(CylinderToMesh.ConvertToBridgeMesh(cylinder)).ToArray();
		}
		public virtual IEnumerable<GameObject> GetUnityGameObjects(BridgeSingleMaterialMeshGroup meshGroup)
		{
			var bridgeMesh = meshGroup.SingleMaterialMesh;
			// One Unity mesh is built per group and shared by every instance below through
			// sharedMesh.
			var unityMesh = bridgeMesh.GenerateAsSingleUnityMesh();
			unityMesh.RecalculateBounds();
			unityMesh.RecalculateTangents();
			unityMesh.RecalculateNormals();
			unityMesh.Optimize();
			unityMesh.OptimizeIndexBuffers();
			unityMesh.OptimizeReorderVertexBuffer();
			foreach (var instance in meshGroup.MeshInstances)
			{
				var obj = new GameObject(unityMesh.name ?? string.Empty);
				var meshFilter = obj.AddComponent<MeshFilter>();
				meshFilter.sharedMesh = unityMesh;
				var meshRenderer = obj.AddComponent<MeshRenderer>();
				meshRenderer.sharedMaterial = GetUnityMaterial(bridgeMesh.MaterialId);
				// Translation comes from the matrix's fourth column; rotation and lossyScale come
				// from the same matrix.
				obj.transform.SetPositionAndRotation(new Vector3(instance.Matrix[0, 3], instance.Matrix[1, 3], instance.Matrix[2, 3]), instance.Matrix.rotation);
				obj.transform.localScale = instance.Matrix.lossyScale;
				// The world pose is set first, and assigning the parent keeps that world pose.
				obj.transform.parent = transform;
				obj.AddComponent<AutoCombineRenderProxy>();
				yield return obj;
			}
		}
		public virtual Texture2D GetUnityTexture(BridgeTexture texture)
		{
			try
			{
				if (texture == null)
					return null;
				if (string.IsNullOrWhiteSpace(texture.FilePath))
					return null;
				// Failed loads are never cached, so a bad path is retried and logged again on each
				// call.
				if (_textures.ContainsKey(texture.FilePath))
					return _textures[texture.FilePath];

				var unityTexture = new Texture2D(texture.Width, texture.Height)
				{
					name = System.IO.Path.GetFileNameWithoutExtension(texture.FilePath),
				};
				unityTexture.SetPixels(texture.Pixels);
				unityTexture.Apply();
				_textures[texture.FilePath] = unityTexture;
				return unityTexture;
			}
			catch
			{
				if (texture != null)
					Debug.LogWarning("GetUnityTexture Failed: " + texture.FilePath);
				return null;
			}
		}
		public virtual Material GetUnityMaterial(int materialId)
		{
			try
			{
				if (_materials.ContainsKey(materialId))
					return _materials[materialId];

				if (!bridgeVeldeVo.BridgeMaterials.ContainsKey(materialId))
				{
					Debug.LogWarning($"GetUnityMaterial Failed: <{materialId}>");
					// The shared template itself is returned, not a copy, and it is not cached.
					return fallBackMaterialTemplate;
				}

				var bridgePhongMaterial = bridgeVeldeVo.BridgeMaterials[materialId];

				var unityMaterial = new Material(bridgePhongMaterial.IsTransparent ? transparentMaterialTemplate : opaqueMaterialTemplate)
				{
					name = $"Material_{materialId}"
				};

				unityMaterial.SetColor(AlbedoColorProperty, bridgePhongMaterial.AlbedoColor);

				// Each component is the id times a constant, modulo 0.001; for id 1 this gives
				// about (0.00056, 0.00056, 0.00096). Ids that are not negative stay within [0,
				// 0.001).
				var zFighting = new Vector3(((materialId * 2.73356f) % 0.001f), ((materialId * 3.23256f) % 0.001f), ((materialId * 2.53296f) % 0.001f));
				unityMaterial.SetVector(ZFightingVertexOffsetProperty, zFighting);

				if (bridgePhongMaterial.AlbedoMap != null)
				{
					var albedoMap = GetUnityTexture(bridgePhongMaterial.AlbedoMap);
					// If the texture fails to load, a null texture is set.
					unityMaterial.SetTexture(AlbedoMapProperty, albedoMap);
					var scaleAndOffset = bridgePhongMaterial.AlbedoMap.ScaleAndOffset;
					unityMaterial.SetTextureScale(AlbedoMapProperty, new Vector2(scaleAndOffset.x, scaleAndOffset.y));
				}

				_materials[materialId] = unityMaterial;

				return unityMaterial;
			}
			catch
			{
				Debug.LogWarning("GetUnityMaterial Failed: " + materialId);
				return null;
			}
		}
		public virtual Mesh GetUnityMesh(int meshId)
		{
			if (_meshes.ContainsKey(meshId))
				return _meshes[meshId];

			if (!bridgeVeldeVo.BridgeMeshes.ContainsKey(meshId))
				return null;

			var bridgeMeshGroup = bridgeVeldeVo.BridgeMeshes[meshId];
			var unityMesh = new Mesh
			{
				name = $"Mesh_{meshId}",
				indexFormat = bridgeMeshGroup.SingleMaterialMesh.Vertices.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16,
				vertices = bridgeMeshGroup.SingleMaterialMesh.Vertices.ToArray(),
				normals = bridgeMeshGroup.SingleMaterialMesh.Normals.ToArray(),
				uv = bridgeMeshGroup.SingleMaterialMesh.UV.ToArray(),
				triangles = bridgeMeshGroup.SingleMaterialMesh.Triangles.ToArray(),
			};
			unityMesh.RecalculateBounds();
			unityMesh.RecalculateNormals();
			unityMesh.RecalculateTangents();
			_meshes[meshId] = unityMesh;
			return _meshes[meshId];
		}
	}
}
