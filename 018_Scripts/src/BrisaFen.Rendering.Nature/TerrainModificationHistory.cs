/*
 * Finds the region where terrain data differs from its previous snapshot, for heights and for
 * every detail layer. Each method scans the given bounds through raw pointers and grows a min/max
 * box around the samples that differ. The result is the smallest rectangle covering them, or an
 * empty rect when nothing changed.
 */
using System;
using UnityEngine;
using BrisaFen.Memory;
using BrisaFen.Rendering.Nature.Profiling;

namespace BrisaFen.Rendering.Nature
{
	class TerrainModificationHistory
	{
		readonly TerrainData _terrain;
		readonly bool _multiThreaded;
		public TerrainModificationHistory( TerrainData terrain, bool multiThreaded )
		{
			_terrain = terrain ?? throw new ArgumentNullException( nameof(terrain) );
			_multiThreaded = multiThreaded;
		}

		/// <summary>
		/// Bounds must lie inside the heightmap, because the scan reads memory without range
		/// checks. It returns (-1,-1,0,0) when either array is missing or nothing differs. The box
		/// is inclusive: changes at x 4 and 6 on z 7 give (4,7,3,1).
		/// </summary>
		internal unsafe HeightmapRect GetModifiedHeightmapRect( HeightmapRect bounds )
		{
			if( _terrain.Heights == null || _terrain.PreviousHeights == null ) return new HeightmapRect(-1, -1, 0, 0);

			bool changed = false;
			int minX = int.MaxValue;
			int minZ = int.MaxValue;
			int maxX = int.MinValue;
			int maxZ = int.MinValue;

			int resolution = _terrain.HeightmapResolution;
			UnmanagedArray<float> data = _terrain.Heights;
			UnmanagedArray<float> prevData = _terrain.PreviousHeights;
			int dataStride = _terrain.HeightmapResolution;

			int width = bounds.X + bounds.Width;
			int height = bounds.Y + bounds.Height;

			int idx;
			float* dataPtr = (float*)data.GetUnsafePtr();
			float* prevDataPtr = (float*)prevData.GetUnsafePtr();
			for( int x = bounds.X; x < width; x++ )
			{
				for( int z = bounds.Y; z < height; z++ )
				{
					// The heightmap is laid out with x as the row (x * stride + z), the opposite
					// of the detail maps.
					idx = x * dataStride + z;

					if( (dataPtr[idx] != prevDataPtr[idx]) )
					{
						minX = Mathf.Min(minX,x);
						minZ = Mathf.Min(minZ,z);
						maxX = Mathf.Max(maxX,x);
						maxZ = Mathf.Max(maxZ,z);
						changed = true;
					}
				}
			}

			return changed ? new HeightmapRect(minX,minZ,Mathf.Max(maxX-minX+1,1),Mathf.Max(maxZ-minZ+1,1)) : new HeightmapRect(-1,-1,0,0);
		}

		/// <summary>
		/// Merges the per-layer rects into one. XMax and YMax are already exclusive ends, so no +1
		/// is added. Example: layers changed at (2,3,4,1) and (5,3,3,2) merge to (2,3,6,2).
		/// </summary>
		internal DetailmapRect GetModifiedDetailmapRect( DetailmapRect bounds, bool exact = false )
		{
			int minX = int.MaxValue;
			int minZ = int.MaxValue;
			int maxX = int.MinValue;
			int maxZ = int.MinValue;
			bool changed = false;

			ProfilerSampleScope.Begin("Compare");

			for (int layer = 0; _terrain.Detailmaps != null && layer < _terrain.Detailmaps.Length; layer++)
			{
				DetailmapRect rect = GetModifiedDetailmapRect(layer, bounds);
				if (rect.Width == 0) continue;

				lock (this)
				{
					minX = Mathf.Min(rect.X, minX);
					minZ = Mathf.Min(rect.Y, minZ);
					maxX = Mathf.Max(rect.XMax, maxX);
					maxZ = Mathf.Max(rect.YMax, maxZ);
					changed = true;
				}
			}

			ProfilerSampleScope.End();

			return !changed ? new DetailmapRect() : new DetailmapRect(minX, minZ, Mathf.Max(maxX-minX,1), Mathf.Max(maxZ-minZ,1));
		}
		/// <summary>
		/// Returns early when the whole layer compares equal. Otherwise it scans only rows whose
		/// Compare result is non-zero, over columns X to XMax-1, and returns an inclusive box.
		/// </summary>
		unsafe DetailmapRect GetModifiedDetailmapRect( int layer, DetailmapRect bounds )
		{
			if( _terrain.Detailmaps == null || _terrain.PreviousDetailmaps == null || _terrain.Detailmaps[layer] == null ||
			    _terrain.PreviousDetailmaps[layer] == null ) return new DetailmapRect();

			Detailmap map = _terrain.Detailmaps[layer];
			Detailmap prevMap = _terrain.PreviousDetailmaps[layer];
			if( map.Compare(prevMap) == 0 ) return new DetailmapRect();

			bool changed = false;
			int minX = int.MaxValue;
			int minZ = int.MaxValue;
			int maxX = int.MinValue;
			int maxZ = int.MinValue;

			int width = bounds.XMax;
			int height = bounds.YMax;
			int resolution = _terrain.DetailResolution;
			int* data = _terrain.Detailmaps[layer].GetUnsafePtr();
			int* prevData = _terrain.PreviousDetailmaps[layer].GetUnsafePtr();
			for( int z = bounds.Y; z < height; z++ ) if( map.Compare(prevMap, z) != 0 )
			{
				for( int x = bounds.X; x < width; x++ )
				{
					// Detail maps are indexed with z as the row (z * DetailResolution + x).
					int idx = z * resolution + x;
					if( data[idx] == prevData[idx] ) continue;

					minX = Math.Min(minX, x);
					minZ = Math.Min(minZ, z);
					maxX = Math.Max(maxX, x);
					maxZ = Math.Max(maxZ, z);
					changed = true;
				}
			}

			return !changed ? new DetailmapRect() : new DetailmapRect(minX, minZ, Mathf.Max(maxX - minX + 1,1), Mathf.Max(maxZ - minZ + 1,1));
		}
	}
}
