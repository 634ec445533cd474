/*
 * A square grid of integers, Resolution cells per side, held in an UnmanagedArray and released
 * through Dispose. The copy, clear and compare methods hand their work to that array.
 */
using System;
using BrisaFen.Memory;

namespace BrisaFen.Rendering.Nature {
	public class Detailmap : IDisposable {
		public readonly int Resolution;

		/// <summary>
		/// Returns a reference rather than a value, so `map[x, y] = v` or `map[x, y]++` writes
		/// straight into the stored cell.
		/// </summary>
		public ref int this[int x, int y] => ref _data[x, y];

		public bool IsDisposed => _data.IsDisposed;
		public unsafe int* GetUnsafePtr() => (int*) _data.GetUnsafePtr();

		private readonly UnmanagedArray<int> _data;

		public Detailmap(int resolution) {
			Resolution = resolution;
			_data = new UnmanagedArray<int>(resolution, resolution, true);
		}

		public void Dispose() {
			_data.Dispose();
		}

		public void CopyTo(Detailmap other) {
			// Copies Resolution × Resolution elements into the other map, for example 16 values
			// for a resolution of 4, so the target needs at least that many cells.
			_data.Copy(other._data, Resolution * Resolution);
		}

		public void Clear(in DetailmapRect rect) {
			Clear(rect.X, rect.Y, rect.Width, rect.Height);
		}

		public void Clear(int x, int y, int width, int height) {
			_data.Clear(x, y, width, height);
		}

		public void CopyFrom(int[,] source, int sourceX, int sourceY, int sourceLengthX, int sourceLengthY, int destinationX, int destinationY, int width, int height, bool flipSourceLayout) {
			_data.CopyFrom(source, sourceX, sourceY, sourceLengthX, sourceLengthY, destinationX, destinationY, width, height, flipSourceLayout);
		}

		public int Compare(Detailmap other) => _data.Compare(other._data);
		public int Compare(Detailmap other, int y) => _data.Compare(other._data, y);
	}
}
