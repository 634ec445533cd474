/*
 * Wraps a single-material mesh together with the instances that place it, and reads and writes the
 * pair in one binary layout. The layout is the mesh id and material id, then four count-prefixed
 * arrays for vertices, normals, UVs and triangle indices, then a count-prefixed list of instance
 * records in BridgeMeshInstance's own format. The binary constructor appends each value to the
 * lists returned by the property getters, in exactly the order Write emits them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using DataChunk = WelmeTor.UnityApp.Bridge.BridgeDataChunk;

namespace WelmeTor.UnityApp.Bridge
{
	public class BridgeSingleMaterialMeshGroup : BridgeDataChunk
	{
		/// <summary>
		/// Sets the ids on the mesh obtained from the SingleMaterialMesh getter, whose fallback is
		/// a fresh BridgeSingleMaterialMesh.
		/// </summary>
		public BridgeSingleMaterialMeshGroup( int meshId, int materialId )
		{
			SingleMaterialMesh.MeshId		= meshId;
			SingleMaterialMesh.MaterialId	= materialId;
		}
		
		public BridgeSingleMaterialMeshGroup( BinaryReader br )
		{
			SingleMaterialMesh.MeshId		= br.ReadInt32();
			SingleMaterialMesh.MaterialId	= br.ReadInt32();

			// Each section starts with an Int32 count; a count of 0 reads nothing and moves on to
			// the next section.
			int count = br.ReadInt32();
			for( int i = 0; i < count; i++ ) 									SingleMaterialMesh.Vertices.Add( SerializationHelper.ReadVector3( br ) );
			
			count = br.ReadInt32();
			for( int i = 0; i < count; i++ ) 									SingleMaterialMesh.Normals.Add( SerializationHelper.ReadVector3( br ) );
			
			count = br.ReadInt32();
			for( int i = 0; i < count; i++ )									SingleMaterialMesh.UV.Add( SerializationHelper.ReadVector2( br ) );
			
			count = br.ReadInt32();
			for( int i = 0; i < count; i++ )									SingleMaterialMesh.Triangles.Add( br.ReadInt32() );
			
			count = br.ReadInt32();
			for( int i = 0; i < count; i++ ) 									MeshInstances.Add( new BridgeMeshInstance( br ) );
		}
		
		/// <summary>
		/// The null-conditional chain makes HasNormal and HasUV false both when a list is missing
		/// and when it is empty.
		/// </summary>
		public bool HasNormal							=> SingleMaterialMesh?.Normals?.Count > 0;
		public bool HasUV								=> SingleMaterialMesh?.UV?.Count > 0;
		/// <summary>
		/// If MeshInstances were null, `null == 0` is false, so Empty would report false.
		/// </summary>
		public bool Empty								=> MeshInstances?.Count == 0;
		
		public List<BridgeMeshInstance> MeshInstances
		{
			get => GetProp( $"{nameof( MeshInstances )}", true, new List<BridgeMeshInstance>() );
			set => SetProp( $"{nameof( MeshInstances )}", value );
		}

		public BridgeSingleMaterialMesh SingleMaterialMesh
		{
			get => GetProp( $"{nameof( SingleMaterialMesh )}", true, new BridgeSingleMaterialMesh() );
			set => SetProp( $"{nameof( SingleMaterialMesh )}", value );
		}

		/// <summary>
		/// Counts are written before their items so the reader knows how many to consume.
		/// </summary>
		public void Write( BinaryWriter bw )
		{
			bw.Write( SingleMaterialMesh.MeshId );
			bw.Write( SingleMaterialMesh.MaterialId );

			bw.Write( SingleMaterialMesh.Vertices.Count );
			foreach( var v in SingleMaterialMesh.Vertices )						SerializationHelper.Write( bw, v );
			
			bw.Write( SingleMaterialMesh.Normals.Count );
			foreach( var v in SingleMaterialMesh.Normals )						SerializationHelper.Write( bw, v );
			
			bw.Write( SingleMaterialMesh.UV.Count );
			foreach( var v in SingleMaterialMesh.UV )							SerializationHelper.Write( bw, v );
			
			bw.Write( SingleMaterialMesh.Triangles.Count );
			foreach( var v in SingleMaterialMesh.Triangles )					bw.Write( v );
			
			bw.Write( MeshInstances.Count );
			foreach( var v in MeshInstances )									v.Write( bw );
		}
	}
}
