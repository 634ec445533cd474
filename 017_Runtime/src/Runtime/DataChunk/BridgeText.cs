/*
 * Holds a text label placed in 3D space: its string, size, position, baseline and normal
 * directions, a material id and two integer codes. It is built either from values or from a binary
 * stream; the stream order is the material id, the two codes, the UTF-8 string, the size, then
 * position, baseline and normal as three floats each. That order differs from the value
 * constructor's parameter order, and Write emits exactly what the binary constructor reads.
 */
using System.IO;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
	public class BridgeText : BridgeDataChunk
	{
		public BridgeText(Vector3 position, Vector3 baseline, Vector3 normal, string text, float textSize, int materialId, int veldeVoComType, int veldeVoVectorId )
		{
			// Same code folding as BridgeMeshInstance; the binary constructor stores codes
			// unchanged.
			if( veldeVoComType == 1001 ) veldeVoComType	= 1000;
			if( veldeVoComType == 5001 ) veldeVoComType = 1504;
			
			Position				= position;
			Baseline				= baseline;
			Normal					= normal;
			Text					= text;
			TextSize				= textSize;
			MaterialId				= materialId;
			VeldeVoComType			= veldeVoComType;
			VeldeVoVectorId			= veldeVoVectorId;
		}
		
		public BridgeText( BinaryReader br )
		{
			MaterialId				= br.ReadInt32();
			VeldeVoComType			= br.ReadInt32();
			VeldeVoVectorId			= br.ReadInt32();
			Text					= SerializationHelper.ReadUTF8String( br );
			TextSize				= br.ReadSingle();
			// Three reads per vector are evaluated left to right, matching the x, y, z order of
			// Write.
			Position				= new Vector3( br.ReadSingle(), br.ReadSingle(), br.ReadSingle() );
			Baseline				= new Vector3( br.ReadSingle(), br.ReadSingle(), br.ReadSingle() );
			Normal					= new Vector3( br.ReadSingle(), br.ReadSingle(), br.ReadSingle() );
		}

		public string Text
		{
			get => GetProp( $"{nameof( Text )}", false, "" );
			set => SetProp( $"{nameof( Text )}", value );
		}

		public float TextSize
		{
			get => GetProp( $"{nameof( TextSize )}", false, 0.0f );
			set => SetProp( $"{nameof( TextSize )}", value );
		}

		public Vector3 Normal
		{
			// Unset directions fall back to up for the normal and right for the baseline.
			get => GetProp( $"{nameof( Normal )}", false, Vector3.up );
			set => SetProp( $"{nameof( Normal )}", value );
		}

		public Vector3 Position
		{
			get => GetProp( $"{nameof( Position )}", false, Vector3.zero );
			set => SetProp( $"{nameof( Position )}", value );
		}

		public int MaterialId
		{
			get => GetProp( $"{nameof( MaterialId )}", false, 0 );
			set => SetProp( $"{nameof( MaterialId )}", value );
		}

		public Vector3 Baseline
		{
			get => GetProp( $"{nameof( Baseline )}", false, Vector3.right );
			set => SetProp( $"{nameof( Baseline )}", value );
		}

		public void Write( BinaryWriter bw )
		{
			bw.Write( MaterialId );
			bw.Write( VeldeVoComType );
			bw.Write( VeldeVoVectorId );
			// The string is written through the shared UTF-8 helper so ReadUTF8String can restore
			// it.
			SerializationHelper.WriteUTF8String( bw, Text );
			bw.Write( TextSize );
			bw.Write( Position.x );
			bw.Write( Position.y );
			bw.Write( Position.z );
			bw.Write( Baseline.x );
			bw.Write( Baseline.y );
			bw.Write( Baseline.z );
			bw.Write( Normal.x );
			bw.Write( Normal.y );
			bw.Write( Normal.z );
		}
	}
}
