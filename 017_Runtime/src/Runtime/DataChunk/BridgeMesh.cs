/*
 * Holds an indexed mesh (vertices, normals, UVs and per-submesh triangle lists) and turns it into
 * either one Unity Mesh with submeshes or one single-material mesh per submesh. Each list-valued
 * property caches the result of its first GetProp call in a private field, and its setter stores
 * what SetProp returns, so later reads skip the property lookup. The split path indexes Normals
 * and UV with the same vertex indices as Vertices, and reads SubMeshMaterialIds by submesh
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace WelmeTor.UnityApp.Bridge
{
	public class BridgeMesh : BridgeDataChunk
	{
		List<Vector3>?		_normals			= null!;
		int[]?				_subMeshMaterialIds	= null!;
		List<int>[]?		_subMeshTriangles	= null!;
		List<Vector2>?		_uv					= null!;
		List<Vector3>?		_vertices			= null!;
		
		public int MeshId
		{
			get => GetProp( $"{nameof( MeshId )}", false, 0 );
			set => SetProp( $"{nameof( MeshId )}", value );
		}
		
		public int[]? SubMeshMaterialIds		
		{
			// `??=` fetches only while the cached field is null; a null result is fetched again on
			// the next read.
			get => _subMeshMaterialIds ??= GetProp<int[]>( $"{nameof( SubMeshMaterialIds )}", false, null );
			set => _subMeshMaterialIds = SetProp( $"{nameof( SubMeshMaterialIds )}", value );
		}

		public List<Vector3> Vertices
		{
			get => _vertices ??= GetProp( $"{nameof( Vertices )}", true, new List<Vector3>() );
			set => _vertices = SetProp( $"{nameof( Vertices )}", value );
		}

		public List<Vector3> Normals
		{
			get => _normals ??= GetProp( $"{nameof( Normals )}", true, new List<Vector3>() );
			set => _normals = SetProp( $"{nameof( Normals )}", value );
		}

		public List<Vector2> UV
		{
			get => _uv ??= GetProp( $"{nameof( UV )}", true, new List<Vector2>() );
			set => _uv = SetProp( $"{nameof( UV )}", value );
		}

		public List<int>[]? SubMeshTriangles
		{
			get => _subMeshTriangles ??= GetProp<List<int>[]>( $"{nameof( SubMeshTriangles )}", false, null );
			set => _subMeshTriangles = SetProp( $"{nameof( SubMeshTriangles )}", value );
		}

		public Mesh? GenerateAsSingleUnityMesh()
		{
			// With no submesh lists there is nothing to index, so the caller gets null instead of
			// an empty mesh.
			if( SubMeshTriangles == null || 
			    SubMeshTriangles.Length == 0 )				return null;
			
			// 16-bit indices reach 65535 at most, so 65535 vertices stay UInt16 and 70000 switch
			// to UInt32; uv4 is a zero-filled array as long as UV.
			var mesh		= new Mesh
			{
				name		= $"Mesh_{MeshId}",
				indexFormat	= Vertices.Count > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16,
				vertices	= Vertices.ToArray(),
				normals		= Normals.ToArray(),
				uv			= UV.ToArray(),
				uv4			= new Vector2[ UV.Count ],
				subMeshCount= SubMeshTriangles.Length
			};

			for( int submeshId = 0; submeshId < SubMeshTriangles.Length; submeshId++ )
			{
				// The final true makes Unity recompute bounds as each submesh's indices are set.
				mesh.SetIndices( SubMeshTriangles[ submeshId ], MeshTopology.Triangles, submeshId, true );
			}

			return mesh;
		}
		
		public List<BridgeSingleMaterialMesh> GenerateAsMultiBridgeSingleMaterialMeshes()
		{
			var ret		= new List<BridgeSingleMaterialMesh>();
			if( SubMeshTriangles == null || 
			    SubMeshTriangles.Length == 0 )							return ret;
			
			// Each submesh keeps only the vertices it references, renumbered in first-use order:
			// triangles [5, 2, 5] give vertices [V5, V2] and triangles [0, 1, 0].
			for( int i = 0, submeshCount = SubMeshTriangles.Length; i < submeshCount; i++ )
			{
				var oldToNewIndex		= new Dictionary<int,int>();
				var vertices				= new List<Vector3>();
				var normals				= new List<Vector3>();
				var uv					= new List<Vector2>();
				var triangles			= new List<int>();

				foreach( var t in SubMeshTriangles[ i ] )
				{
					if( !oldToNewIndex.TryGetValue( t, out var newVertexIndex))
					{
						oldToNewIndex[ t ] = vertices.Count;
						
						newVertexIndex			= vertices.Count;
						vertices.Add(				Vertices[ t ] );
						normals.Add(				Normals[ t ] );
						uv.Add(						UV[ t ] );
					}
					
					triangles.Add( newVertexIndex );
				}

				// A submesh with an empty triangle list yields no mesh, so the returned list can
				// be shorter than the submesh count.
				if( vertices.Count == 0 ) continue;
				var singleMaterialMesh = new BridgeSingleMaterialMesh
				{
					MeshId			= MeshId,
					MaterialId		= SubMeshMaterialIds[ i ],
					Vertices		= vertices,
					Normals			= normals,
					UV				= uv,
					Triangles		= triangles
				};
					
				ret.Add( singleMaterialMesh );
			}
			
			return ret;
		}
	}
}
