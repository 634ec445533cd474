/*
 * Holds the vertices, normals, UVs and one flat triangle list of a mesh tied to a single material
 * id, and builds a Unity Mesh with one submesh from them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace WelmeTor.UnityApp.Bridge
{
	public class BridgeSingleMaterialMesh : BridgeDataChunk
	{
		public int MeshId
		{
			get => GetProp( $"{nameof( MeshId )}", false, 0 );
			set => SetProp( $"{nameof( MeshId )}", value );
		}

		public int MaterialId
		{
			get => GetProp( $"{nameof( MaterialId )}", false, 0 );
			set => SetProp( $"{nameof( MaterialId )}", value );
		}

		public List<Vector3> Vertices
		{
			get => GetProp( $"{nameof( Vertices )}", true, new List<Vector3>() );
			set => SetProp( $"{nameof( Vertices )}", value );
		}

		public List<Vector3> Normals
		{
			get => GetProp( $"{nameof( Normals )}", true, new List<Vector3>() );
			set => SetProp( $"{nameof( Normals )}", value );
		}

		public List<Vector2> UV
		{
			get => GetProp( $"{nameof( UV )}", true, new List<Vector2>() );
			set => SetProp( $"{nameof( UV )}", value );
		}

		public List<int> Triangles
		{
			get => GetProp( $"{nameof( Triangles )}", true, new List<int>() );
			set => SetProp( $"{nameof( Triangles )}", value );
		}

		public Mesh? GenerateAsSingleUnityMesh()
		{
			if( Triangles == null ||
			    Triangles.Count == 0 ) return null;
			// The index format switches to UInt32 above 65535 vertices; uv4 receives a copy of the
			// UV data.
			var mesh = new Mesh
			{
				name        = $"Mesh_{MeshId}",
				indexFormat = Vertices.Count > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16,
				vertices    = Vertices.ToArray(),
				normals     = Normals.ToArray(),
				uv          = UV.ToArray(),
				uv4         = UV.ToArray(),
				triangles = Triangles.ToArray()
			};
			return mesh;
		}
	}
}
