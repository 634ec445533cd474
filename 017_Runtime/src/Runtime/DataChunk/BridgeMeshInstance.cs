/*
 * Describes one placement of a mesh: its id, two integer codes and a transform matrix. Matrix
 * falls back to identity when unset, and the binary layout takes advantage of that by storing the
 * 16 floats only for non-identity matrices.
 */
using System.IO;
using UnityEngine;
using DataChunk = WelmeTor.UnityApp.Bridge.BridgeDataChunk;

namespace WelmeTor.UnityApp.Bridge
{
	public class BridgeMeshInstance : BridgeDataChunk
	{
		public BridgeMeshInstance()
		{
		}
		
		public BridgeMeshInstance( int meshId, int veldeVoComType, int veldeVoVectorId, Matrix4x4 matrix )
		{
			// Two input codes are folded into other values before storing; the binary constructor
			// stores codes as read, without this step.
			if( veldeVoComType == 1001 ) veldeVoComType = 1000;
			if( veldeVoComType == 5001 ) veldeVoComType = 1504;
			
			MeshId			= meshId;
			VeldeVoComType	= veldeVoComType;
			VeldeVoVectorId	= veldeVoVectorId;
			Matrix			= matrix;
		}
		
		public BridgeMeshInstance( BinaryReader br )
		{
			MeshId			= br.ReadInt32();
			VeldeVoComType	= br.ReadInt32();
			VeldeVoVectorId	= br.ReadInt32();
			bool matrixIsIdentity = br.ReadBoolean();
			
			// When the flag is set, Matrix is left unset, so its getter returns the identity
			// default.
			if( matrixIsIdentity ) return;
			
			var m			= new Matrix4x4();
			
			// Reads row by row (m[i, j] with i as the row), the same order Write uses.
			for( var i = 0; i < 4; i++ )
				for( var j = 0; j < 4; j++ )
					m[ i, j ]		= br.ReadSingle();

			Matrix			= m;
		}

		public int MeshId
		{
			get => GetProp( $"{nameof( MeshId )}", false, 0 );
			set => SetProp( $"{nameof( MeshId )}", value );
		}

		public int InstanceId
		{
			get => GetProp( $"{nameof( InstanceId )}", false, 0 );
			set => SetProp( $"{nameof( InstanceId )}", value );
		}

		public Matrix4x4 Matrix
		{
			get => GetProp( $"{nameof( Matrix )}", false, Matrix4x4.identity );
			set => SetProp( $"{nameof( Matrix )}", value );
		}

		public void Write( BinaryWriter bw )
		{
			bw.Write( MeshId );
			bw.Write( VeldeVoComType );
			bw.Write( VeldeVoVectorId );
			
			// Identity is tested twice so the flag and the early return always agree; InstanceId
			// is not written.
			bw.Write( Matrix == Matrix4x4.identity );
			if( Matrix == Matrix4x4.identity ) return;
			
			for( int i = 0; i < 4; i++ )
				for( int j = 0; j < 4; j++ )
					bw.Write( Matrix[ i, j ] );
		}
	}
}
