/*
 * Holds a texture as a source path, a size, a scale and offset, and a flat pixel array, and stores
 * it in binary form as the path, width, height, the two scale values and a PNG blob. Reading and
 * writing both pass through a temporary Texture2D: reading decodes the bytes with LoadImage and
 * copies out its pixels; writing loads Pixels into one and encodes it. Each temporary texture is
 * destroyed after use. Pixels is cached in a private field after the first read, with a fallback
 * of a blank Width×Height array.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
	public class BridgeTexture : BridgeDataChunk
	{
		Color[]?	_pixels;

		public BridgeTexture() { }
		
		public BridgeTexture( string filePath, int width, int height, Vector2 scale )
		{
			FilePath	= filePath;
			Width		= width;
			Height		= height;
			// Only the scale is supplied; the offset part (z, w) is zero.
			ScaleAndOffset	= new Vector4( scale.x, scale.y, 0.0f, 0.0f );
			Pixels		= new Color[ width * height ];
		}

		public BridgeTexture( BinaryReader br )
		{
			FilePath		= SerializationHelper.ReadUTF8String( br );
			Width			= br.ReadInt32();
			Height			= br.ReadInt32();
			// Only scale x and y are stored; the offset is reset to zero on read.
			ScaleAndOffset	= new Vector4( br.ReadSingle(), br.ReadSingle(), 0.0f, 0.0f );
			
			var				bytes = SerializationHelper.ReadBytes( br );
			var				texture = new Texture2D( Width, Height );
			texture.LoadImage( bytes );
			texture.Apply();
			Pixels			= texture.GetPixels();
			
			// The temporary texture is released once its pixels have been copied.
			UnityEngine.Object.Destroy( texture );
		}
		
		public Vector4 ScaleAndOffset
		{
			get => GetProp( $"{nameof( ScaleAndOffset )}", false, new Vector4( 1.0f, 1.0f, 0.0f, 0.0f ) );
			set => SetProp( $"{nameof( ScaleAndOffset )}", value );
		}
		
		public Color[] Pixels
		{
			// Width and Height must be set before the first read, since the fallback array is
			// sized from them.
			get => _pixels ??= GetProp( $"{nameof( Pixels )}", true, new Color[ Width * Height ] );
			set => _pixels = SetProp( $"{nameof( Pixels )}", value );
		}

		public BridgeTextureType TextureType
		{
			get => GetProp( $"{nameof( TextureType )}", false, BridgeTextureType.AlbedoMap );
			set => SetProp( $"{nameof( TextureType )}", value );
		}
		
		public int Width
		{
			get => GetProp( $"{nameof( Width )}", false, 0 );
			set => SetProp( $"{nameof( Width )}", value );
		}

		public int Height
		{
			get => GetProp( $"{nameof( Height )}", false, 0 );
			set => SetProp( $"{nameof( Height )}", value );
		}

		public float Angle
		{
			get => GetProp( $"{nameof( Angle )}", false, 0.0f );
			set => SetProp( $"{nameof( Angle )}", value );
		}

		public float RgbaAmount
		{
			get => GetProp( $"{nameof( RgbaAmount )}", false, 0.0f );
			set => SetProp( $"{nameof( RgbaAmount )}", value );
		}
		
		public string FilePath
		{
			get => GetProp( $"{nameof( FilePath )}", false, "" );
			set => SetProp( $"{nameof( FilePath )}", value );
		}
		
		/// <summary>
		/// For a path ending in "tex.png", FileName gives "tex.png" and Name gives "tex".
		/// </summary>
		public string FileName			=> Path.GetFileName( FilePath );
		public string Name				=> Path.GetFileNameWithoutExtension( FilePath );

		public void SetPixel( int idx, Color color )
		{
			// Out-of-range indices are ignored: with Width 4 and Height 2 only 0 to 7 are written.
			if( idx < 0 || idx >= Width * Height ) return;
			Pixels[idx] = color;
		}

		public void Write( BinaryWriter bw )
		{
			SerializationHelper.WriteUTF8String( bw, FilePath );
			bw.Write( Width );
			bw.Write( Height );
			bw.Write( ScaleAndOffset.x );
			bw.Write( ScaleAndOffset.y );
			// TextureType, Angle and RgbaAmount are not part of this layout.
			var texture						= new Texture2D( Width, Height );
			texture.SetPixels( Pixels );
			texture.Apply();
			SerializationHelper.WriteBytes( bw, texture.EncodeToPNG() );
			
			UnityEngine.Object.Destroy( texture );
		}
	}
}
