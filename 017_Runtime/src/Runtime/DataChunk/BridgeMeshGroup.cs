/*
 * Pairs one BridgeMesh with the list of instances placing it, and splits that mesh into one group
 * per material. The split delegates to BridgeMesh, then wraps each resulting single-material mesh
 * with its mesh and material ids and this group's MeshInstances.
 */
using System.Collections.Generic;
using System.Linq;
using DataChunk = WelmeTor.UnityApp.Bridge.BridgeDataChunk;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
	public class BridgeMeshGroup : BridgeDataChunk
	{
		private List<BridgeMeshInstance>? _meshInstances = null!;
		
		public List<BridgeMeshInstance> MeshInstances
		{
			get => _meshInstances ??= GetProp( $"{nameof( MeshInstances )}", true, new List<BridgeMeshInstance>() );
			set => _meshInstances = SetProp( $"{nameof( MeshInstances )}", value );
		}

		public BridgeMesh Mesh
		{
			get => GetProp( $"{nameof( Mesh )}", true, new BridgeMesh() );
			set => SetProp( $"{nameof( Mesh )}", value );
		}
		
		public List<BridgeSingleMaterialMeshGroup> GenerateAsMultiBridgeSingleMaterialMeshGroups()
		{
			var ret				= new List<BridgeSingleMaterialMeshGroup>();
			
			var mesh			= Mesh.GenerateAsMultiBridgeSingleMaterialMeshes();
			
			// No submeshes with triangles means an empty list, never null.
			if (mesh == null || mesh.Count == 0 ) return ret;
			
			// Every output group is given this group's MeshInstances list, so each material piece
			// is placed at the same positions.
			ret.AddRange( mesh.Select( m => new BridgeSingleMaterialMeshGroup( m.MeshId, m.MaterialId )
			{
				SingleMaterialMesh		= m,
				MeshInstances			= MeshInstances,
			}));

			return ret;
		}
	}
}
