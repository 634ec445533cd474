/*
 * Converts rectangles in terrain units into integer cell ranges on the detail-map and heightmap
 * grids. It also keeps a cached copy of a terrain's heights, detail layers and detail prototypes.
 * TerrainData.Refresh reads the values selected by RefreshFlags from an ITerrainData source and
 * raises RequiresRebuild and PrototypesChanged wherever they differ from the last refresh. For
 * heights and detail maps, each refresh bumps a version, keeps the old buffer as the Previous copy
 * and seeds a new buffer from it. It then asks the TerrainDataStreamer to reload the affected
 * rectangle, passing handlers that write results in under per-buffer locks. TerrainDataProvider
 * adapts a Unity Terrain into that source.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using BrisaFen.Memory;
using BrisaFen.Nature;

namespace BrisaFen.Rendering.Nature
{
	/// <summary>
	/// Integer rectangle in detail-map cells. XMax and YMax are exclusive ends (X + Width), so a
	/// rectangle at X = 4 with Width = 3 covers cells 4, 5 and 6.
	/// </summary>
	public struct DetailmapRect
	{
		public enum RoundingMethod
		{
			Adjacent,
			Cover
		}
		
		public int X;
		public int Y;
		public int Width;
		public int Height;
	
		public int XMin { get => X; set => X = value; }
		public int YMin { get => Y; set => Y = value; }
		/// <summary>
		/// Setting XMax keeps X fixed and changes Width; YMax works the same way on Height.
		/// </summary>
		public int XMax { get => X + Width; set => Width = value - X; }
		public int YMax { get => Y + Height; set => Height = value - Y; }
	
		/// <summary>
		/// The int casts truncate toward zero, so fractional edges are dropped rather than rounded.
		/// </summary>
		public DetailmapRect(in Rect rect)
		{
			X = (int) rect.x;
			Y = (int) rect.y;
			Width = (int) rect.width;
			Height = (int) rect.height;
		}

		public DetailmapRect(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Maps terrain units to cells with x / size.x * resolution. With size.x = 100, resolution
		/// = 512, rect.X = 10 and XMax = 30.5, X = floor(51.2) = 51. Cover gives ceil(156.16) - 51
		/// = 106, taking in the partly touched cell. Adjacent gives floor(156.16) - 51 = 105, so
		/// two rectangles sharing an edge meet at the same cell without overlapping.
		/// </summary>
		public DetailmapRect(in TerrainRect rect, TerrainData terrain, RoundingMethod rounding = RoundingMethod.Adjacent, int padding = 0)
		{
			var resolution = terrain.DetailResolution;
			var size = terrain.Size;
		
			X = Mathf.FloorToInt(rect.X / size.x * resolution);
			Y = Mathf.FloorToInt(rect.Y / size.z * resolution);
			if (rounding == RoundingMethod.Cover)
			{
				Width = Mathf.CeilToInt(rect.XMax / size.x * resolution) - X;
				Height = Mathf.CeilToInt(rect.YMax / size.z * resolution) - Y;
			}
			else
			{
				Width = Mathf.FloorToInt(rect.XMax / size.x * resolution) - X;
				Height = Mathf.FloorToInt(rect.YMax / size.z * resolution) - Y;
			}

			// Padding is applied before clamping, so any growth past the grid edges is trimmed off
			// again.
			if (padding != 0)
				Expand(padding);
			
			Clamp(terrain);
		}

		/// <summary>
		/// A negative origin is moved to 0 and the overhang is taken off the size: X = -3, Width =
		/// 10 becomes X = 0, Width = 7. The far edges are then capped at DetailResolution through
		/// the XMax and YMax setters.
		/// </summary>
		public void Clamp(TerrainData terrain)
		{
			if (X < 0) { Width += X; X = 0; }
			if (Y < 0) { Height += Y; Y = 0; }
			var resolution = terrain.DetailResolution;
			if (XMax > resolution)
				XMax = resolution;
			if (YMax > resolution)
				YMax = resolution;
		}

		/// <summary>
		/// Grows the rectangle by padding on every side, so Width grows by twice the padding. A
		/// negative padding shrinks it.
		/// </summary>
		public void Expand(int padding)
		{
			X -= padding;
			Y -= padding;
			Width += padding * 2;
			Height += padding * 2;
		}

		/// <summary>
		/// Inverse of the TerrainRect constructor, returning cell edges in terrain units. The float
		/// casts avoid integer division: X = 51 at resolution 512 and size 100 gives 9.96.
		/// </summary>
		public TerrainRect ToTerrainRect(TerrainData terrain)
		{
			var resolution = terrain.DetailResolution;
			var size = terrain.Size;
		
			return new TerrainRect(
				(X / (float) resolution) * size.x,
				(Y / (float) resolution) * size.z,
				(Width / (float) resolution) * size.x,
				(Height / (float) resolution) * size.z);
		}
	
		/// <summary>
		/// Used to hand cell rectangles to the streamer's Rect-based load requests.
		/// </summary>
		public static explicit operator Rect(DetailmapRect detailmapRect)
			=> new Rect(detailmapRect.X, detailmapRect.Y, detailmapRect.Width, detailmapRect.Height);
	
		public override string ToString()
		{
			return $"({X},{Y} : {Width}x{Height})";
		}
	}

	/// <summary>
	/// Same layout and rounding rules as DetailmapRect, but measured against HeightmapResolution.
	/// </summary>
	public struct HeightmapRect
	{
		public enum RoundingMethod
		{
			Adjacent,
			Cover
		}

		public int X;
		public int Y;
		public int Width;
		public int Height;
	
		public int XMin { get => X; set => X = value; }
		public int YMin { get => Y; set => Y = value; }
		public int XMax { get => X + Width; set => Width = value - X; }
		public int YMax { get => Y + Height; set => Height = value - Y; }

		public HeightmapRect(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public HeightmapRect(in TerrainRect rect, TerrainData terrain, RoundingMethod rounding = RoundingMethod.Adjacent, int padding = 0)
		{
			var resolution = terrain.HeightmapResolution;
			var size = terrain.Size;
		
			/*
			 * Heightmaps are pasted from corner to corner
			 * A 32x32 heightmap has 32x32 pixels and 31x31 quads.
			 */
			X = Mathf.FloorToInt(rect.X / size.x * resolution);
			Y = Mathf.FloorToInt(rect.Y / size.z * resolution);
			if (rounding == RoundingMethod.Cover)
			{
				Width = Mathf.CeilToInt(rect.XMax / size.x * resolution) - X;
				Height = Mathf.CeilToInt(rect.YMax / size.z * resolution) - Y;
			}
			else
			{
				Width = Mathf.FloorToInt(rect.XMax / size.x * resolution) - X;
				Height = Mathf.FloorToInt(rect.YMax / size.z * resolution) - Y;
			}

			if (padding != 0)
				Expand(padding);
			
			Clamp(terrain);
		}

		/// <summary>
		/// Caps the rectangle at HeightmapResolution in the same way DetailmapRect caps at
		/// DetailResolution.
		/// </summary>
		public void Clamp(TerrainData terrain)
		{
			if (X < 0) { Width += X; X = 0; }
			if (Y < 0) { Height += Y; Y = 0; }
			var resolution = terrain.HeightmapResolution;
			if (XMax > resolution)
				XMax = resolution;
			if (YMax > resolution)
				YMax = resolution;
		}

		public void Expand(int padding)
		{
			X -= padding;
			Y -= padding;
			Width += padding * 2;
			Height += padding * 2;
		}

		public TerrainRect ToTerrainRect(TerrainData terrain)
		{
			var resolution = terrain.HeightmapResolution;
			var size = terrain.Size;
		
			return new TerrainRect(
				(X / (float) resolution) * size.x,
				(Y / (float) resolution) * size.z,
				(Width / (float) resolution) * size.x,
				(Height / (float) resolution) * size.z);
		}
	
		public static explicit operator Rect(HeightmapRect heightmapRect)
			=> new Rect(heightmapRect.X, heightmapRect.Y, heightmapRect.Width, heightmapRect.Height);
	
		public override string ToString()
		{
			return $"({X},{Y} : {Width}x{Height})";
		}
	}
	
	//Contains post-processed terrain data to improve generation performance.
	public class TerrainData
	{
		/// <summary>
		/// Bit flags that callers combine to pick which parts Refresh re-reads.
		/// </summary>
		[Flags]
		public enum RefreshFlags
		{
			None = 0,
			Bounds = 1,
			Heightmap = 2,
			Prototypes = 4,
			Detailmap = 8,
			Alphamaps = 16,
			Settings = 32,
			All = Bounds | Heightmap | Prototypes | Detailmap | Alphamaps | Settings
		}
	
		public readonly ITerrainData Terrain;
		public readonly TerrainDataStreamer Streamer;
		internal readonly TerrainSurface Surface;
		internal readonly TerrainModificationHistory Modifications;
		/// <summary>
		/// The x and z components hold the terrain-unit size of one heightmap cell, and y holds the
		/// full terrain height. For example, Size.x = 1000 with resolution 513 gives about 1.949.
		/// It is set once in the constructor.
		/// </summary>
		internal readonly Vector3 HeightmapTexelSize;
		
		private readonly bool _multiThreaded;
		private TerrainDetail.Settings _settings;
		private int[] _allLayers;
		/// <summary>
		/// Held while Heights and PreviousHeights are swapped in RefreshHeightmap and while
		/// OnReceivedHeightmap writes into Heights.
		/// </summary>
		private readonly object _heightsLock = new object();
		/// <summary>
		/// Resolution of the current Heights buffer, used to bound how much is copied from it when
		/// a new buffer replaces it.
		/// </summary>
		private int _heightsResolution;
		/// <summary>
		/// Held while the Detailmaps array is replaced or rotated, and while OnReceivedDetailmap
		/// writes into it.
		/// </summary>
		private readonly object _detailTexturesLock = new object();
		
		//Values as of last refresh
		public float Density { get; private set; }
		public Bounds LocalBounds { get; private set; }
		public Vector3 Position { get; private set; }
		public Vector3 Size { get; private set; }
		public int DetailResolution { get; private set; }
		public TerrainDetail[] DetailPrototypes { get; private set; }
		public Detailmap[] Detailmaps { get; private set; }
		public Detailmap[] PreviousDetailmaps { get; private set; }
		public int HeightmapResolution { get; private set; }
		public UnmanagedArray<float> Heights { get; private set; }
		public UnmanagedArray<float> PreviousHeights { get; private set; }
		public Vector3 HeightmapScale { get; private set; }
		public Material GrassBillboardMaterial { get; private set; }
		
		/// <summary>
		/// Incremented on every heightmap refresh and sent with each heightmap request, so each
		/// request carries the version it was made against.
		/// </summary>
		public uint HeightmapVersion { get; private set; } = 0;
		public uint DetailmapsVersion { get; private set; } = 0;
		/// <summary>
		/// Cleared at the start of each Refresh and by DontRebuild. It is set by any refresh step
		/// that finds a changed value.
		/// </summary>
		internal bool RequiresRebuild { get; private set; }
		internal bool PrototypesChanged { get; private set; }
		public bool IsDisposed { get; private set; }

		/// <summary>
		/// Refresh needs Terrain and Streamer already assigned, and HeightmapTexelSize is computed
		/// only after Refresh has set Size and HeightmapResolution. Because _settings already
		/// equals settings, the RefreshMeshGenerator call here does not raise a rebuild.
		/// </summary>
		public TerrainData(ITerrainData terrain, TerrainDataStreamer streamer, TerrainDetail.Settings settings, bool enableThreads)
		{
			Terrain = terrain;
			Streamer = streamer;
			_settings = settings;
			_multiThreaded = enableThreads;
			Surface = new TerrainSurface(this);
			Modifications = new TerrainModificationHistory(this, enableThreads);
			Refresh(RefreshFlags.All, default);
			RefreshMeshGenerator(settings);
			
			HeightmapTexelSize.x = Size.x / HeightmapResolution;
			HeightmapTexelSize.y = Size.y;
			HeightmapTexelSize.z = Size.z / HeightmapResolution;
			
			//re-used by requests to prevent closure capture
			_onReceivedDetailmap = OnReceivedDetailmap;
			_onReceivedHeightmap = OnReceivedHeightmap;
		}

		/// <summary>
		/// Layers are indexed row-major as [y, x].
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public byte GetDetailmap(UnmanagedArray<byte> layer, int x, int y) => layer[y, x];

		/// <summary>
		/// Uses layer -1 and no result handler, so the supported-layer list goes only to the
		/// callback. The request is tagged with the current DetailmapsVersion.
		/// </summary>
		public void RequestSupportedLayers(int cellHash, in DetailmapRect rect, Action<int[]> callback)
		{
			Streamer.RequestSupportedLayers(new TerrainDataStreamer.LoadRequest<int[]>(Terrain, DetailmapsVersion, -1, cellHash,
				(Rect) rect, null, callback));
		}

		/// <summary>
		/// Passes the cached handler so the received densities can be written into the layer's
		/// Detailmap; the callback is optional.
		/// </summary>
		public void RequestDetailmap(int layer, int cellHash, in DetailmapRect rect, Action<int[,]> callback = null)
		{
			Streamer.RequestDetailmap(new TerrainDataStreamer.LoadRequest<int[,]>(Terrain, DetailmapsVersion, layer, cellHash,
				(Rect) rect, _onReceivedDetailmap, callback));
		}

		public void RequestHeightmap(int cellHash, in HeightmapRect rect, System.Action<float[,]> callback = null)
		{
			Streamer.RequestHeightMap(new TerrainDataStreamer.LoadRequest<float[,]>(Terrain, HeightmapVersion, -1, cellHash,
				(Rect) rect, _onReceivedHeightmap, callback));
		}

		//this is always uploaded into an existing detailmap
		private readonly TerrainDataStreamer.LoadRequest<int[,]>.ResultHandler _onReceivedDetailmap;
		/// <summary>
		/// Drops results for a layer index past the current array. It clamps the target rectangle
		/// to the current resolution and skips it when it has zero width or height. The whole
		/// received array is then copied into that rectangle, with GetLength(1) as the column count
		/// and GetLength(0) as the row count. Copy exceptions are logged, not rethrown.
		/// </summary>
		private void OnReceivedDetailmap(int layer, Rect rect, int[,] density, uint version)
		{
			lock (_detailTexturesLock)
			{
				if (layer >= Detailmaps.Length)
					return;
				
				var map = Detailmaps[layer];
				var detailmapRect = new DetailmapRect(rect);
				detailmapRect.Clamp(this);
				if (detailmapRect.Width == 0 || detailmapRect.Height == 0)
					return;//Nothing to do
				
				try
				{
					map.CopyFrom(density, 0, 0, density.GetLength(1), density.GetLength(0), 
						detailmapRect.X, detailmapRect.Y, detailmapRect.Width, detailmapRect.Height, 
						true);
				}
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		private readonly TerrainDataStreamer.LoadRequest<float[,]>.ResultHandler _onReceivedHeightmap;
		/// <summary>
		/// An origin at or beyond HeightmapResolution means the grid has become smaller since the
		/// request, so the result is discarded.
		/// </summary>
		private unsafe void OnReceivedHeightmap(int layer, Rect rect, float[,] heights, uint version)
		{
			//This must occur on the main thread or job system
			lock (_heightsLock)
			{
				var x = (int) rect.x;
				var y = (int) rect.y;
				var width = (int) rect.width;
				var height = (int) rect.height;
				var resolution = HeightmapResolution;
				var unmanaged = Heights;

				//Something has changed, this is out of date now.
				if (x >= HeightmapResolution || y >= HeightmapResolution)
					return;

				// The size is clipped to the requested rectangle, to the received array and to the
				// cells left on the grid. For example, width 40 at x = 500 with resolution 513 is
				// clipped to 13. The raw-pointer writes below rely on this clipping to stay inside
				// the buffer.
				width = Mathf.Min(Mathf.Min(width, heights.GetLength(1)), HeightmapResolution - x);
				height = Mathf.Min(Mathf.Min(height, heights.GetLength(0)), HeightmapResolution - y);
				
				// The buffer is stored x-major while the received array is [row, column]. With x =
				// y = 0, heights[2, 5] is written to data[5 * resolution + 2].
				var data = (float*) unmanaged.GetUnsafePtr();
				for (var j = 0; j < width; j++)
				{
					for (var i = 0; i < height; i++)
						data[(j+x) * resolution + (i+y)] = heights[i, j];
				}
			}
		}

		/// <summary>
		/// A second call throws ObjectDisposedException. Otherwise it disposes the prototypes, both
		/// height buffers, both detail-map arrays and the streamer, then nulls the references.
		/// </summary>
		internal void Dispose()
		{
			if (IsDisposed)
				throw new ObjectDisposedException("Terrain Data");
			IsDisposed = true;
			
			if (DetailPrototypes != null)
			{
				foreach (var proto in DetailPrototypes)
					proto?.Dispose();
			}

			PreviousHeights?.Dispose();
			Heights?.Dispose();
			
			if (PreviousDetailmaps != null)
			{
				for (var i = 0; i < PreviousDetailmaps.Length; i++)
					PreviousDetailmaps[i]?.Dispose();
			}
			
			if (Detailmaps != null)
			{
				for (var i = 0; i < Detailmaps.Length; i++)
					Detailmaps[i]?.Dispose();
			}
			
			Streamer.Dispose();

			DetailPrototypes = null;
			Detailmaps = null;
			PreviousDetailmaps = null;
			Heights = null;
			PreviousHeights = null;
		}

		/// <summary>
		/// Only a change of MaterialOverride raises RequiresRebuild; any other settings change is
		/// stored without one.
		/// </summary>
		internal void RefreshMeshGenerator(TerrainDetail.Settings settings)
		{
			if (_settings.MaterialOverride != settings.MaterialOverride)
				RequiresRebuild = true;
			
			_settings = settings;
		}

		internal void DontRebuild() => RequiresRebuild = false;

		/// <summary>
		/// The order matters. Bounds and Settings set Size and the resolutions that the rectangle
		/// conversions read. Prototypes runs before Detailmap because RefreshDetailmaps sizes its
		/// array by DetailPrototypes.Length.
		/// </summary>
		internal void Refresh(RefreshFlags flags, TerrainRect rect)
		{
			RequiresRebuild = false;
			PrototypesChanged = false;
			
			if (ShouldRefresh(flags, RefreshFlags.Bounds))
				RefreshBounds();
			if (ShouldRefresh(flags, RefreshFlags.Settings))
				RefreshTerrainSettings();
			if (ShouldRefresh(flags, RefreshFlags.Heightmap))
				RefreshHeightmap(rect);
			if (ShouldRefresh(flags, RefreshFlags.Prototypes))
				RefreshPrototypes(true);
			if (ShouldRefresh(flags, RefreshFlags.Detailmap))
				RefreshDetailmaps(rect);
		}

		/// <summary>
		/// A change in position, local bounds or size marks a rebuild; the new values are then
		/// stored regardless.
		/// </summary>
		private void RefreshBounds()
		{
			if (Position != Terrain.Position || LocalBounds != Terrain.LocalBounds || Size != Terrain.Size)
			{
				RequiresRebuild = true;
			}

			Position = Terrain.Position;
			LocalBounds = Terrain.LocalBounds;
			Size = Terrain.Size;
		}

		private void RefreshHeightmap(TerrainRect rect)
		{
			Profiling.ProfilerSampleScope.Begin("Refresh Height Map");
			if (Terrain.HeightmapScale != HeightmapScale || Terrain.HeightmapResolution != HeightmapResolution || Terrain.HeightmapResolution != HeightmapResolution)
				RequiresRebuild = true;
			HeightmapScale = Terrain.HeightmapScale;
			HeightmapResolution = Terrain.HeightmapResolution;
			HeightmapResolution = Terrain.HeightmapResolution;
			// The Heights and PreviousHeights swap happens under _heightsLock.
			Streamer.UpdateDataOnly();
			lock (_heightsLock)
			{
				HeightmapVersion += 1;
				PreviousHeights?.Dispose();
				PreviousHeights = Heights;
				var previousResolution = _heightsResolution;
				Heights = new UnmanagedArray<float>(HeightmapResolution, HeightmapResolution, false);
				_heightsResolution = HeightmapResolution;
				//Copy the old memory, as much of the heightmap is probably the same
				var copyResolution = Mathf.Min(previousResolution, HeightmapResolution);
				if (PreviousHeights != null)
					PreviousHeights.Copy(Heights, copyResolution * copyResolution);
				else PreviousHeights = new UnmanagedArray<float>(HeightmapResolution, HeightmapResolution, false);
			}
			// Uses Adjacent rounding and no padding, clamped to the new resolution, so only the
			// cells inside the changed rectangle are reloaded.
			Streamer.ReloadHeightmap(Terrain, new HeightmapRect(rect, this), _onReceivedHeightmap);
			Profiling.ProfilerSampleScope.End();
		}

		/// <summary>
		/// A changed detail resolution or density marks both a rebuild and a prototype change.
		/// Heightmap scale and resolution are also read here, so the conversions stay current even
		/// when the Heightmap flag is not set.
		/// </summary>
		private void RefreshTerrainSettings()
		{
			//We don't copy detail textures at this point, but rather at the detailmaps refresh.
			if (Terrain.DetailResolution != DetailResolution)
			{
				RequiresRebuild = true;
				PrototypesChanged = true;
			}
			DetailResolution = Terrain.DetailResolution;

			if (Density != Terrain.DetailObjectDensity)
			{
				Density = Terrain.DetailObjectDensity;
				RequiresRebuild = true;
				PrototypesChanged = true;
			}

			if (Terrain.HeightmapScale != HeightmapScale || Terrain.HeightmapResolution != HeightmapResolution || Terrain.HeightmapResolution != HeightmapResolution)
				RequiresRebuild = true;
			HeightmapScale = Terrain.HeightmapScale;
			HeightmapResolution = Terrain.HeightmapResolution;
			HeightmapResolution = Terrain.HeightmapResolution;
		}

		/// <summary>
		/// When refreshArray is false, a change in prototype count is ignored and the existing
		/// array is kept; a null array is always built.
		/// </summary>
		private void RefreshPrototypes(bool refreshArray)
		{
			if (Density != Terrain.DetailObjectDensity)
			{
				Density = Terrain.DetailObjectDensity;
				RequiresRebuild = true;
				PrototypesChanged = true;
			}
			
			// A rebuilt prototype array invalidates the old detail maps. PreviousDetailmaps is
			// nulled here and allocated again by CopyDetailTextureFrom.
			if (DetailPrototypes == null || refreshArray && Terrain.DetailPrototypes.Length != DetailPrototypes.Length)
			{
				RequiresRebuild = true;
				PrototypesChanged = true;
				//The array is new, so null the previous maps.
				PreviousDetailmaps = null;
			}
			
			if (Terrain.DetailResolution != DetailResolution)
			{
				RequiresRebuild = true;
				PrototypesChanged = true;
			}
			DetailResolution = Terrain.DetailResolution;
			
			Profiling.ProfilerSampleScope.Begin("Copy Prototypes");
			//Confirm number of prototypes and dispose existing ones if outdated.
			if (DetailPrototypes == null || refreshArray && DetailPrototypes.Length != Terrain.DetailPrototypes.Length)
			{
				if(DetailPrototypes != null)
				{
					foreach (var proto in DetailPrototypes)
						proto?.Dispose();
				}
				
				DetailPrototypes = new TerrainDetail[Terrain.DetailPrototypes.Length];
				for (var i = 0; i < DetailPrototypes.Length; i++)
				{
					DetailPrototypes[i] = new TerrainDetail(this, Terrain.DetailPrototypes[i], i, _settings);
				}

				RequiresRebuild = true;
				PrototypesChanged = true;
			}
			else
			{
				// Existing prototypes are refreshed in place. A dirty prototype raises
				// PrototypesChanged, but raises RequiresRebuild only if that prototype itself
				// needs a rebuild.
				for (var i = 0; i < DetailPrototypes.Length; i++)
				{
					DetailPrototypes[i].Refresh(Terrain.DetailPrototypes[i], _settings);
					if (DetailPrototypes[i].IsDirty)
					{
						PrototypesChanged = true;
						if (DetailPrototypes[i].RequiresRebuild)
							RequiresRebuild = true;
					}
				}
			}
			Profiling.ProfilerSampleScope.End();
		}

		/// <summary>
		/// Under the lock, the version is bumped and the array is recreated when its length no
		/// longer matches the prototype count. Every layer is then rotated into a new map seeded
		/// from the old one. The supported-layer query, reload requests and clearing happen after
		/// the lock is released.
		/// </summary>
		private void RefreshDetailmaps(TerrainRect rect)
		{
			Profiling.ProfilerSampleScope.Begin("Refresh Detail Maps");
			Streamer.UpdateDataOnly();
			lock (_detailTexturesLock)
			{
				DetailmapsVersion += 1;
				if (Detailmaps == null || Detailmaps.Length != DetailPrototypes.Length) 
				{
					if(Detailmaps != null)
					{
						for (var i = 0; i < Detailmaps.Length; i++)
							Detailmaps[i]?.Dispose();
					}
					Detailmaps = new Detailmap[DetailPrototypes.Length];
					RequiresRebuild = true;
				}
            
				for (var i = 0; i < Detailmaps.Length; i++)
					CopyDetailTextureFrom(Terrain, i);
			}
			
			//Queue required details
			var detailmapRect = new DetailmapRect(rect, this);
			var supportedLayers = Terrain.GetSupportedLayers(detailmapRect.X, detailmapRect.Y, detailmapRect.Width, detailmapRect.Height);
			var isFound = new bool[Detailmaps.Length];
			// Each layer the source reports for the region is marked found and queued for reload
			// with the cached handler.
			foreach (var index in supportedLayers)
			{
				isFound[index] = true;
				Streamer.ReloadDetailmap(Terrain, detailmapRect, index, _onReceivedDetailmap);
			}
			
			//Clean up any layers that are present and shouldn't be
			Profiling.ProfilerSampleScope.Begin("Clear");
			// Layers the source does not report for the region are cleared there, so densities
			// carried over from the previous buffer do not stay visible.
			for (var i = 0; i < Detailmaps.Length; i++)
				if(!isFound[i])
					Detailmaps[i].Clear(detailmapRect);
			Profiling.ProfilerSampleScope.End();
			
			Profiling.ProfilerSampleScope.End();
		}

		/// <summary>
		/// Disposes the older Previous map, makes the current map the Previous one, and seeds a new
		/// map at DetailResolution from it. When no previous map exists, an empty one is created,
		/// so every Previous entry is non-null afterwards. The Previous array is allocated on
		/// demand at the current Detailmaps length.
		/// </summary>
		private void CopyDetailTextureFrom(ITerrainData data, int layer)
		{
			if(PreviousDetailmaps == null)
			{
				PreviousDetailmaps = new Detailmap[Detailmaps.Length];
			}
			
			PreviousDetailmaps[layer]?.Dispose();
			PreviousDetailmaps[layer] = Detailmaps[layer];
			
			Detailmaps[layer] = new Detailmap(DetailResolution);
			if(PreviousDetailmaps[layer] != null)
				PreviousDetailmaps[layer].CopyTo(Detailmaps[layer]);
			else PreviousDetailmaps[layer] = new Detailmap(DetailResolution);	
		}

		/// <summary>
		/// True when any bit of flag is present, so passing All runs every step.
		/// </summary>
		private bool ShouldRefresh(RefreshFlags flags, RefreshFlags flag) => (flags & flag) != 0;
	}

	//Basic provider responsible for passing data from Terrain/TerrainData down to the TerrainData.
	public class TerrainDataProvider : ITerrainDataProvider, ITerrainData
	{
		private readonly Terrain _unityTerrain;
		private readonly UnityEngine.TerrainData _unityTerrainData;
		
		/// <summary>
		/// The provider is its own ITerrainData source.
		/// </summary>
		public ITerrainData TerrainData => this;
		public int Layer => _unityTerrain.gameObject.layer;

		public TerrainDataProvider(Terrain terrain)
		{
			// Both constructor arguments are required; a terrain without terrain data throws
			// NullReferenceException.
			_unityTerrain = terrain ?? throw new ArgumentNullException(nameof(terrain));
			_unityTerrainData = terrain.terrainData ?? throw new NullReferenceException("Terrain Data");
		}

		#region ITerrainData

		public Vector3 Position => _unityTerrain.GetPosition();

		public float DetailObjectDensity => _unityTerrain.detailObjectDensity;

		public Bounds LocalBounds => _unityTerrainData.bounds;

		public Vector3 Size => _unityTerrainData.size;

		public Vector3 HeightmapScale => _unityTerrainData.heightmapScale;

		public int HeightmapResolution => _unityTerrainData.heightmapResolution;

		public int DetailHeight => _unityTerrainData.detailHeight;

		public int DetailWidth => _unityTerrainData.detailWidth;

		public int DetailResolution => _unityTerrainData.detailResolution;

		public int AlphamapResolution => _unityTerrainData.alphamapResolution;

		public int AlphamapCount => _unityTerrainData.alphamapLayers;

		public DetailPrototype[] DetailPrototypes => _unityTerrainData.detailPrototypes;

		/// <summary>
		/// Reads the full square heightmap at the current resolution.
		/// </summary>
		public float[,] GetHeights() => _unityTerrainData.GetHeights(0, 0, HeightmapResolution, HeightmapResolution);

		public float[,] GetHeights(int x, int y, int width, int height) => _unityTerrainData.GetHeights(x, y, width, height);

		/// <summary>
		/// Reads the full layer using the terrain's detail width and height.
		/// </summary>
		public int[,] GetDetailLayer(int layer) => _unityTerrainData.GetDetailLayer(0, 0, DetailWidth, DetailHeight, layer);

		/// <summary>
		/// Returns the indices of the detail layers Unity reports as supported inside the given
		/// cell region.
		/// </summary>
		public int[] GetSupportedLayers(int x, int y, int width, int height) => 
			_unityTerrainData.GetSupportedLayers(x, y, width, height);

		public int[,] GetDetailLayer(int layer, int x, int y, int width, int height) => _unityTerrainData.GetDetailLayer(x, y, width, height, layer);

		public float[,,] GetAlphamaps() => _unityTerrainData.GetAlphamaps(0, 0, AlphamapResolution, AlphamapResolution);

		public float[,,] GetAlphamaps(int x, int y, int width, int height) => _unityTerrainData.GetAlphamaps(x, y, width, height);

		public Texture2D GetAlphamapTexture(int index) => _unityTerrainData.GetAlphamapTexture(index);
		#endregion

	}
	
	/// <summary>
	/// Defaults the object name to "Terrain Data".
	/// </summary>
	public class TerrainDataDisposedException : ObjectDisposedException
	{
		public TerrainDataDisposedException() : base("Terrain Data") { }
		public TerrainDataDisposedException(string objectName) : base(objectName) { }
	}
}
