/*
 * Streams heightmap, detail-layer, alphamap and supported-layer data out of an ITerrainData, one
 * rectangular region at a time. A call made on a foreground, non-pool thread loads at once. A call
 * from a background or thread-pool thread is queued under a lock and loaded later, when Update or
 * UpdateDataOnly runs. After each load, heightmap, detail and alpha requests record their cell,
 * layer and version in a per-kind dictionary, so a repeat request for a version already loaded
 * skips the read. Supported-layer requests and the Reload methods never record anything.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using BrisaFen.Rendering.Nature.Profiling;

namespace BrisaFen.Rendering.Nature
{
	public partial class TerrainDataStreamer : IDisposable
	{
		#region MEMBERS
		/// <summary>
		/// Keyed by LoadedData.GetHashCode, which combines cell hash and layer. Each key keeps only
		/// the highest version registered.
		/// </summary>
		public readonly Dictionary<int, LoadedData> LoadedHeightmapData;
		public readonly Dictionary<int, LoadedData> LoadedDetailMapData;
		public readonly Dictionary<int, LoadedData> LoadedAlphaMapData;

		/// <summary>
		/// Each count takes the same lock that background producers use, so it can be read from any
		/// thread.
		/// </summary>
		public int PendingDetailmapRequests { get { lock (_detailmapRequests) { return _detailmapRequests.Count; } } }
		public int PendingAlphamapRequests { get { lock (_alphamapRequests) { return _alphamapRequests.Count; } } }
		public int PendingHeightmapRequests { get { lock (_heightmapRequests) { return _heightmapRequests.Count; } } }

		/// <summary>
		/// Filled by background threads through the Request methods and drained by Update, which
		/// always handles the supported-layer queue first, then heights, details and alphas.
		/// </summary>
		private readonly List<LoadRequest<float[,]>> _heightmapRequests;
		private readonly List<LoadRequest<int[,]>> _detailmapRequests;
		private readonly List<LoadRequest<float[,,]>> _alphamapRequests;
		private readonly List<LoadRequest<int[]>> _supportedLayerRequests;

		/// <summary>
		/// Cached once, so passing a reader on each request does not create a new delegate object.
		/// </summary>
		private readonly Func<ITerrainData, int, Rect, int[,]> _getDetailLayer;
		private readonly Func<ITerrainData, int, Rect, float[,]> _getHeightmap;
		private readonly Func<ITerrainData, int, Rect, float[,,]> _getAlphamaps;
		private readonly Func<ITerrainData, int, Rect, int[]> _getSupportedLayers;
		#endregion

		#region CONSTRUCTOR
		public TerrainDataStreamer()
		{
			LoadedHeightmapData = new Dictionary<int, LoadedData>(64);
			LoadedDetailMapData = new Dictionary<int, LoadedData>(64);
			LoadedAlphaMapData = new Dictionary<int, LoadedData>(64);

			_heightmapRequests = new List<LoadRequest<float[,]>>(32);
			_detailmapRequests = new List<LoadRequest<int[,]>>(32);
			_alphamapRequests = new List<LoadRequest<float[,,]>>(32);
			_supportedLayerRequests = new List<LoadRequest<int[]>>(32);

			_getDetailLayer = GetDetailLayer;
			_getHeightmap = GetHeightmap;
			_getAlphamaps = GetAlphamaps;
			_getSupportedLayers = GetSupportedLayers;
		}
		#endregion

		#region PUBLIC METHODS
		/// <summary>
		/// Queued requests are dropped without their callbacks ever running.
		/// </summary>
		public void Dispose()
		{
			LoadedHeightmapData.Clear();
			LoadedDetailMapData.Clear();
			LoadedAlphaMapData.Clear();

			_heightmapRequests.Clear();
			_detailmapRequests.Clear();
			_alphamapRequests.Clear();
			lock( _supportedLayerRequests ) _supportedLayerRequests.Clear();
		}



		/// <summary>
		/// Builds the key the same way IsLoaded does. Any rect and version give the same key, so
		/// the entry is removed whatever version it holds.
		/// </summary>
		public void ClearLoadedData( Dictionary<int, LoadedData> hashset, int cellHash, int layer )
		{
			LoadedData data = new LoadedData( cellHash, layer, new Rect(), 0 );
			int hashCode = data.GetHashCode();
			hashset.Remove(hashCode);
		}



		/// <summary>
		/// Supported-layer results are not tracked as loaded, so every call reads again.
		/// </summary>
		public void RequestSupportedLayers( in LoadRequest<int[]> request )
		{
			if( Thread.CurrentThread.IsBackground || Thread.CurrentThread.IsThreadPoolThread )
			{
				lock( _supportedLayerRequests )
					_supportedLayerRequests.Add(request);
			}
			else Request(request, _getSupportedLayers, null);
		}



		/// <summary>
		/// Skips the IsLoaded check, always runs on the calling thread, does not register the
		/// result, and has no Callback.
		/// </summary>
		public void ReloadDetailmap( ITerrainData terrain, DetailmapRect rect, int layer, LoadRequest<int[,]>.ResultHandler handleResult )
		{
			LoadRequest<int[,]> request = new LoadRequest<int[,]>( terrain, 0u, layer, -1, (Rect)rect, handleResult, null );
			Request( request, _getDetailLayer, null );
		}

		public void ReloadHeightmap( ITerrainData terrain, HeightmapRect rect, LoadRequest<float[,]>.ResultHandler handleResult )
		{
			LoadRequest<float[,]> request = new LoadRequest<float[,]>( terrain, 0u, -1, -1, (Rect)rect, handleResult, null );
			Request( request, _getHeightmap, null );
		}


		/// <summary>
		/// If this exact version is already loaded, the callback gets null and nothing is read.
		/// Callers must treat a null result as "already present".
		/// </summary>
		public void RequestDetailmap( in LoadRequest<int[,]> request )
		{
			if( IsLoaded(LoadedDetailMapData, request.CellHash, request.Layer, request.Version) ) request.Callback?.Invoke(null);
			else
			{
				if( Thread.CurrentThread.IsBackground || Thread.CurrentThread.IsThreadPoolThread )
				{
					lock( _detailmapRequests )
						_detailmapRequests.Add( request );
				}
				else Request( request, _getDetailLayer, LoadedDetailMapData );
			}
		}

		public void RequestHeightMap( in LoadRequest<float[,]> request )
		{
			if( IsLoaded(LoadedHeightmapData, request.CellHash, request.Layer, request.Version) ) request.Callback?.Invoke(null);
			else
			{
				if( Thread.CurrentThread.IsBackground || Thread.CurrentThread.IsThreadPoolThread )
				{
					lock( _heightmapRequests )
						_heightmapRequests.Add( request );
				}
				else Request( request, _getHeightmap, LoadedHeightmapData );
			}
		}

		public void RequestAlphamap( in LoadRequest<float[,,]> request )
		{
			if( IsLoaded(LoadedAlphaMapData, request.CellHash, request.Layer, request.Version) ) request.Callback?.Invoke(null);
			else
			{
				if( Thread.CurrentThread.IsBackground || Thread.CurrentThread.IsThreadPoolThread )
				{
					lock( _alphamapRequests )
						_alphamapRequests.Add( request );
				}
				else Request( request, _getAlphamaps, LoadedAlphaMapData );
			}
		}


		/// <summary>
		/// Needs an exact version match. If the entry holds a different version, this returns false
		/// and the data is read again. RegisterLoadedCell still keeps the higher of the two
		/// versions.
		/// </summary>
		public bool IsLoaded( Dictionary<int, LoadedData> hashset, int cellHash, int layer, uint version )
		{
			int hashCode = new LoadedData(cellHash, layer, new Rect(), 0).GetHashCode();
			return hashset.TryGetValue(hashCode, out LoadedData data) && data.Version == version;
		}
		#endregion



		#region INTERNALS
		/// <summary>
		/// Replaces an entry only when the new version is strictly higher. Example: with v3 stored,
		/// registering v2 or v3 leaves v3 in place, and registering v4 replaces it.
		/// </summary>
		private void RegisterLoadedCell( Dictionary<int, LoadedData> hashset, in LoadedData data )
		{
			if( hashset.TryGetValue(data.GetHashCode(), out LoadedData existingData) )
			{
				if( data.Version > existingData.Version )
					hashset[data.GetHashCode()] = data;
			}
			else hashset.Add(data.GetHashCode(), data);
		}
		#endregion



		/// <summary>
		/// Drains every queue and invokes the callbacks. Requests queued while this runs wait for
		/// the next call.
		/// </summary>
		public void Update()
		{
			ProfilerSampleScope.Begin("Stream Supported Layers");
			Request(_supportedLayerRequests, _getSupportedLayers, null, true);
			ProfilerSampleScope.End();

			ProfilerSampleScope.Begin("Stream Heightmap");
			Request(_heightmapRequests, _getHeightmap, LoadedHeightmapData, true);
			ProfilerSampleScope.End();

			ProfilerSampleScope.Begin("Stream Detailmaps");
			Request(_detailmapRequests, _getDetailLayer, LoadedDetailMapData, true);
			ProfilerSampleScope.End();

			ProfilerSampleScope.Begin("Stream Alphamaps");
			Request(_alphamapRequests, _getAlphamaps, LoadedAlphaMapData, true);
			ProfilerSampleScope.End();
		}

		/// <summary>
		/// Reads every queued request with its Callback removed and leaves the queues intact. The
		/// same requests are read again, and then called back, on the next Update. HandleResult
		/// still receives the data on both passes.
		/// </summary>
		public void UpdateDataOnly()
		{
			ProfilerSampleScope.Begin("Stream Supported Layers");
			Request(_supportedLayerRequests, _getSupportedLayers, null, false);
			ProfilerSampleScope.End();

			ProfilerSampleScope.Begin("Stream Heightmap");
			Request(_heightmapRequests, _getHeightmap, LoadedHeightmapData, false);
			ProfilerSampleScope.End();

			ProfilerSampleScope.Begin("Stream Detailmaps");
			Request(_detailmapRequests, _getDetailLayer, LoadedDetailMapData, false);
			ProfilerSampleScope.End();

			ProfilerSampleScope.Begin("Stream Alphamaps");
			Request(_alphamapRequests, _getAlphamaps, LoadedAlphaMapData, false);
			ProfilerSampleScope.End();
		}

		#region LOAD FUNCTIONS
		/// <summary>
		/// Copies the queue into a pooled array under the lock, then reads outside it, so producers
		/// are blocked only for the copy and not for the terrain reads.
		/// </summary>
		private void Request<Tdata>( List<LoadRequest<Tdata>> requests, Func<ITerrainData, int, Rect, Tdata> getData, Dictionary<int, LoadedData> loadedData, bool invokeCallbacks )
		{
			LoadRequest<Tdata>[] copiedReqs = null;
			int numCopied = 0;

			lock( requests )
			{
				if( requests.Count > 0 )
				{
					ProfilerSampleScope.Begin("Prepare");

					numCopied = requests.Count;
					copiedReqs = BrisaFen.Memory.MemoryPool.Shared.AllocArray<LoadRequest<Tdata>>( numCopied, false, false );
					requests.CopyTo(copiedReqs);
					// Clears the queue only when callbacks will fire. In data-only mode the
					// requests stay queued.
					if( invokeCallbacks ) requests.Clear();

					ProfilerSampleScope.End();
				}
			}

			if( copiedReqs != null )
			{
				for( int i = 0; i < numCopied; i++ )
				{
					LoadRequest<Tdata> request = copiedReqs[i];
					// A fresh request with no Callback is built here because the struct's fields
					// are readonly.
					if( !invokeCallbacks ) request = new LoadRequest<Tdata>( request.TerrainData, request.Version, request.Layer, request.CellHash, request.Rect, request.HandleResult, null );
					Request( request, getData, loadedData );
				}

				// Returns the pooled array. A request whose getData throws escapes the loop before
				// this line runs.
				BrisaFen.Memory.MemoryPool.Shared.Free( copiedReqs );
			}
		}

		/// <summary>
		/// The cell is registered after the consumers run, even if one of them threw, because that
		/// exception is caught inside LoadRequest.Request. If the read itself throws, nothing is
		/// registered.
		/// </summary>
		private void Request<Tdata>( in LoadRequest<Tdata> request, Func<ITerrainData, int, Rect, Tdata> getData, Dictionary<int, LoadedData> loadedData )
		{
			ProfilerSampleScope.Begin("Load");
			// The request arrives as a readonly reference, so LoadRequest.Request is called on a
			// local copy.
			LoadRequest<Tdata> re = request;
			re.Request( getData );
			ProfilerSampleScope.End();


			ProfilerSampleScope.Begin("Save");
			if( loadedData != null ) RegisterLoadedCell( loadedData, new LoadedData(request.CellHash, request.Layer, request.Rect, request.Version) );	
			ProfilerSampleScope.End();
		}


		/// <summary>
		/// Rect components are truncated to int, so x = 10.7 reads from column 10. Only the detail
		/// reader uses the layer.
		/// </summary>
		private int[,] GetDetailLayer( ITerrainData terrainData, int layer, Rect rect ) => terrainData.GetDetailLayer( layer, (int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height );
		private float[,] GetHeightmap( ITerrainData terrainData, int layer, Rect rect ) => terrainData.GetHeights( (int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height );
		private float[,,] GetAlphamaps( ITerrainData terrainData, int layer, Rect rect ) => terrainData.GetAlphamaps( (int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height );
		private int[] GetSupportedLayers( ITerrainData terrainData, int layer, Rect rect ) => terrainData.GetSupportedLayers( (int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height );
		#endregion


		/// <summary>
		/// Computes h1 * 33 ^ h2, wrapping on overflow. Example: h1 = 3, h2 = 1 gives 99 ^ 1 = 98.
		/// </summary>
		private static int CombineHashCodes( int h1, int h2 ) => ((h1 << 5) + h1) ^ h2;
	}
}
