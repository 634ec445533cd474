using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaFen.Rendering.Nature.Streaming
{
    /// <summary>
    /// Streams the grid's cells: each Stream() builds the cells that came within the stream-in distance of the
    /// reference position and clears the cells that went beyond the stream-out distance. Clear() lets cells be
    /// streamed (built) again.
    /// </summary>
    public class CellStreamer : IDisposable
    {
        private readonly Grid _grid;
        private readonly TerrainData _terrainData;
        private readonly CameraCollection _cameras;
        private readonly bool[,] _streamed;
        private readonly List<Cell> _toBuild = new List<Cell>();

        public StreamSettings Settings { get; set; }
        public BuildSettings BuildSettings { get; set; }

        public CellStreamer(Grid grid, TerrainData terrainData, CameraCollection cameras)
        {
            _grid = grid ?? throw new ArgumentNullException(nameof(grid));
            _terrainData = terrainData;
            _cameras = cameras;
            _streamed = new bool[grid.Cells.GetLength(0), grid.Cells.GetLength(1)];
        }

        /// <summary>The distance (squared if asked) on the ground from the reference position to the cell.</summary>
        public double GetDistanceToCamera(int x, int z, bool squared)
        {
            var cells = _grid.Cells;
            if (cells == null) return double.MaxValue;
            var bounds = cells[x, z].WorldBounds;
            var reference = Settings.ReferencePosition;
            var dx = Math.Max(0, Math.Max(bounds.min.x - reference.x, reference.x - bounds.max.x));
            var dz = Math.Max(0, Math.Max(bounds.min.z - reference.y, reference.y - bounds.max.z));
            var sqr = (double)dx * dx + (double)dz * dz;
            return squared ? sqr : Math.Sqrt(sqr);
        }

        public void Stream()
        {
            var cells = _grid.Cells;
            if (cells == null || _grid.IsDisposed) return;
            _cameras?.Validate();

            _toBuild.Clear();
            for (var x = 0; x < cells.GetLength(0); x++)
            {
                for (var z = 0; z < cells.GetLength(1); z++)
                {
                    var distance = GetDistanceToCamera(x, z, false);
                    if (!_streamed[x, z] && distance <= Settings.StreamInDistance)
                    {
                        _streamed[x, z] = true;
                        _toBuild.Add(cells[x, z]);
                    }
                    else if (_streamed[x, z] && distance > Settings.StreamOutDistance)
                    {
                        _streamed[x, z] = false;
                        cells[x, z].Clear();
                    }
                }
            }

            if (_toBuild.Count > 0)
                _grid.Build(_toBuild, _terrainData, this, Settings, BuildSettings, BrisaFen.Threading.TaskScheduler.ScheduleOrder.FIFO);
        }

        /// <summary>All cells are streamed (built) again.</summary>
        public void Clear()
        {
            Array.Clear(_streamed, 0, _streamed.Length);
        }

        /// <summary>The cells that overlap the terrain rect are streamed (built) again.</summary>
        public void Clear(TerrainRect rect)
        {
            var cells = _grid.Cells;
            if (cells == null) return;
            for (var x = 0; x < cells.GetLength(0); x++)
                for (var z = 0; z < cells.GetLength(1); z++)
                    if (cells[x, z].LocalBounds.Overlaps(rect))
                        _streamed[x, z] = false;
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
