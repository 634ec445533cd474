/*
 * Records that one cell and layer were loaded at a given version. The hash built from cell and
 * layer is the dictionary key the streamer uses to look these records up.
 */
using UnityEngine;

namespace BrisaFen.Rendering.Nature
{
	public partial class TerrainDataStreamer
	{
		public struct LoadedData
		{
			public readonly int CellHash;
			public readonly int Layer;
			public readonly Rect Rect;
			public readonly uint Version;

			public LoadedData( int cellHash, int layer, Rect rect, uint version )
			{
				Version = version;
				CellHash = cellHash;
				Layer = layer;
				Rect = rect;
			}


			/// <summary>
			/// Rect and Version do not affect the hash, so a newer version of the same cell
			/// overwrites the older entry. Layers below zero count as 0, so layers -1 and 0 share a
			/// key. Example: CellHash 3, layer 2 gives ((3&lt;&lt;5)+3) ^ 3 = 99 ^ 3 = 96.
			/// </summary>
			public override int GetHashCode()
			{
				return CombineHashCodes( CellHash, Mathf.Max(Layer, 0) + 1 );
			}
		}
	}
}
