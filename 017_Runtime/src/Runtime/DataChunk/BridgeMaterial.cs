/*
 * Holds a material's settings as named properties, each read through GetProp with a fallback
 * default and written through SetProp under the same name. Materials are built either from an id
 * and a name, from an id with an albedo colour and map, or from a binary stream. The binary
 * constructor and Write share one layout: the id, four albedo floats, a presence flag, then the
 * albedo texture only when that flag is true. Only MaterialId, AlbedoColor and AlbedoMap go
 * through that layout; the other properties and public fields are not part of it.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge
{
	public class BridgeMaterial : BridgeDataChunk
	{
		/// <summary>
		/// Only the id and name are set; AlbedoColor then falls back to white and AlbedoMap to
		/// null.
		/// </summary>
		public BridgeMaterial( int materialId, string name )
		{
			MaterialId		= materialId;
			Name			= name;
		}

		public BridgeMaterial( int materialId, Color albedoColor, BridgeTexture albedoMap)
		{
			MaterialId		= materialId;
			AlbedoColor		= albedoColor;
			AlbedoMap		= albedoMap;
		}

		/// <summary>
		/// Fields must be read in the order Write emits them; a false flag leaves AlbedoMap at its
		/// null default.
		/// </summary>
		public BridgeMaterial( BinaryReader br )
		{
			MaterialId		= br.ReadInt32();
			// Arguments are evaluated left to right, so the four floats land in r, g, b, a order,
			// matching Write.
			AlbedoColor		= new Color( br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle() );

			bool albedoMapIsNotNull = br.ReadBoolean();
			if( albedoMapIsNotNull )
			{
				AlbedoMap = new BridgeTexture( br );
			}
		}

		public int MaterialId
		{
			get => GetProp( $"{nameof( MaterialId )}", false, 0 );
			set => SetProp( $"{nameof( MaterialId )}", value );
		}

		public string Name
		{
			// An unset name reads as "Untitled".
			get => GetProp( $"{nameof( Name )}", false, "Untitled" );
			set => SetProp( $"{nameof( Name )}", value );
		}

		public Color AlbedoColor
		{
			get => GetProp( $"{nameof( AlbedoColor )}", false, Color.white );
			set => SetProp( $"{nameof( AlbedoColor )}", value );
		}
		
		public BridgeTexture? AlbedoMap
		{
			get => GetProp<BridgeTexture>( $"{nameof( AlbedoMap )}", false, null );
			set => SetProp( $"{nameof( AlbedoMap )}", value );
		}

		public float AlbedoColorAmount
		{
			get => GetProp( $"{nameof( AlbedoColorAmount )}", false, 0.0f );
			set => SetProp( $"{nameof( AlbedoColorAmount )}", value );
		}

		public Color TintColor
		{
			get => GetProp( $"{nameof( TintColor )}", false, Color.white );
			set => SetProp( $"{nameof( TintColor )}", value );
		}

		public BridgeTexture? BumpMap
		{
			get => GetProp<BridgeTexture>( $"{nameof( BumpMap )}", false, null );
			set => SetProp( $"{nameof( BumpMap )}", value );
		}
		
		public float BumpStrength
		{
			get => GetProp( $"{nameof( BumpStrength )}", false, 0.0f );
			set => SetProp( $"{nameof( BumpStrength )}", value );
		}
		
		public BridgeTexture? CoatMap
		{
			get => GetProp<BridgeTexture>( $"{nameof( CoatMap )}", false, null );
			set => SetProp( $"{nameof( CoatMap )}", value );
		}
		
		public float CoatStrength
		{
			get => GetProp( $"{nameof( CoatStrength )}", false, 0.0f );
			set => SetProp( $"{nameof( CoatStrength )}", value );
		}

		public BridgeTexture? MetallicMap
		{
			get => GetProp<BridgeTexture>( $"{nameof( MetallicMap )}", false, null );
			set => SetProp( $"{nameof( MetallicMap )}", value );
		}

		public float MetallicStrength
		{
			get => GetProp( $"{nameof( MetallicStrength )}", false, 0.0f );
			set => SetProp( $"{nameof( MetallicStrength )}", value );
		}

		public bool SmoothnessMapIsSmoothness
		{
			get => GetProp( $"{nameof( SmoothnessMapIsSmoothness )}", false, true );
			set => SetProp( $"{nameof( SmoothnessMapIsSmoothness )}", value );
		}
		
		public BridgeTexture? SmoothnessMap
		{
			get => GetProp<BridgeTexture>( $"{nameof( SmoothnessMap )}", false, null );
			set => SetProp( $"{nameof( SmoothnessMap )}", value );
		}
		
		public float SmoothnessStrength
		{
			// This is the only strength property whose fallback is not zero.
			get => GetProp( $"{nameof( SmoothnessStrength )}", false, 0.2f );
			set => SetProp( $"{nameof( SmoothnessStrength )}", value );
		}

		public BridgeTexture? OcclusionMap
		{
			get => GetProp<BridgeTexture>( $"{nameof( OcclusionMap )}", false, null );
			set => SetProp( $"{nameof( OcclusionMap )}", value );
		}

		public float OcclusionStrength
		{
			get => GetProp( $"{nameof( OcclusionStrength )}", false, 0.0f );
			set => SetProp( $"{nameof( OcclusionStrength )}", value );
		}

		public BridgeTexture? EmissionMap
		{
			get => GetProp<BridgeTexture>( $"{nameof( EmissionMap )}", false, null );
			set => SetProp( $"{nameof( EmissionMap )}", value );
		}

		public Color EmissionColor
		{
			get => GetProp( $"{nameof( EmissionColor )}", false, Color.black );
			set => SetProp( $"{nameof( EmissionColor )}", value );
		}

		public float EmissionStrength
		{
			get => GetProp( $"{nameof( EmissionStrength )}", false, 0.0f );
			set => SetProp( $"{nameof( EmissionStrength )}", value );
		}

		public BridgeShaderType ShaderType
		{
			get => GetProp( $"{nameof( ShaderType )}", false, BridgeShaderType.DefaultShader );
			set => SetProp( $"{nameof( ShaderType )}", value );
		}



		/// <summary>
		/// Uses only albedo alpha: alpha 0.9 gives true, while the default white (alpha 1) gives
		/// false.
		/// </summary>
		public bool IsTransparent => AlbedoColor.a < 0.95f;

		public void Write( BinaryWriter bw )
		{
			bw.Write( MaterialId );
			bw.Write( AlbedoColor.r );
			bw.Write( AlbedoColor.g );
			bw.Write( AlbedoColor.b );
			bw.Write( AlbedoColor.a );

			// The flag lets the reader tell whether a texture block follows.
			bw.Write( AlbedoMap != null );
			AlbedoMap?.Write( bw );
		}

		/// <summary>
		/// These flags read different sources: IsAlpha and IsGlass use the public fields below, the
		/// other two use properties.
		/// </summary>
		public bool IsAlpha			=> alphaMap != null;
		public bool IsBump			=> BumpMap != null;
		public bool IsEmission		=> EmissionStrength > 0.0f;
		/// <summary>
		/// refractionIndex is never assigned here, so it stays 0 and IsGlass stays false until a
		/// caller sets it above 1.
		/// </summary>
		public bool IsGlass			=> refractionIndex > 1.0f;


		public BridgeTexture? alphaMap		= null;
		public float		alphaCutoff		= 0.0f;

		public Color		refractionColor;
		public float		refractionIndex;
		public float		refractionDistance = 0.0f;
		
		public float		thickness		= 0.0f;

		/// <summary>
		/// Yields zero or one texture: AlbedoMap when set, nothing otherwise.
		/// </summary>
		public IEnumerable<BridgeTexture> RequiredTextures()
		{
			if( AlbedoMap != null )					yield return AlbedoMap;
		}
	}
}
