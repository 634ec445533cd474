/*
 * Carries one pending terrain-data read. The request holds the terrain source, the region, the
 * layer and the version, plus two optional consumers. Request runs a supplied reader and passes
 * the result to both consumers.
 */
using System;
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
	public partial class TerrainDataStreamer
	{
		public struct LoadRequest<Tdata>
		{
			/// <summary>
			/// Receives the layer, region, loaded data and version of the request, so one handler
			/// can serve many requests.
			/// </summary>
			public delegate void ResultHandler( int layer, Rect rect, Tdata data, uint version );

			public readonly ITerrainData TerrainData;
			public readonly uint Version;
			public readonly int Layer;
			public readonly int CellHash;
			public readonly Rect Rect;
			public readonly ResultHandler HandleResult;
			public readonly Action<Tdata> Callback;


			public LoadRequest( ITerrainData terrain, uint version, int layer, int cellHash, Rect rect, ResultHandler handleResult, Action<Tdata> callback )
			{
				// Only the terrain is checked for null; either consumer may be null and is then
				// skipped.
				TerrainData = terrain ?? throw new ArgumentNullException();
				Version = version;
				Layer = layer;
				CellHash = cellHash;
				Rect = rect;
				HandleResult = handleResult;
				Callback = callback;
			}


			/// <summary>
			/// The read runs outside the try block, so an exception from getData reaches the
			/// caller. An exception thrown by either consumer is only logged. If HandleResult
			/// throws, Callback is not invoked for that request.
			/// </summary>
			public void Request( Func<ITerrainData, int, Rect, Tdata> getData )
			{
				Tdata data = getData( TerrainData, Layer, Rect );

				try
				{
					HandleResult?.Invoke( Layer, Rect, data, Version );
					Callback?.Invoke( data );
				}
				catch( Exception exc )
				{
					Debug.LogException(exc);
				}
				finally
				{
					data = default;
				}
			}
		}
	}
}
